/*
 * Draws a box model that stays centred on the active camera, so it fills the view behind the
 * scene. Each constructor stores the game, optionally loads a cube texture and sets a uniform
 * scale (1000 unless one is given), then calls Init. Init loads the skybox effect and model and
 * assigns the effect to every mesh part. Draw fills the effect's World, View, Projection, texture
 * and EyePosition parameters, sets rasterizer and depth states, and draws the meshes.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Burst.Game;
#endregion

namespace Burst.Graphics
{
    public class TSkyBox
    {
        #region Private Member Variables
        private Model mModel;
        private Effect mEffect;
        private TextureCube mCubeTexture;

        private TBaseGame mGame;
        /// <summary>
        /// Each axis gets the same scale, so a distance of 1000 gives the vector (1000, 1000,
        /// 1000).
        /// </summary>
        private Vector3 mDistance;

        /// <summary>
        /// Passed to the effect as ColorRampTexture, but only when it is not null.
        /// </summary>
        private Texture2D mTexture;

        #endregion

        #region Public Properties
        public TextureCube CubeTexture
        {
            get { return mCubeTexture; }
            set { mCubeTexture = value; }
        }

        public Texture2D Texture
        {
            get { return mTexture; }
            set { mTexture = value; }
        }

        public Effect Effect
        {
            get { return mEffect; }
        }
        #endregion

        #region Constructor
        public TSkyBox(TBaseGame baseGame)
        {
            mGame = baseGame;
            mDistance = new Vector3(1000.0f);
            Init();
        }

        /// <summary>
        /// The cube texture is loaded through the game's content manager by asset name.
        /// </summary>
        public TSkyBox(TBaseGame baseGame, string textureFileID)
        {
            mGame = baseGame;
            mCubeTexture = mGame.ContentManager.Load<TextureCube>(textureFileID);
            mDistance = new Vector3(1000.0f);
            Init();
        }

        public TSkyBox(TBaseGame baseGame, string textureFileID, float distance)
        {
            mGame = baseGame;
            mCubeTexture = mGame.ContentManager.Load<TextureCube>(textureFileID);
            mDistance = new Vector3(distance);
            Init();
        }
        #endregion

        #region Init
        /// <summary>
        /// mGame must be set before this runs, because the effect and model are loaded through its
        /// content manager.
        /// </summary>
        private void Init()
        {
            mEffect = mGame.ContentManager.Load<Effect>("Effect/Skybox_Effect");
            mModel = mGame.ContentManager.Load<Model>("SkyBox/SkyBox");

            for (int meshIndex = 0; meshIndex < mModel.Meshes.Count; meshIndex++)
            {
                for (int meshPartIndex = 0; meshPartIndex < mModel.Meshes[meshIndex].MeshParts.Count; meshPartIndex++)
                {
                    mModel.Meshes[meshIndex].MeshParts[meshPartIndex].Effect = mEffect;
                }
            }
        }
        #endregion

        #region Draw Method
        public void Draw(ref Matrix view, ref Matrix projection)
        {
            Vector3 cameraPosition = mGame.ActiveCamera.Position;
            // Scaling comes before translation, so the box grows around its own origin and is then
            // moved to the camera. For example, with a distance of 1000 and the camera at (5, 0,
            // 0), the model point (1, 0, 0) lands at (1005, 0, 0).
            Matrix worldMatrix = Matrix.CreateScale(mDistance) * Matrix.CreateTranslation(cameraPosition);

            mEffect.Parameters["World"].SetValue(worldMatrix);
            mEffect.Parameters["View"].SetValue(view);
            mEffect.Parameters["Projection"].SetValue(projection);

            // When a texture is null, its effect parameter keeps whatever value it last held.
            if (mCubeTexture != null)
            {
                mEffect.Parameters["surfaceTexture"].SetValue(mCubeTexture);
            }

            if (mTexture != null)
            {
                mEffect.Parameters["ColorRampTexture"].SetValue(mTexture);
            }

            mEffect.Parameters["EyePosition"].SetValue(cameraPosition);

            // The camera is inside the box, and the box must not hide what is drawn after it.
            GraphicsDevice device = mEffect.GraphicsDevice;
            // These device states are not reset before Draw returns.
            device.RasterizerState = RasterizerState.CullNone;
            device.DepthStencilState = DepthStencilState.DepthRead;

            // All meshes are drawn once for each pass in the current technique.
            for (int i = 0; i < mEffect.CurrentTechnique.Passes.Count; i++)
            {
                for (int j = 0; j < mModel.Meshes.Count; j++)
                {
                    mModel.Meshes[j].Draw();
                }
            }
        }
        #endregion

        #region Function Methods
        /// <summary>
        /// The new texture is used from the next Draw call.
        /// </summary>
        public void SetCubeTexture(string textureFileID)
        {
            mCubeTexture = mGame.ContentManager.Load<TextureCube>(textureFileID);
        }

        public void SetDistance(float distance)
        {
            mDistance = new Vector3(distance);
        }

        /// <summary>
        /// Draw looks up parameters by name, so a replacement effect needs World, View, Projection
        /// and EyePosition. It also needs surfaceTexture or ColorRampTexture when those textures
        /// are set.
        /// </summary>
        public void SetEffect(Effect effect)
        {
            mEffect = effect;

            for (int meshIndex = 0; meshIndex < mModel.Meshes.Count; meshIndex++)
            {
                for (int meshPartIndex = 0; meshPartIndex < mModel.Meshes[meshIndex].MeshParts.Count; meshPartIndex++)
                {
                    mModel.Meshes[meshIndex].MeshParts[meshPartIndex].Effect = mEffect;
                }
            }
        }
        #endregion
    }
}
