using Microsoft.Xna.Framework;

namespace Burst.Scene
{
    /// <summary>
    /// Something a scene node holds and draws with the node's world transform: a mesh or an avatar.
    /// </summary>
    public abstract class TEntity
    {
        protected TSceneNode mParentNode;

        public TSceneNode ParentNode
        {
            get { return mParentNode; }
            set { mParentNode = value; }
        }

        public virtual void Update(float dt) { }

        public abstract void Draw(ref Matrix world, ref Matrix view, ref Matrix projection);
    }
}
