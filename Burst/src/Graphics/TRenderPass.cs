using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
    /// <summary>
    /// A full-screen post-process pass: draws one quad over its target with mEffect. The pass
    /// effects may have only a pixel shader; the quad is drawn with SpriteBatch, whose vertex
    /// shader they then use.
    /// </summary>
    public abstract class TRenderPass
    {
        #region Fields

        protected TRenderManager mRenderManager;
        protected GraphicsDevice mGraphicsDevice;
        protected Effect mEffect;
        protected Texture2D mSourceTexture;
        protected RenderTarget2D mRenderTarget;

        #endregion

        #region Constructors

        protected TRenderPass(TRenderManager renderManager)
        {
            mRenderManager = renderManager;
            mGraphicsDevice = renderManager.GraphicsDevice;
        }

        protected TRenderPass(TRenderManager renderManager, Texture2D srcTexture, RenderTarget2D renderTarget)
            : this(renderManager)
        {
            mSourceTexture = srcTexture;
            mRenderTarget = renderTarget;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Binds what every pass shares, the source texture; passes that set their own values
        /// during Render override this with nothing.
        /// </summary>
        protected virtual void BindEffectParameters()
        {
            EffectParameter source = mEffect.Parameters["SourceTexture"];
            if (source != null)
            {
                source.SetValue(mSourceTexture);
            }
        }

        /// <summary>
        /// Draws the source through the effect into the target; a null target is the back buffer.
        /// </summary>
        public virtual void Render(Texture2D srcTexture, RenderTarget2D renderTarget)
        {
            mSourceTexture = srcTexture;
            mRenderTarget = renderTarget;
            mGraphicsDevice.SetRenderTarget(renderTarget);
            Render();
        }

        /// <summary>
        /// Draws the pass over the whole of the bound target. SpriteBatch puts the sprite's
        /// texture in slot 0 after applying the effect, so the sprite is given the texture the
        /// effect binds there.
        /// </summary>
        public void Render()
        {
            BindEffectParameters();
            mEffect.CurrentTechnique.Passes[0].Apply();
            Texture2D texture = mGraphicsDevice.Textures[0] as Texture2D;
            if (texture == null)
            {
                texture = mRenderManager.WhiteTexture;
            }

            Viewport viewport = mGraphicsDevice.Viewport;
            SpriteBatch spriteBatch = mRenderManager.SpriteBatch;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp,
                DepthStencilState.None, RasterizerState.CullNone, mEffect);
            spriteBatch.Draw(texture, new Rectangle(0, 0, viewport.Width, viewport.Height), Color.White);
            spriteBatch.End();
        }

        protected void GetTargetDimensions(RenderTarget2D renderTarget, out Vector2 dimensions)
        {
            if (renderTarget == null)
            {
                PresentationParameters parameters = mGraphicsDevice.PresentationParameters;
                dimensions = new Vector2(parameters.BackBufferWidth, parameters.BackBufferHeight);
            }
            else
            {
                dimensions = new Vector2(renderTarget.Width, renderTarget.Height);
            }
        }

        #endregion
    }
}
