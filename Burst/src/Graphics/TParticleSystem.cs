using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
    /// <summary>
    /// Base of the particle and billboard systems: the device and content they draw with, their
    /// blending, their capacity and the emitters that feed them.
    /// </summary>
    public abstract class TParticleSystem
    {
        #region Fields
        protected GraphicsDevice mGraphicsDevice;
        protected ContentManager mContentManager;
        protected Effect mEffect;
        protected Texture2D mTexture;
        protected VertexDeclaration mVertexDeclaration;

        protected int mMaxParticle;
        protected int mCurrentParticle;
        protected int mAvailableStartIndex;

        protected Blend mSourceBlend = Blend.SourceAlpha;
        protected Blend mDestinationBlend = Blend.InverseSourceAlpha;
        private BlendState mBlendState;

        protected Point mTextureCount = new Point(1, 1);
        protected List<TParticleEmitter> mEmitters = new List<TParticleEmitter>();
        #endregion

        #region Constructors
        public TParticleSystem(GraphicsDevice graphicsDevice, ContentManager contentManager)
        {
            mGraphicsDevice = graphicsDevice;
            mContentManager = contentManager;
        }
        #endregion

        #region Properties
        public Blend SrcBlend
        {
            get { return mSourceBlend; }
            set { mSourceBlend = value; }
        }

        public Blend DestBlend
        {
            get { return mDestinationBlend; }
            set { mDestinationBlend = value; }
        }

        /// <summary>
        /// Columns and rows of cells the texture is cut into; a texture index picks a cell. Passed
        /// on to the effect when it has a TextureCount parameter.
        /// </summary>
        public Point TextureCount
        {
            get { return mTextureCount; }
            set
            {
                mTextureCount = value;
                mEffect?.Parameters["TextureCount"]?.SetValue(new Vector2(value.X, value.Y));
            }
        }
        #endregion

        #region Methods
        public void AddEmitter(TParticleEmitter emitter)
        {
            mEmitters.Add(emitter);
        }

        public abstract void Update(float dt);

        public abstract void Draw(ref Matrix view, ref Matrix projection);

        /// <summary>
        /// The blend state for the current source and destination blends, made again only when
        /// they change.
        /// </summary>
        protected BlendState GetBlendState()
        {
            if (mBlendState == null || mBlendState.ColorSourceBlend != mSourceBlend || mBlendState.ColorDestinationBlend != mDestinationBlend)
            {
                mBlendState = new BlendState
                {
                    ColorSourceBlend = mSourceBlend,
                    AlphaSourceBlend = mSourceBlend,
                    ColorDestinationBlend = mDestinationBlend,
                    AlphaDestinationBlend = mDestinationBlend
                };
            }
            return mBlendState;
        }
        #endregion
    }
}
