using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Burst.Graphics;
using Burst.Scene;

namespace Burst.Avatar
{
    /// <summary>
    /// An avatar in the scene: drawn by its scene node through an AvatarRenderer built from its
    /// description, posed by its animation controller, with a settable face.
    /// </summary>
    public class TAvatarEntity : TEntity
    {
        #region Fields

        private ContentManager mContentManager;

        private TLineManager mLineManager;

        private AvatarDescription mDescription;

        private AvatarRenderer mRenderer;

        private TAvatarAnimationController mAnimationController = new TAvatarAnimationController();

        private AvatarExpression mExpression;

        /// <summary>
        /// The world its scene node last drew it with.
        /// </summary>
        private Matrix mNodeWorld = Matrix.Identity;

        #endregion

        #region Constructors

        public TAvatarEntity(ContentManager contentManager, AvatarDescription description, TLineManager lineManager)
        {
            mContentManager = contentManager;
            mLineManager = lineManager;
            Description = description;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Advances the animation by dt seconds.
        /// </summary>
        public override void Update(float dt)
        {
            if (mAnimationController.CurrentAnimation != null)
            {
                mAnimationController.Update(TimeSpan.FromSeconds(dt));
            }
        }

        /// <summary>
        /// Poses the bones at the controller's current time without advancing it, so an animation
        /// just started with Play shows its first frame.
        /// </summary>
        public void PreDraw()
        {
            if (mAnimationController.CurrentAnimation != null)
            {
                mAnimationController.Update(TimeSpan.Zero);
            }
        }

        /// <summary>
        /// The bone's world transform: its animated local transforms on top of the bind pose, up
        /// the parent chain to the root, in the world the scene node last drew the avatar with.
        /// </summary>
        public Matrix GetWorldMatrix(AvatarBone bone)
        {
            ReadOnlyCollection<Matrix> lBones = mAnimationController.BoneTransforms;
            ReadOnlyCollection<Matrix> lBindPose = mRenderer.BindPose;
            ReadOnlyCollection<int> lParentBones = mRenderer.ParentBones;

            Matrix lWorld = Matrix.Identity;
            for (int i = (int)bone; i >= 0; i = lParentBones[i])
            {
                lWorld *= lBones[i] * lBindPose[i];
            }
            return lWorld * mNodeWorld;
        }

        /// <summary>
        /// Drawn by the scene node with the node's world transform.
        /// </summary>
        public override void Draw(ref Matrix world, ref Matrix view, ref Matrix projection)
        {
            mNodeWorld = world;
            DrawWithCustomWorld(ref world, ref view, ref projection);
        }

        /// <summary>
        /// Draws the avatar at the given world transform, e.g. on a menu screen.
        /// </summary>
        public void DrawWithCustomWorld(ref Matrix world, ref Matrix view, ref Matrix projection)
        {
            mRenderer.World = world;
            mRenderer.View = view;
            mRenderer.Projection = projection;
            mRenderer.Draw(mAnimationController.BoneTransforms, mExpression);
        }

        #endregion

        #region Properties

        public ContentManager ContentManager
        {
            get { return mContentManager; }
        }

        /// <summary>
        /// A new description replaces the renderer; its lighting carries over.
        /// </summary>
        public AvatarDescription Description
        {
            get { return mDescription; }
            set
            {
                AvatarRenderer lOldRenderer = mRenderer;
                mDescription = value;
                mRenderer = new AvatarRenderer(value);
                if (lOldRenderer != null)
                {
                    mRenderer.LightColor = lOldRenderer.LightColor;
                    mRenderer.AmbientLightColor = lOldRenderer.AmbientLightColor;
                    mRenderer.LightDirection = lOldRenderer.LightDirection;
                    lOldRenderer.Dispose();
                }
            }
        }

        public TAvatarAnimationController AnimationController
        {
            get { return mAnimationController; }
        }

        public AvatarExpression Expression
        {
            get { return mExpression; }
            set { mExpression = value; }
        }

        public AvatarRenderer Renderer
        {
            get { return mRenderer; }
        }

        #endregion
    }
}
