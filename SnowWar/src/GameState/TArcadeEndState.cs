/*
 * Runs the arcade results screen: it stands the player's avatar in the scene playing a win
 * animation, then counts up the stage scores, counts up the total, and slides in a ranking
 * message, one phase at a time. Phases are indexed by TBlendState, and two parallel delegate
 * arrays hold an entry function and a per-frame update for each phase. Each update animates its
 * phase and calls the next entry function once its animation ends. Enter or A jumps straight to
 * the next phase's entry. A press after the last phase saves and moves to the high-score state, or
 * asks for a storage device if none is set. DrawInterface draws every panel whose phase has been
 * reached, fading in the newest one.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Burst.Avatar;
using Burst.Game;
using Burst.GUI;
using Burst.Scene;
using Burst.Graphics;
using Burst.System;
using SnowWar.Game;

namespace SnowWar.GameState
{
    class TArcadeEndState : TGameState
    {
        #region Types

        /// <summary>
        /// The order of these values matters: ToNextState adds one to the current value, DrawScores
        /// compares with &gt;=, and TypeCount sizes the delegate arrays.
        /// </summary>
        public enum TBlendState
        {
            StageScores,
            TotalScores,
            Ranking,
            BlendEnded,

            TypeCount,
        }

        #endregion
        #region Member

        private static Vector3 sCameraStartPosition = new Vector3(24.38f, 15.31f, 21.27f);

        private SpriteFont mFont;
        private Texture2D mSkin;
        private Texture2D mInGameSkin;
        private Texture2D mItemSkin;

        private TGameWorld mGameWorld;
        private TTargetCamera mCamera;
        private TFunction[] mTransitionFunctions;
        private TUpdateFunction[] mUpdateFunctions;
        private TBlendState mBlendState = TBlendState.StageScores;
        private float mStateDuration = 0f;
        /// <summary>
        /// Displayed stage values, counting up toward TStatics.sArcadeScores.
        /// </summary>
        private float[] mStageScores;
        private float mTotalScore = 0f;
        /// <summary>
        /// Displayed total, counting up toward mTotalScore.
        /// </summary>
        private float mBlendTotalScore = 0f;
        private Vector2 mTextPosition;
        /// <summary>
        /// Stays null until Ranking first runs, then is kept, so the score is recorded once.
        /// </summary>
        private String mMessage = null;

        private TSceneNode mSceneNode;
        /// <summary>
        /// Avatar heading in radians, set to face the camera and turned with the shoulder buttons.
        /// </summary>
        private float mYaw;

        #endregion
        #region Constructor

        public TArcadeEndState(TGameWorld gameWorld)
        {
            mGameWorld = gameWorld;
            // Entries must follow the enum order because both arrays are indexed by
            // (int)mBlendState.
            mTransitionFunctions = new TFunction[(int)TBlendState.TypeCount]
            {
                new TFunction(StageScores),
                new TFunction(TotalScores),
                new TFunction(Ranking),
                new TFunction(BlendEnded),
            };
            mUpdateFunctions = new TUpdateFunction[(int)TBlendState.TypeCount]
            {
                new TUpdateFunction(StageScores),
                new TUpdateFunction(TotalScores),
                new TUpdateFunction(Ranking),
                new TUpdateFunction(BlendEnded),
            };
        }

        #endregion
        #region GameState Overrides

        public override void OnEnter(TGameStateManager gameStateManager)
        {
            base.OnEnter(gameStateManager);
            LoadResources();
            SetupScene();
            // Sized before StageScores() so the update and draw code can index it; it starts at
            // zero so the scores count up from 0.
            mStageScores = new float[TStatics.sArcadeScores.Length];
            StageScores();

            IsGameStarted = true;
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Input and phase animation stop once the game is exiting, but the world keeps
            // updating.
            if (!IsGameExiting && !IsGameExited)
            {
                ProcessInput(dt);
                UpdateStates(dt);
            }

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
            SpriteBatch spriteBatch = BaseGame.SpriteBatch;
            spriteBatch.Begin();

            DrawScores(spriteBatch);

            // The Continue prompt appears only after the final phase.
            if (mBlendState == TBlendState.BlendEnded)
            {
                Vector2 position = Vector2.Zero;
                // Places the prompt at X 850.
                position.X = 0 + 50 * 17;
                position.Y = 578;
                TGUIHelper.DrawButtonInstruction(spriteBatch, mSkin, mFont, ref position, TRects.TButtonRectType.A, "Continue");
            }

            spriteBatch.End();
        }

        #endregion
        #region Init

        private void LoadResources()
        {
            TBaseGame baseGame = BaseGame;
            ContentManager content = baseGame.Content;
            mFont = content.Load<SpriteFont>("Arial");
            mSkin = content.Load<Texture2D>("Texture/AvatarSnowWar_GUI_export");
            mInGameSkin = content.Load<Texture2D>("Texture/AvatarSnowWar_inGame_export");
            mItemSkin = content.Load<Texture2D>("Texture/ASW_icons_export");
        }

        private void SetupScene()
        {
            TBaseGame baseGame = BaseGame;
            mCamera = new TTargetCamera(sCameraStartPosition, new Vector3(0, 2, 0));
            baseGame.SetCamera(mCamera);
            mCamera.PositionBlendRatio = 0.5f;
            Viewport viewport = baseGame.Viewport;
            mCamera.SetFOV(MathHelper.PiOver4, viewport.AspectRatio, TStatics.sNearPlaneDistance, TStatics.sFarPlaneDistance);

            mGameWorld.SnowEffector.SetRandomSnowType();
            mGameWorld.SnowEffector.PromptSnow();
            mGameWorld.RemoveAllCharacters();

            // The player's avatar may be null; then none is shown and mSceneNode stays null.
            TAvatarEntity avatarEntity = TStatics.sAvatarEntities[(int)TStatics.sPlayerIndex];
            if (avatarEntity != null)
            {
                // An avatar not yet attached gets a new node; an attached one has its existing
                // parent node added back to the scene manager. Either way mSceneNode is read from
                // ParentNode afterwards.
                if (avatarEntity.ParentNode == null)
                {
                    TSceneNode node = baseGame.SceneManager.CreateSceneNode("");
                    node.AddEntity(avatarEntity);
                }
                else
                {
                    baseGame.SceneManager.AddSceneNode(avatarEntity.ParentNode);
                }

                mSceneNode = avatarEntity.ParentNode;
                mSceneNode.Position = new Vector3(19.3f, 10f, 13.3f);
                Vector3 direction = mCamera.Position - mSceneNode.Position;
                // Guards Normalize against a zero vector when the camera sits on the avatar; mYaw
                // then keeps its previous value.
                if (direction.LengthSquared() > 0)
                {
                    direction.Normalize();
                    mYaw = THelper.GetYawFromDirection(ref direction);
                }
                mSceneNode.Rotation = Matrix.CreateFromYawPitchRoll(mYaw, 0, 0);

                TAnimationState animationState = TAnimationState.ArcadeWin_A;
                // Male bodies play ArcadeWin_B and all others play ArcadeWin_D, so the initial
                // ArcadeWin_A is always replaced.
                if (avatarEntity.Description.BodyType == Microsoft.Xna.Framework.GamerServices.AvatarBodyType.Male)
                {
                    animationState = TAnimationState.ArcadeWin_B;
                }
                else
                {
                    animationState = TAnimationState.ArcadeWin_D;
                }
                avatarEntity.AnimationController.Play((int)animationState);
            }
        }

        /// <summary>
        /// mSceneNode is only set when the player has an avatar entity; without one there is
        /// nothing to turn.
        /// </summary>
        private void UpdateRotation()
        {
            if (mSceneNode == null)
            {
                return;
            }
            Matrix orientation = Matrix.CreateFromYawPitchRoll(mYaw, 0, 0);
            mSceneNode.Rotation = orientation;
        }

        private void ProcessInput(float dt)
        {
            TInputManager inputManager = BaseGame.InputManager;
            ProcessKeyboardInput(inputManager, dt);
            ProcessGamepadInput(inputManager, dt);
        }

        private void ProcessKeyboardInput(TInputManager inputManager, float dt)
        {
            if (inputManager.HasKeyPressed(Keys.Enter))
            {
                ToNextState();
            }
        }

        private void ProcessGamepadInput(TInputManager inputManager, float dt)
        {
            if (inputManager.HasButtonPressedForAll(Buttons.A))
            {
                ToNextState();
            }

            // Turns at 1.7 radians per second, and the left shoulder wins when both shoulders are
            // held.
            float turnSpeed = dt * 1.7f;
            float previousYaw = mYaw;
            if (inputManager.IsButtonDownForAll(Buttons.LeftShoulder))
            {
                mYaw += turnSpeed;
            }
            else if (inputManager.IsButtonDownForAll(Buttons.RightShoulder))
            {
                mYaw -= turnSpeed;
            }

            // The rotation matrix is rebuilt only when the yaw actually changed.
            if (previousYaw != mYaw)
            {
                UpdateRotation();
            }
        }

        private void ToNextState()
        {
            // From Ranking (2) this calls the BlendEnded entry (3); from BlendEnded the value
            // reaches TypeCount and the screen exits.
            int nextState = (int)mBlendState;
            ++nextState;
            if (nextState < (int)TBlendState.TypeCount)
            {
                mTransitionFunctions[nextState]();
            }
            else
            {
                TBaseGame baseGame = BaseGame;
                // Without a device it only prompts and stays here; the next press tries again.
                if (baseGame.StorageDeviceManager.Device != null)
                {
                    TSaveData.Save(baseGame.StorageDeviceManager.Device);
                    SetActiveGameState(new THighestScoreState());
                }
                else
                {
                    baseGame.StorageDeviceManager.PromptForDevice();
                }
            }
        }

        #endregion
        #region Update State

        private void UpdateStates(float dt)
        {
            // The accumulated duration drives the fade-in alpha in DrawScores.
            mStateDuration += dt;
            mUpdateFunctions[(int)mBlendState](dt);
        }

        private void SetState(TBlendState state)
        {
            mBlendState = state;
            // Resetting the duration restarts the fade for the new phase.
            mStateDuration = 0;
        }

        private void StageScores()
        {
            SetState(TBlendState.StageScores);
        }

        /// <summary>
        /// Counts at 100 points per second. The non-short-circuit &amp; keeps calling BlendFloat
        /// for every score even after an earlier one reports it is unfinished.
        /// </summary>
        private void StageScores(float dt)
        {
            float speed = dt * 100;
            bool isAllBlendEnd = true;
            for (int i = 0; i < mStageScores.Length; ++i)
            {
                isAllBlendEnd = isAllBlendEnd & TBlendButtonGroup.BlendFloat(ref mStageScores[i], mStageScores[i], TStatics.sArcadeScores[i], speed);
            }

            if (isAllBlendEnd)
            {
                TotalScores();
            }
        }

        /// <summary>
        /// Snaps every stage value to its final score, which matters when the count was skipped,
        /// and sums the total. mBlendTotalScore is not reset, so its count continues from its
        /// current value.
        /// </summary>
        private void TotalScores()
        {
            SetState(TBlendState.TotalScores);
            mTotalScore = 0;
            for (int i = 0; i < mStageScores.Length; ++i)
            {
                mStageScores[i] = TStatics.sArcadeScores[i];
                mTotalScore += TStatics.sArcadeScores[i];
            }
        }

        private void TotalScores(float dt)
        {
            // The total counts at 1000 points per second.
            float speed = dt * 1000;
            bool isBlendEnd = TBlendButtonGroup.BlendFloat(ref mBlendTotalScore, mBlendTotalScore, mTotalScore, speed);

            if (isBlendEnd)
            {
                Ranking();
            }
        }

        /// <summary>
        /// Snaps the displayed total in case its count was skipped.
        /// </summary>
        private void Ranking()
        {
            SetState(TBlendState.Ranking);
            mBlendTotalScore = mTotalScore;
            // The mMessage guard keeps a repeated entry from adding the score to the table twice.
            if (mMessage == null)
            {
                int playerIndex = (int)TStatics.sPlayerIndex;
                // Stays -1 when the player has no gamer tag, which leads to the generic message.
                int rankIndex = -1;
                if (TStatics.sGamerTags[playerIndex]  != null)
                {
                    rankIndex = TScoreRecord.AddScore(TStatics.sGamerTags[playerIndex], mTotalScore, TSaveData.OptionData.ArcadeGamerTags, TSaveData.OptionData.ArcadeScores);
                }

                // A rank index of 0 shows "You got rank 1 in Ranking!"; any negative index shows
                // "Nice Play!".
                if (rankIndex >= 0)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("You got rank ");
                    sb.Append(rankIndex + 1);
                    sb.Append(" in Ranking!");
                    mMessage = sb.ToString();
                }
                else
                {
                    mMessage = "Nice Play!";
                }
            }
            // The message starts at X 1280, the right end of the 1280-wide bar, and slides left.
            mTextPosition = new Vector2(1280, 580);
        }

        private void Ranking(float dt)
        {
            float speed = dt * 1000;
            // Slides at 1000 pixels per second toward X 305.
            bool isBlendEnd = TBlendButtonGroup.BlendFloat(ref mTextPosition.X, mTextPosition.X, 305, speed);

            if (isBlendEnd)
            {
                BlendEnded();
            }
        }

        private void BlendEnded()
        {
            SetState(TBlendState.BlendEnded);
            // Snaps the message into place in case the slide was skipped.
            mTextPosition.X = 305f;
        }

        /// <summary>
        /// Nothing animates in the last phase; the screen waits for input.
        /// </summary>
        private void BlendEnded(float dt)
        {
        }

        private void DrawScores(SpriteBatch sb)
        {
            // Always true, since StageScores is the first phase, so the stage panel is always
            // drawn.
            if (mBlendState >= TBlendState.StageScores)
            {
                Rectangle dest = new Rectangle(300, 150, 300, 280);
                float alpha = 1f;
                if (mBlendState == TBlendState.StageScores)
                {
                    // Alpha rises by 0.7 per second and reaches 1 after about 1.43 seconds.
                    alpha = Math.Min(mStateDuration * 0.7f, 1f);
                }
                TGUIManager.DrawNinePartsImage(sb, mSkin, TRects.sMenuBackground, ref dest, new Color(Color.Black, alpha * 0.5f));
                Color color = new Color(Color.White, alpha);
                Vector2 position = Vector2.Zero;
                position.X = dest.X + 5;
                position.Y = dest.Y + 5;
                TGUIManager.DrawStringWithOutline(sb, mFont, "Stage Scores", ref position, color);

                dest.Y = dest.Y + 50;
                int nextY = 30;
                Color color1 = Color.Violet;
                Color color2 = Color.Orange;
                for (int i = 0; i < mStageScores.Length; ++i)
                {
                    // Row colours step from violet toward orange; with 5 stages the ratios are 0,
                    // 0.2, 0.4, 0.6 and 0.8, so the last row never reaches full orange.
                    float ratio = (float)i / mStageScores.Length;
                    Color color3 = Color.Lerp(color1, color2, ratio);
                    color3.A = (byte)(alpha * 255);

                    int y = dest.Y + nextY * i;
                    TGUIHelper.DrawNumber(sb, mSkin, i + 1, dest.X + 15, y, color3);
                    int score = (int)mStageScores[i];
                    int digitCount = THelper.GetDigitCount(score);
                    // Right-aligns the number before the star at Right - 80, allowing 20 pixels
                    // per digit: a score of 345 starts at 600 - 80 - 60 = 460.
                    TGUIHelper.DrawNumber(sb, mSkin, score, dest.Right - 80 - digitCount * 20, y, color3);
                    position.X = dest.Right - 80;
                    position.Y = y;
                    sb.Draw(mSkin, position, TRects.sRect[(int)TRects.TRectType.Star], color);
                }
            }

            if (mBlendState >= TBlendState.TotalScores)
            {
                Rectangle dest = new Rectangle(300, 450, 300, 100);
                float alpha = 1f;
                if (mBlendState == TBlendState.TotalScores)
                {
                    alpha = Math.Min(mStateDuration * 0.7f, 1f);
                }
                TGUIManager.DrawNinePartsImage(sb, mSkin, TRects.sMenuBackground, ref dest, new Color(Color.Black, alpha * 0.5f));
                Color color = new Color(Color.White, alpha);
                Vector2 position = Vector2.Zero;
                int offset = 10;
                position.X = dest.X + offset;
                position.Y = dest.Y + offset;
                TGUIManager.DrawStringWithOutline(sb, mFont, "Total Score", ref position, color);

                position.X = dest.Right - 80;
                position.Y += offset * 5;
                sb.Draw(mSkin, position, TRects.sRect[(int)TRects.TRectType.Star], color);

                Color color1 = Color.OrangeRed;
                Color color2 = Color.Gold;
                // Shifts from orange-red toward gold as the total counts up; a total of zero
                // stays orange-red.
                float ratio = mTotalScore != 0 ? mBlendTotalScore / mTotalScore : 0.0f;
                Color color3 = Color.Lerp(color1, color2, ratio);
                color3.A = (byte)(alpha * 255);
                // The displayed total is truncated to a whole number while it counts up.
                int totalScore = (int)mBlendTotalScore;
                int digitCount = THelper.GetDigitCount(totalScore);
                TGUIHelper.DrawNumber(sb, mSkin, totalScore, dest.Right - 80 - digitCount * 20, (int)position.Y, color3);
            }

            if (mBlendState >= TBlendState.Ranking)
            {
                float alpha = 1f;
                if (mBlendState == TBlendState.Ranking)
                {
                    alpha = Math.Min(mStateDuration * 0.7f, 1f);
                }
                
                if (mMessage != null)
                {
                    Color color = new Color(Color.White, alpha);
                    // A full-width bar sits behind the message at the message's height, faded with
                    // it.
                    sb.Draw(mSkin, new Rectangle(0, (int)mTextPosition.Y - 5, 1280, 45), TRects.sRect[(int)TRects.TRectType.TextBackground], 
                        new Color(Color.Black, alpha));

                    TGUIManager.DrawStringWithOutline(sb, mFont, mMessage, ref mTextPosition, color);
                }
            }
        }

        #endregion
    }
}
