/*
 * Binds a post-process effect to the render manager's scene and depth textures and to the active
 * camera. It passes the camera's inverse view-projection, frustum extents and near/far distances.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Burst.Graphics
{
    public class TFogPass : TRenderPass
    {
        #region Constructors (2) 

        public TFogPass(TRenderManager renderManager) : base(renderManager)
        {
          
        }

        public TFogPass(TRenderManager renderManager, Texture2D srcTexture, RenderTarget2D renderTarget)
            : base(renderManager, srcTexture, renderTarget)
        {
         
        }
        #endregion Constructors 


        #region Methods (1) 

        // Public Methods (1) 


        protected override void BindEffectParameters()
        {
            mEffect.Parameters["SceneTexture"].SetValue(mRenderManager.SceneTexture);
            mEffect.Parameters["DepthTexture"].SetValue(mRenderManager.DepthTexture);

            Burst.Scene.TCamera camera = mRenderManager.ActiveCamera;

            // In XNA's row-vector order the view is applied before the projection; inverting the
            // product maps projected positions back to world space.
            Matrix viewProj = camera.View * camera.Projection;
            Matrix.Invert(ref viewProj, out viewProj);

            mEffect.Parameters["InvViewProjection"].SetValue(viewProj);

            mEffect.Parameters["CameraCorners"].SetValue(
                new Vector4(camera.Left, camera.Right,
                            camera.Top, camera.Bottom));

            // Near and far fill X and Y; Z and W are fixed at 0.5.
            mEffect.Parameters["CameraInfo"].SetValue(
                new Vector4(camera.Near, camera.Far, 0.5f, 0.5f));
        }

        #endregion Methods 
    }
}
