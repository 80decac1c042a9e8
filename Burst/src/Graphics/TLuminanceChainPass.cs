/*
 * Reduces a source image to a tiny luminance texture for HDR rendering. The first pass converts
 * the image to single-channel luminance. Later passes shrink it through a chain of square float
 * targets, each a third the side of the one before, and a final pass writes into the caller's
 * target. The constructor loads the effect and builds the chain. Render keeps the target it wrote
 * so the next call can pass it to the AdaptLuminance technique, and Dispose frees the chain.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
 

namespace Burst
{
    namespace Graphics
    {
        public sealed class TLuminanceChainPass : TRenderPass, IDisposable
        {
            /// <summary>
            /// Each value indexes mEffectParameters, so the order here must match the order in
            /// which the constructor fills that array.
            /// </summary>
            public enum TParam
            {
                TargetDimension,
                SourceDimension,
                SourceTexture,
                ShaderIndex,
                LastLuminanceTexture,
                DeltaTime
            }

            /// <summary>
            /// Square single-channel float targets, largest first; each pass reads the previous
            /// link and writes the next.
            /// </summary>
            RenderTarget2D[] mLuminanceChain = null;

            EffectParameter[] mEffectParameters = null;

            Vector2 mTargetDimensions;
            Vector2 mSourceDimensions;

            /// <summary>
            /// The target written by the previous Render call; null until the first call finishes.
            /// </summary>
            Texture2D mLastLuminance = null;

            public TLuminanceChainPass(TRenderManager renderManager, int width, int height) : base(renderManager)
            {
                mEffect = mRenderManager.ContentManager.Load<Effect>("Effect/HDR/Luminance");

                mEffectParameters = new EffectParameter[] {
                    mEffect.Parameters["TargetDimensions"],
                    mEffect.Parameters["SourceDimensions"],
                    mEffect.Parameters["SourceTexture"],
                    mEffect.Parameters["ShaderIndex"],
                    mEffect.Parameters["LastLuminanceTexture"],
                    mEffect.Parameters["DeltaTime"]
                    };

                int iChainLength = 1;

                // Integer division by 4 happens before Min, so a 1280x720 size gives Min(320, 180)
                // = 180.
                int iMinDim = (int)MathHelper.Min(width / 4, height / 4);

                // determine chain length
                int idim = 1;
                // Multiplies idim by 3 until it reaches iMinDim. For 180 this stops at 243 with
                // iChainLength 6, and the decrement below leaves 5 links: 243, 81, 27, 9, 3. With
                // iMinDim of 1 or less the loop never runs and the chain is empty.
                for (; idim < iMinDim; idim *= 3)
                    iChainLength++;
                --iChainLength;

                mLuminanceChain = new RenderTarget2D[iChainLength];

                // create texture chain
                for (int i = 0; i < iChainLength; ++i)
                {
                    // SurfaceFormat.Single stores one 32-bit float per texel, so luminance is not
                    // limited to the 0 to 1 range.
                    mLuminanceChain[i] = new RenderTarget2D(mRenderManager.GraphicsDevice, idim, idim, false, SurfaceFormat.Single, DepthFormat.None);

                    idim /= 3;
                }
            }

            protected override void BindEffectParameters()
            {
                // none of our parameters should be overwritten by rendermanager
            }

            /// <summary>
            /// Each pass sets the target dimensions and binds a target and a source before drawing,
            /// then unbinds the target so the next pass can sample it as a texture.
            /// </summary>
            public override void Render(Texture2D srcTexture, RenderTarget2D renderTarget)
            {
                // Reset on every call because the previous call may have left AdaptLuminance
                // selected.
                mEffect.CurrentTechnique = mEffect.Techniques["Luminance"];

                GetTargetDimensions(renderTarget, out mTargetDimensions);
                mEffectParameters[(int)TParam.TargetDimension].SetValue(mTargetDimensions);

                // convert to luminance and sample down
                SetShaderIndex(0);

                mGraphicsDevice.SetRenderTarget(mLuminanceChain[0]);

                GetTargetDimensions(mLuminanceChain[0], out mTargetDimensions);
                mEffectParameters[(int)TParam.TargetDimension].SetValue(mTargetDimensions);

                SetSourceTexture(srcTexture);

                mGraphicsDevice.Clear(Color.Black);

                Render();

                mGraphicsDevice.SetRenderTarget(null);

                // continue sampling down
                SetShaderIndex(1);

                for (int i = 1; i < mLuminanceChain.Length; ++i)
                {
                    GetTargetDimensions(mLuminanceChain[i], out mTargetDimensions);

                    mEffectParameters[(int)TParam.TargetDimension].SetValue(mTargetDimensions);

                    mGraphicsDevice.SetRenderTarget(mLuminanceChain[i]);

                    SetSourceTexture(mLuminanceChain[i - 1]);

                    mGraphicsDevice.Clear(Color.Black);

                    Render();

                    mGraphicsDevice.SetRenderTarget(null);
                }

                // adapt to luminance texture stored in renderTarget
                if (mLastLuminance == null)
                {
                    // On the first call there is no earlier result, so the last chain link is
                    // drawn into renderTarget with the Luminance technique and ShaderIndex 1 still
                    // set.
                    mGraphicsDevice.SetRenderTarget(renderTarget);

                    GetTargetDimensions(renderTarget, out mTargetDimensions);

                    mEffectParameters[(int)TParam.TargetDimension].SetValue(mTargetDimensions);

                    SetSourceTexture(mLuminanceChain[mLuminanceChain.Length - 1]);

                    mGraphicsDevice.Clear(Color.Black);

                    Render();

                    mGraphicsDevice.SetRenderTarget(null);

                }
                else
                {
                    mGraphicsDevice.SetRenderTarget(renderTarget);

                    GetTargetDimensions(renderTarget, out mTargetDimensions);

                    // From the second call on, AdaptLuminance reads both the smallest chain link
                    // and the previous call's target.
                    mEffect.CurrentTechnique = mEffect.Techniques["AdaptLuminance"];

                    mEffectParameters[(int)TParam.TargetDimension].SetValue(mTargetDimensions);

                    SetSourceTexture(mLuminanceChain[mLuminanceChain.Length - 1]);

                    mEffectParameters[(int)TParam.LastLuminanceTexture].SetValue(mLastLuminance);

                    mGraphicsDevice.Clear(Color.Black);

                    Render();

                    mGraphicsDevice.SetRenderTarget(null);
                    
                }


                // Keeps only a reference; the next call binds this texture as
                // LastLuminanceTexture.
                mLastLuminance = renderTarget;
            }

            /// <summary>
            /// Also sets SourceDimensions to the texture's size; a null texture reports 1x1 rather
            /// than 0x0.
            /// </summary>
            void SetSourceTexture(Texture2D value)
            {
                mEffectParameters[(int)TParam.SourceTexture].SetValue(value);

                if (value == null)
                {
                    mSourceDimensions.X = 1;
                    mSourceDimensions.Y = 1;
                }
                else
                {
                    mSourceDimensions.X = value.Width;
                    mSourceDimensions.Y = value.Height;
                }

                mEffectParameters[(int)TParam.SourceDimension].SetValue(mSourceDimensions);
            }

            #region IDisposable Members

            /// <summary>
            /// Disposes and drops every chain target; mLastLuminance is not disposed here because
            /// it refers to the caller's renderTarget.
            /// </summary>
            public void Dispose()
            {
                for (int i = 0; i < mLuminanceChain.Length; ++i)
                {
                    mLuminanceChain[i].Dispose();
                    mLuminanceChain[i] = null;
                }

                mLuminanceChain = null;
            }

            #endregion

            private void SetShaderIndex(int index)
            {
                mEffectParameters[(int)TParam.ShaderIndex].SetValue(index);
            }

        }
    }
}
