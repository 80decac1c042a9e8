using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Burst.Scene
{
    /// <summary>
    /// A scene graph node that holds entities and draws them with its world transform.
    /// </summary>
    public class TSceneNode : TNode
    {
        #region Fields

        protected List<TEntity> mEntities = new List<TEntity>();
        protected bool mIsVisible = true;

        #endregion

        #region Constructors

        public TSceneNode(string name)
            : base(name)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// An entity sits in one node only, so it leaves the node it was in.
        /// </summary>
        public void AddEntity(TEntity entity)
        {
            if (entity.ParentNode != null)
            {
                entity.ParentNode.mEntities.Remove(entity);
            }
            mEntities.Add(entity);
            entity.ParentNode = this;
        }

        public void ClearEntities()
        {
            for (int i = 0; i < mEntities.Count; i++)
            {
                mEntities[i].ParentNode = null;
            }
            mEntities.Clear();
        }

        public void SetScale(float scale)
        {
            mScale = new Vector3(scale);
            RequireUpdate();
        }

        /// <summary>
        /// Hidden nodes are updated too; only drawing skips them.
        /// </summary>
        public override void Update(float dt)
        {
            for (int i = 0; i < mEntities.Count; i++)
            {
                mEntities[i].Update(dt);
            }
            base.Update(dt);
        }

        /// <summary>
        /// Draws this node's entities and its children's. The derived transforms must be current
        /// (TNode.Update on the root).
        /// </summary>
        public void Draw(ref Matrix view, ref Matrix projection)
        {
            if (!mIsVisible)
            {
                return;
            }

            Matrix world = WorldTransform;
            for (int i = 0; i < mEntities.Count; i++)
            {
                mEntities[i].Draw(ref world, ref view, ref projection);
            }

            for (int i = 0; i < mChildren.Count; i++)
            {
                TSceneNode child = mChildren[i] as TSceneNode;
                if (child != null)
                {
                    child.Draw(ref view, ref projection);
                }
            }
        }

        #endregion

        #region Properties

        public List<TEntity> Entities
        {
            get { return mEntities; }
        }

        public bool Visible
        {
            get { return mIsVisible; }
            set { mIsVisible = value; }
        }

        #endregion
    }
}
