/*
 * Runs each frame for the active game state and keeps the shared managers and music settings.
 * Update reads input, updates the network manager if one is set, updates the state, restarts a
 * finished track, advances the world and scene only when the state asks, then moves the camera and
 * the audio listener. Draw calls the state's PreDraw, then runs a 3D pass of sky box, scene, the
 * state's own drawing and lines, but only while a camera is set, then the state's interface and
 * PostDraw. The managers are built in three steps: the state manager in the constructor, input and
 * storage in Initialize, and the device- and content-bound ones in LoadContent.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Burst.Audio;
using Burst.Graphics;
using Burst.Network;
using Burst.Scene;

namespace Burst.Game
{
    /// <summary>
    /// The game object every state reaches: it owns the managers, runs the active state each
    /// frame and draws the scene through the render manager.
    /// </summary>
    public class TBaseGame : Microsoft.Xna.Framework.Game
    {
        #region Fields

        protected GraphicsDeviceManager mGraphics;

        private TGameStateManager mGameStateManager;

        private TInputManager mInputManager;

        private SpriteBatch mSpriteBatch;

        private TRenderManager mRenderManager;

        private TSceneManager mSceneManager;

        private TMaterialManager mMaterialManager;

        private TMeshManager mMeshManager;

        private TLineManager mLineManager;

        private TStorageDeviceManager mStorageDeviceManager;

        /// <summary>
        /// Stays null until set through NetworkManager; Update skips it while null.
        /// </summary>
        private TNetworkManager mNetworkManager;

        /// <summary>
        /// While null, Draw skips the 3D pass and the audio listener stays where it was.
        /// </summary>
        private TCamera mActiveCamera;

        private TSkyBox mSkyBox;

        /// <summary>
        /// Set by a state; Reset drops it to null.
        /// </summary>
        private TWorldManager mWorldManager;

        private bool mIsMusicEnabled = true;

        private float mMusicVolume = 1.0f;

        /// <summary>
        /// Kept even while music is off, so the track can be restarted later.
        /// </summary>
        private Song mCurrentSong;

        private bool mIsMusicRepeating = true;

        #endregion

        #region Constructors

        public TBaseGame()
        {
            mGraphics = new GraphicsDeviceManager(this);
            mGraphics.PreferredBackBufferWidth = 1280;
            mGraphics.PreferredBackBufferHeight = 720;
            // These preferences only take effect if set before the graphics device is created.
            mGraphics.GraphicsProfile = GraphicsProfile.HiDef;
            mGraphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;

            Content.RootDirectory = "Content";

            // The state manager is built here so it exists before Initialize; the other managers
            // wait for the device or content.
            mGameStateManager = new TGameStateManager(this);
        }

        #endregion

        #region Game Methods

        protected override void Initialize()
        {
            mInputManager = new TInputManager(this);
            mStorageDeviceManager = new TStorageDeviceManager();

            // base.Initialize calls LoadContent, so the input and storage managers already exist
            // when the device-bound managers are built.
            base.Initialize();
        }

        protected override void LoadContent()
        {
            mSpriteBatch = new SpriteBatch(GraphicsDevice);
            mMeshManager = new TMeshManager(Content);
            mMaterialManager = new TMaterialManager(Content);
            mLineManager = new TLineManager(GraphicsDevice);
            mSceneManager = new TSceneManager(this);
            mRenderManager = new TRenderManager(this);
            // Must run before any cue plays, because the audio manager loads every sound through
            // this content manager.
            TAudioManager.Initialize(Content);
        }

        protected override void Update(GameTime gameTime)
        {
            // Elapsed game time in seconds; every manager and state below gets this same value.
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Read first so the state and its GUI see this frame's pad state.
            mInputManager.Update();

            if (mNetworkManager != null)
            {
                mNetworkManager.Update();
            }

            mGameStateManager.Update(dt);

            // A finished track is played again here, on the game's thread, and not by the media
            // player's own repeat, so that turning music off is never undone by a replay.
            if (mIsMusicEnabled && mIsMusicRepeating && mCurrentSong != null && MediaPlayer.State == MediaState.Stopped)
            {
                MediaPlayer.Play(mCurrentSong);
            }

            // World and scene advance only when the state returns true from NeedUpdateWorld, yet
            // Draw still draws the scene, so a state can freeze it on screen.
            TGameState lState = mGameStateManager.ActiveGameState;
            if (lState != null && lState.NeedUpdateWorld())
            {
                if (mWorldManager != null)
                {
                    mWorldManager.Update(dt);
                }
                mSceneManager.Update(dt);
            }

            if (mActiveCamera != null)
            {
                mActiveCamera.Update(dt);
            }
            // Runs after the camera update, so 3D sounds are placed against this frame's view.
            TAudioManager.Update(mActiveCamera);

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            TGameState lState = mGameStateManager.ActiveGameState;

            // With no active state the screen is only cleared and base.Draw is skipped.
            if (lState == null)
            {
                GraphicsDevice.Clear(Color.Black);
                return;
            }

            lState.PreDraw();

            // BeginScene and EndScene wrap the 3D pass; without a camera nothing is drawn between
            // them.
            mRenderManager.BeginScene();
            if (mActiveCamera != null)
            {
                Matrix lView = mActiveCamera.View;
                Matrix lProjection = mActiveCamera.Projection;
                if (mSkyBox != null)
                {
                    mSkyBox.Draw(ref lView, ref lProjection);
                }
                mSceneManager.Draw(mActiveCamera);
                lState.Draw(dt);
                // Lines are drawn last, over the sky box, the scene and the state's own 3D.
                mLineManager.Draw(ref lView, ref lProjection);
            }
            mRenderManager.EndScene();

            // The interface is drawn after EndScene, over the finished 3D image.
            lState.DrawInterface(dt);
            lState.PostDraw();

            base.Draw(gameTime);
        }

        #endregion

        #region Methods

        public void SetCamera(TCamera camera)
        {
            mActiveCamera = camera;
        }

        /// <summary>
        /// Clears the scene and the world so the next state builds its own.
        /// </summary>
        public void Reset()
        {
            // Camera, sky box and network manager are kept; a state that needs new ones sets them
            // itself.
            mSceneManager.Clear();
            mLineManager.Clear();
            mMaterialManager.Clear();
            mWorldManager = null;
        }

        /// <summary>
        /// Offers the full game to the pressing controller through the marketplace.
        /// </summary>
        public void Purchase(PlayerIndex playerIndex)
        {
            Guide.ShowMarketplace(playerIndex);
        }

        /// <summary>
        /// Keeps the track as the current one; it only plays while music is enabled.
        /// </summary>
        public void PlayMusic(string path)
        {
            // The track is stored even while music is off, so the repeat check in Update can start
            // it once music is enabled.
            mCurrentSong = Content.Load<Song>(path);
            if (mIsMusicEnabled)
            {
                // The stored volume is reapplied before playing, so a track always starts at the
                // chosen level.
                MediaPlayer.Volume = mMusicVolume;
                MediaPlayer.Play(mCurrentSong);
            }
        }

        public void SetMusicVolume(float volume)
        {
            // Clamped, so 1.5 becomes 1.0 and -0.2 becomes 0.0; applied at once, even while music
            // is off.
            mMusicVolume = MathHelper.Clamp(volume, 0.0f, 1.0f);
            MediaPlayer.Volume = mMusicVolume;
        }

        #endregion

        #region Properties

        public TGameStateManager GameStateManager
        {
            get { return mGameStateManager; }
        }

        public TInputManager InputManager
        {
            get { return mInputManager; }
        }

        public ContentManager ContentManager
        {
            get { return Content; }
        }

        public SpriteBatch SpriteBatch
        {
            get { return mSpriteBatch; }
        }

        public TRenderManager RenderManager
        {
            get { return mRenderManager; }
        }

        public TSceneManager SceneManager
        {
            get { return mSceneManager; }
        }

        public TMaterialManager MaterialManager
        {
            get { return mMaterialManager; }
        }

        public TMeshManager MeshManager
        {
            get { return mMeshManager; }
        }

        public TLineManager LineManager
        {
            get { return mLineManager; }
        }

        public TStorageDeviceManager StorageDeviceManager
        {
            get { return mStorageDeviceManager; }
        }

        public TNetworkManager NetworkManager
        {
            get { return mNetworkManager; }
            // Setting null stops the per-frame network update.
            set { mNetworkManager = value; }
        }

        public TCamera ActiveCamera
        {
            get { return mActiveCamera; }
        }

        public Viewport Viewport
        {
            get { return GraphicsDevice.Viewport; }
        }

        public TSkyBox SkyBox
        {
            get { return mSkyBox; }
            set { mSkyBox = value; }
        }

        public TWorldManager WorldManager
        {
            get { return mWorldManager; }
            set { mWorldManager = value; }
        }

        /// <summary>
        /// Turning music off stops the track; turning it on lets the current track play again.
        /// </summary>
        public bool IsMusicEnabled
        {
            get { return mIsMusicEnabled; }
            set
            {
                // Enabling music does not call Play; Update restarts the stored track only while
                // repeating is on and the player has stopped.
                mIsMusicEnabled = value;
                if (!mIsMusicEnabled)
                {
                    MediaPlayer.Stop();
                }
            }
        }

        public float MusicVolume
        {
            get { return mMusicVolume; }
        }

        /// <summary>
        /// Whether a finished track plays again; a state that plays a list of its own turns it off.
        /// </summary>
        public bool IsMusicRepeating
        {
            get { return mIsMusicRepeating; }
            set { mIsMusicRepeating = value; }
        }

        #endregion
    }
}
