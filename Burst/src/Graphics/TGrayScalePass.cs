/*
 * A render pass that loads the GrayScalePass effect in either constructor and binds no parameters
 * beyond what the base pass binds.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Burst.Graphics
{
    public class TGrayScalePass : TRenderPass
    {
        #region Constructors (2) 

        public TGrayScalePass(TRenderManager renderManager) : base(renderManager)
        {
            // Both constructors load the same effect; the second also hands a source texture and
            // target to the base.
            mEffect = mRenderManager.ContentManager.Load<Effect>(@"Effect//GrayScalePass");
        }

        public TGrayScalePass(TRenderManager renderManager, Texture2D srcTexture, RenderTarget2D renderTarget)
            : base(renderManager, srcTexture, renderTarget)
        {
            mEffect = mRenderManager.ContentManager.Load<Effect>(@"Effect//GrayScalePass");
        }
        #endregion Constructors 

        #region Methods (1) 

        // Protected Methods (1) 

        protected override void BindEffectParameters()
        {
            base.BindEffectParameters();
        }
        #endregion Methods 
    }
}
