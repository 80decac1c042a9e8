/*
 * Shows a splash logo for a fixed time and then switches to the title state. OnEnter resets the
 * game, clears the skybox, loads the logo texture and font, and lays both out around the point
 * (640, 360). Update counts mDuration down from three seconds and calls ToMainMenu once it reaches
 * zero. DrawInterface fades the clear color from black to white and the caption from transparent
 * to black over the first two seconds, then holds for the remaining second.
 */
using System;

using Burst.Game;
using Burst.Graphics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;


namespace SnowWar.GameState
{
    public class TLogoState : TGameState
    {
        #region Fields

        private Texture2D mLogoTexture;

        private Vector2 mTextureLeftTop;

        private SpriteFont mFont;

        private Vector2 mTextLeftTop;

        /// <summary>
        /// Total time in seconds. Together with mStayTime it sets the fade length: 3 - 1 = 2
        /// seconds.
        /// </summary>
        private float mMaxDuration = 3.0f;

        /// <summary>
        /// Remaining time, counted down by Update.
        /// </summary>
        private float mDuration = 3.0f;

        /// <summary>
        /// Seconds at the end during which the fade is held at full.
        /// </summary>
        private float mStayTime = 1.0f;

        private String mText = "Jalrevel Games Presents";

        #endregion

        #region Constructors

        public TLogoState()
        {
        }

        #endregion

        #region State Methods

        public override void OnEnter(TGameStateManager gameStateManager)
        {
            base.OnEnter(gameStateManager);

            this.GameStateManager.BaseGame.Reset();

            TBaseGame lBG = this.BaseGame;

            lBG.SkyBox = null;

            TRenderManager.sClearColor = Color.Black;

            mLogoTexture = lBG.ContentManager.Load<Texture2D>("Texture/jalrevel_logo");

            // Centres the logo on (640, 360) using integer half sizes.
            mTextureLeftTop = new Vector2(640 - mLogoTexture.Width / 2,
                 360 - mLogoTexture.Height / 2);

            mFont = lBG.ContentManager.Load<SpriteFont>("GUI");

            Vector2 lSize = mFont.MeasureString(mText);

            // The caption is horizontally centred and placed 10 pixels below the logo's bottom
            // edge.
            mTextLeftTop = new Vector2(640 - lSize.X / 2, 360 + mLogoTexture.Height / 2 + 10);

            IsGameStarted = true;
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            mDuration -= dt;

            // Checking the exit flags keeps a state change from being requested again on later
            // frames while the transition runs.
            if (mDuration <= 0.0f && !IsGameExiting && !IsGameExited)
            {
                // Escape show logo state.

              ToMainMenu();  
            }            
        }

        public override void Draw(float dt)
        {
            base.Draw(dt);
        }

        public override void DrawInterface(float dt)
        {
            base.DrawInterface(dt);

            TBaseGame lBG = this.BaseGame;

            // Example: after 1 second, (3 - 2) / (3 - 1) = 0.5. After 2 seconds the ratio reaches
            // 1 and is clamped there for the last second.
            float lTimeRatio = (mMaxDuration - mDuration) / (mMaxDuration - mStayTime);

            if (lTimeRatio > 1.0f)
            {
                lTimeRatio = 1.0f;
            }
            
            // Uses the same value for all three channels, so the background goes from black at 0
            // to white at 1.
            TRenderManager.sClearColor = new Color(new Vector3(lTimeRatio));

            SpriteBatch lSpriteBatch = lBG.SpriteBatch;

            lSpriteBatch.Begin();

            lSpriteBatch.Draw(mLogoTexture, mTextureLeftTop, Color.White);

            // The caption is black with alpha equal to the ratio, so it appears as the background
            // turns light.
            lSpriteBatch.DrawString(mFont, mText, mTextLeftTop, new Color(Color.Black, lTimeRatio));

            lSpriteBatch.End();
        }

        #endregion

        #region Methods

        private void ToMainMenu()
        {
            SetActiveGameState(new TTitleState());

            return;
        }

        #endregion
    }
}
