/*
 * OnEnter clears the previous world, loads the font and skins, fixes a camera and builds a fresh
 * TGameWorld with random snowfall as the backdrop. Update counts mTimer down from ten seconds
 * while input is accepted and no exit is under way, choosing the next state from the pad, the
 * keyboard or the timeout; the world itself updates every frame regardless. DrawInterface puts the
 * prompt, the rounded-up countdown and two button hints over the world drawn by Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Burst.Game;
using Burst.Scene;
using SnowWar.Game;

namespace SnowWar.GameState
{
    /// <summary>
    /// Shown after a lost arcade level over the arena: A (or Enter) retries the same level from
    /// the road screen; B, or the countdown running out, gives up. Giving up ends the run at the
    /// arcade end screen when earlier levels scored, otherwise at the title.
    /// </summary>
    class TContinueState : TGameState
    {
        #region Fields

        /// <summary>
        /// The lost arcade level, handed unchanged to TArcadeRoadState on a retry.
        /// </summary>
        private int mLevel;

        private SpriteFont mFont;

        private Texture2D mSkin;

        private Texture2D mInGameSkin;

        private TGameWorld mGameWorld;

        private TTargetCamera mCamera;

        /// <summary>
        /// Starts full at sMaxTimer; the static is initialised before any instance exists.
        /// </summary>
        private float mTimer = sMaxTimer;

        private static float sMaxTimer = 10.0f;

        #endregion

        #region Constructors

        public TContinueState(int level)
        {
            mLevel = level;
        }

        #endregion

        #region State Methods

        public override void OnEnter(TGameStateManager gameStateManager)
        {
            base.OnEnter(gameStateManager);
            // Runs before anything here is loaded or built, so the new backdrop world replaces the
            // previous one.
            ResetWorldAndUnloadResources();

            TBaseGame baseGame = BaseGame;
            ContentManager content = baseGame.Content;
            mFont = content.Load<SpriteFont>("Arial");
            mSkin = content.Load<Texture2D>("Texture/AvatarSnowWar_GUI_export");
            mInGameSkin = content.Load<Texture2D>("Texture/AvatarSnowWar_inGame_export");

            mCamera = new TTargetCamera(new Vector3(24.38f, 15.31f, 21.27f), new Vector3(0, 2, 0));
            baseGame.SetCamera(mCamera);
            mCamera.SetFOV(MathHelper.PiOver4, baseGame.Viewport.AspectRatio, TStatics.sNearPlaneDistance, TStatics.sFarPlaneDistance);

            mGameWorld = new TGameWorld(baseGame);
            mGameWorld.SetupScene();
            mGameWorld.SnowEffector.SetRandomSnowType();
            mGameWorld.SnowEffector.PromptSnow();

            TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Lose);

            IsGameStarted = true;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (CanInput() && !IsGameExiting && !IsGameExited)
            {
                TInputManager inputManager = BaseGame.InputManager;
                // The countdown sits inside the input check, so frames where CanInput is false or
                // an exit has begun do not use up time.
                mTimer -= dt;

                // A from any pad or Enter is checked first, so pressing A and B on the same frame
                // retries.
                if (inputManager.HasButtonPressedForAll(Buttons.A) || inputManager.HasKeyPressed(Keys.Enter))
                {
                    TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Confirm);
                    SetActiveGameState(new TArcadeRoadState(mLevel));
                }
                else if (inputManager.HasButtonPressedForAll(Buttons.B) || mTimer <= 0)
                {
                    TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Cancel);
                    // A timeout takes the same path as B, cancel cue included.
                    GiveUp();
                }
            }

            // Kept outside the input check so the snow keeps falling after a choice is made.
            mGameWorld.Update(dt);
        }

        public override void Draw(float dt)
        {
            base.Draw(dt);
            mGameWorld.Draw(dt);
        }

        public override void DrawInterface(float dt)
        {
            base.DrawInterface(dt);
            SpriteBatch sb = BaseGame.SpriteBatch;
            sb.Begin();

            TGUIHelper.DrawImageCentered(sb, mInGameSkin, 200, ref TRects.sRect[(int)TRects.TRectType.Continue], Color.White);

            // The countdown turns from white to red as it runs out.
            Color color = Color.Lerp(Color.Red, Color.White, mTimer / sMaxTimer);
            // Ceiling shows 4 with 3.2 seconds left and 1 until the timer reaches zero; Max keeps
            // an overshoot below zero displayed as 0, and halfway (5 seconds) the colour is midway
            // between red and white.
            TGUIHelper.DrawNumberCentered(sb, mSkin, (int)Math.Ceiling(Math.Max(mTimer, 0)), 640, 330, color);

            Vector2 position = new Vector2(440, 578);
            TGUIHelper.DrawButtonInstruction(sb, mSkin, mFont, ref position, TRects.TButtonRectType.A, "Continue");
            position = new Vector2(700, 578);
            TGUIHelper.DrawButtonInstruction(sb, mSkin, mFont, ref position, TRects.TButtonRectType.B, "Give Up");

            sb.End();
        }

        #endregion

        #region Methods

        private void GiveUp()
        {
            // A positive arcade total means earlier levels scored, so the end screen is shown and
            // receives this backdrop world.
            if (TStatics.sArcadeTotalScore > 0)
            {
                SetActiveGameState(new TArcadeEndState(mGameWorld));
            }
            else
            {
                SetActiveGameState(new TTitleState());
            }
        }

        #endregion
    }
}
