/*
 * Runs the bright-pass step of an HDR chain, rendering the source texture into a target through
 * the BrightPass effect. Luminance texture, exposure and threshold are set through properties.
 * Effect parameters are looked up once and kept in an array indexed by TParam. Render feeds the
 * source and target sizes before drawing.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Burst.Graphics
{
    public class TBrightPass : TRenderPass
    {
        #region Fields (2) 

        private EffectParameter[] mEffectParameters;
        private Vector2 mTargetDimensions;
        private Vector2 mSourceDimensions;

        #endregion Fields 

        #region Constructors (1) 

        public TBrightPass(TRenderManager renderManager)
            : base(renderManager)
        {
            mEffect = mRenderManager.ContentManager.Load<Effect>(@"Effect/HDR/BrightPass");

            // Array order must match the TParam enum, since every accessor indexes the array with
            // it.
            mEffectParameters = new EffectParameter[]
            {
				mEffect.Parameters["TargetDimensions"],
				mEffect.Parameters["SourceDimensions"],
				mEffect.Parameters["SourceTexture"],
				mEffect.Parameters["LuminanceTexture"],
				mEffect.Parameters["Exposure"],
				mEffect.Parameters["Threshold"],
            };
        }

        #endregion Constructors 

        #region Properties (3) 

        public Texture2D LuminanceTexture
        {
            get { return mEffectParameters[(int)TParam.LuminanceTexture].GetValueTexture2D(); }
            set { mEffectParameters[(int)TParam.LuminanceTexture].SetValue(value); }
        }

        public float Exposure
        {
            get { return mEffectParameters[(int)TParam.Exposure].GetValueSingle(); }
            set { mEffectParameters[(int)TParam.Exposure].SetValue(value); }
        }

        public float BrightnessThreshold
        {
            get { return mEffectParameters[(int)TParam.Threshold].GetValueSingle(); }
            set { mEffectParameters[(int)TParam.Threshold].SetValue(value); }
        }
        #endregion Properties 


        #region TEnums

        /// <summary>
        /// Values are positions in mEffectParameters, not effect parameter names.
        /// </summary>
        private enum TParam
        {
            TargetDimension,
            SourceDimension,
            SourceTexture,
            LuminanceTexture,
            Exposure,
            Threshold,
        }
        #endregion
        #region Methods (2) 

        // Private Methods (1) 

        private void SetSourceTexture(Texture2D value )
        {
            mEffectParameters[(int)TParam.SourceTexture].SetValue(value);
            // A null texture gets 1×1 dimensions instead of a width and height, so the size
            // parameter never goes to zero.
            if (value == null)
            {
                mSourceDimensions.X = 1.0f;
                mSourceDimensions.Y = 1.0f;
            }
            else
            {
                mSourceDimensions.X = value.Width;
                mSourceDimensions.Y = value.Height;
            }

            mEffectParameters[(int)TParam.SourceDimension].SetValue(mSourceDimensions);
        }


        // Public Methods (3) 

        protected override void BindEffectParameters()
        {
 
        }

        public override void Render(Texture2D srcTexture, RenderTarget2D renderTarget)
        {
            SetSourceTexture(srcTexture);

            GetTargetDimensions(renderTarget, out mTargetDimensions);

            mEffectParameters[(int)TParam.TargetDimension].SetValue(mTargetDimensions);

            // The target is cleared to black before drawing. Afterwards the render target is set
            // back to null, which returns drawing to the back buffer.
            mGraphicsDevice.SetRenderTarget(renderTarget);
            mGraphicsDevice.Clear(Color.Black);

            Render();

            mGraphicsDevice.SetRenderTarget(null);
        }


        #endregion Methods 
    }
}
