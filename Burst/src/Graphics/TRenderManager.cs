using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Burst.Game;
using Burst.Scene;

namespace Burst.Graphics
{
    /// <summary>
    /// Renders the 3D scene into an HDR target and puts it on the back buffer, with bloom from
    /// the bright pass when HDR is on. The static colours light every material.
    /// </summary>
    public class TRenderManager
    {
        #region Fields

        public static Color sClearColor = Color.Black;
        public static Color sSkyColor = Color.Gray;
        public static Color sGroundColor = Color.DimGray;
        public static Color sSunColor = Color.White;
        public static Vector3 sSunDirection = Vector3.Normalize(new Vector3(-0.5f, -0.8f, -0.5f));

        /// <summary>
        /// Static because materials read it while drawing; there is one render manager.
        /// </summary>
        internal static bool sIsEmissiveEnabled;

        private TBaseGame mBaseGame;
        private SpriteBatch mSpriteBatch;
        private Texture2D mWhiteTexture;

        private RenderTarget2D mSceneTarget;
        private RenderTarget2D mBrightTarget;
        private RenderTarget2D mBloomTarget;

        /// <summary>
        /// Two 1x1 targets used in turn, so the luminance chain adapts from last frame's target
        /// while it writes the other.
        /// </summary>
        private RenderTarget2D[] mLuminanceTargets = new RenderTarget2D[2];
        private int mLuminanceIndex;

        private TBrightPass mHDRPass;
        private TLuminanceChainPass mLuminancePass;
        private bool mIsHDREnabled;

        #endregion

        #region Constructors

        public TRenderManager(TBaseGame baseGame)
        {
            mBaseGame = baseGame;
            GraphicsDevice device = baseGame.GraphicsDevice;
            int width = device.PresentationParameters.BackBufferWidth;
            int height = device.PresentationParameters.BackBufferHeight;

            mSpriteBatch = new SpriteBatch(device);
            mWhiteTexture = new Texture2D(device, 1, 1);
            mWhiteTexture.SetData(new Color[] { Color.White });

            // Kept on a target switch, so setting the scene target again never wipes the frame.
            mSceneTarget = new RenderTarget2D(device, width, height, false, SurfaceFormat.HdrBlendable,
                DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PreserveContents);
            mBrightTarget = new RenderTarget2D(device, width / 4, height / 4, false, SurfaceFormat.HdrBlendable,
                DepthFormat.None);
            mBloomTarget = new RenderTarget2D(device, width / 16, height / 16, false, SurfaceFormat.HdrBlendable,
                DepthFormat.None);
            for (int i = 0; i < mLuminanceTargets.Length; i++)
            {
                mLuminanceTargets[i] = new RenderTarget2D(device, 1, 1, false, SurfaceFormat.Single, DepthFormat.None);
            }

            mHDRPass = new TBrightPass(this);
            mLuminancePass = new TLuminanceChainPass(this, width, height);
        }

        #endregion

        #region Methods

        public void BeginScene()
        {
            GraphicsDevice device = GraphicsDevice;
            device.SetRenderTarget(mSceneTarget);
            device.Clear(sClearColor);
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        /// <summary>
        /// Leaves the back buffer bound with the finished scene on it. With HDR the bright parts
        /// (above the threshold, scaled by exposure and the adapted luminance) are added on top
        /// at a quarter and a sixteenth of the size, which blurs them into a glow.
        /// </summary>
        public void EndScene()
        {
            GraphicsDevice device = GraphicsDevice;
            if (mIsHDREnabled)
            {
                mLuminanceIndex = 1 - mLuminanceIndex;
                RenderTarget2D luminance = mLuminanceTargets[mLuminanceIndex];
                mLuminancePass.Render(mSceneTarget, luminance);

                mHDRPass.LuminanceTexture = luminance;
                mHDRPass.Render(mSceneTarget, mBrightTarget);

                device.SetRenderTarget(mBloomTarget);
                DrawTexture(mBrightTarget, BlendState.Opaque, Color.White);

                device.SetRenderTarget(null);
                DrawTexture(mSceneTarget, BlendState.Opaque, Color.White);
                DrawTexture(mBrightTarget, BlendState.Additive, Color.White);
                DrawTexture(mBloomTarget, BlendState.Additive, Color.White);
            }
            else
            {
                device.SetRenderTarget(null);
                DrawTexture(mSceneTarget, BlendState.Opaque, Color.White);
            }
        }

        /// <summary>
        /// Covers the bound target with the colour, blended by its alpha.
        /// </summary>
        public void DrawFullScreenQuad(Color color)
        {
            DrawTexture(mWhiteTexture, BlendState.NonPremultiplied, color);
        }

        private void DrawTexture(Texture2D texture, BlendState blendState, Color color)
        {
            Viewport viewport = GraphicsDevice.Viewport;
            mSpriteBatch.Begin(SpriteSortMode.Deferred, blendState, SamplerState.LinearClamp,
                DepthStencilState.None, RasterizerState.CullNone);
            mSpriteBatch.Draw(texture, new Rectangle(0, 0, viewport.Width, viewport.Height), color);
            mSpriteBatch.End();
        }

        #endregion

        #region Properties

        /// <summary>
        /// One colour for the material effects' ambient term: half the mean of sky and ground.
        /// </summary>
        internal static Vector3 AmbientColor
        {
            get { return (sSkyColor.ToVector3() + sGroundColor.ToVector3()) * 0.25f; }
        }

        public bool IsHDREnabled
        {
            get { return mIsHDREnabled; }
            set { mIsHDREnabled = value; }
        }

        public bool IsEmissiveEnabled
        {
            get { return sIsEmissiveEnabled; }
            set { sIsEmissiveEnabled = value; }
        }

        public TBrightPass HDRPass
        {
            get { return mHDRPass; }
        }

        /// <summary>
        /// The scene of the current frame, complete after EndScene.
        /// </summary>
        public Texture2D SceneTexture
        {
            get { return mSceneTarget; }
        }

        /// <summary>
        /// No depth texture is rendered (MonoGame cannot sample the depth buffer and no depth
        /// effect exists), so this stays null; only the unused fog pass reads it.
        /// </summary>
        public Texture2D DepthTexture
        {
            get { return null; }
        }

        public TCamera ActiveCamera
        {
            get { return mBaseGame.ActiveCamera; }
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return mBaseGame.GraphicsDevice; }
        }

        public ContentManager ContentManager
        {
            get { return mBaseGame.ContentManager; }
        }

        internal SpriteBatch SpriteBatch
        {
            get { return mSpriteBatch; }
        }

        internal Texture2D WhiteTexture
        {
            get { return mWhiteTexture; }
        }

        #endregion
    }
}
