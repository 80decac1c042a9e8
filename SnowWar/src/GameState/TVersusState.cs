/*
 * Runs one two-team versus match from the Ready banner through to the result screen. The
 * constructor stores the world and builds two tables indexed by TGameStatus: one called once when
 * a status is entered and one called every frame while it lasts. OnEnter loads content, places and
 * assigns every character, and builds the pause menu. Each Update routes pad input to the human
 * controllers and the AI, steps the world, then steps the status machine through UpdateGame and
 * SetGameStatus, which share mStateDuration and mStateFlag. After the match ends, one player
 * orbits the camera around the last-hit character until A opens TVersusResultState.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Burst.Game;
using Burst.Scene;
using Burst.GUI;
using Burst.Graphics;
using Burst.System;

using SnowWar.Game;

namespace SnowWar.GameState
{
    class TVersusState : TGameState
    {
        private TTargetCamera mCamera;

        private SpriteFont mFont;
        private Texture2D mSkin;
        private Texture2D mTitleSkin;
        private Texture2D mInGameSkin;
        private Texture2D mItemSkin;

        private TGameWorld mGameWorld;
        private TCharacterInfoRenderer mCharacterInfoRenderer;

        /// <summary>
        /// One controller per character whose slot is marked Player; CPU slots go to
        /// mAITeamController, and any other slot gets no controller.
        /// </summary>
        private List<TPlayerController> mPlayerControllers = new List<TPlayerController>();
        private TAITeamController mAITeamController;

        private TGUIManager mGUIManager;

        private TPauseMenu mPauseMenu;

        #region Group for Game state
        private TGameStatus mGameStatus;
        /// <summary>
        /// Seconds since the last SetGameStatus call. It only advances in UpdateGame, so it stops
        /// while the game is paused.
        /// </summary>
        private float mStateDuration;
        /// <summary>
        /// A one-shot latch that lets a status fire a single mid-status event, such as the Fight
        /// banner. SetGameStatus clears it.
        /// </summary>
        private bool mStateFlag;

        private TFunction[] mStateTransitionFunctions;
        private TUpdateFunction[] mStateUpdateFunctions;

        /// <summary>
        /// The team that was not defeated, 0 or 1, set when Playing ends.
        /// </summary>
        private int mWinTeam;
        #endregion

        #region Group for camera
        /// <summary>
        /// Orbit angles and distance for the camera after the match. The input code clamps mPhi to
        /// -π/4..0 and mRadius to 2.5..8 before use.
        /// </summary>
        private float mTheta;
        private float mPhi;
        private float mRadius = 2f;
        #endregion

        public TVersusState(TGameWorld gameWorld)
        {
            mGameWorld = gameWorld;

            // Both tables are indexed by (int)TGameStatus. Entry order must follow the enum, with
            // null at the None slot. An enum value outside the table throws in SetGameStatus and
            // UpdateGame.
            mStateTransitionFunctions = new TFunction[]
            {
                null,
                GetReady,
                Playing,
                JustEnded,
                Ended,
            };
            mStateUpdateFunctions = new TUpdateFunction[]
            {
                null,
                GetReady,
                Playing,
                JustEnded,
                Ended,
            };
        }

        /// <summary>
        /// The order matters: SetupScene hands the fonts and textures from LoadResources to the
        /// character info renderer, and SetupGUI uses mSkin and mFont for the pause menu.
        /// </summary>
        public override void OnEnter(TGameStateManager gameStateManager)
        {
            base.OnEnter(gameStateManager);

            LoadResources();

            SetupScene();

            SetupGUI();

            IsGameStarted = true;
        }

        /// <summary>
        /// The world is only told the game exited if one was supplied to the constructor.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();

            if (mGameWorld != null)
            {
                mGameWorld.OnGameExit();
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            TInputManager inputManager = BaseGame.InputManager;

            if (CanInput())
            {
                ProcessInput(dt);

                // Controllers and the AI only act in Playing. The world and the status machine
                // also run during the Ready, end and result phases, so animations and timers
                // continue there.
                if (!IsGamePaused)
                {
                    if (mGameStatus == TGameStatus.Playing)
                    {
                        for (int i = 0; i < mPlayerControllers.Count; ++i)
                        {
                            mPlayerControllers[i].ProcessInput(inputManager, dt);
                        }

                        mAITeamController.Update(dt);
                    }

                    mGameWorld.Update(dt);

                    UpdateGame(dt);

                    if (mGameStatus == TGameStatus.Playing)
                    {
                        UpdateCamera(dt);
                    }
                }
                else
                {
                    // While paused, neither the world nor mStateDuration advances. Only the pause
                    // menu and its GUI update.
                    UpdateGamePause(dt);
                }
            }

            // Vibration is updated every frame, even when paused or when CanInput blocks input.
            for (int i = 0; i < mPlayerControllers.Count; ++i)
            {
                mPlayerControllers[i].UpdateVibration(dt);
            }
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

            mCharacterInfoRenderer.Draw(sb, dt);
            mGameWorld.DrawInterface(sb);

            // The result banner fades in: alpha = mStateDuration - 1, so it is 0.5 at 1.5 seconds
            // and full from 2 seconds. The Next prompt shows at once, but A is only accepted after
            // 3 seconds.
            if (mGameStatus == TGameStatus.Ended)
            {
                float alpha = Math.Min(mStateDuration - 1f, 1f);
                
                TGUIHelper.DrawImageCentered(sb, mInGameSkin, 72, ref TRects.sRect[(int)TRects.TRectType.ResultP0], new Color(Color.White, alpha));

                Vector2 pos = Vector2.Zero;
                pos.X = 700;
                pos.Y = 560;
                TGUIHelper.DrawButtonInstruction(sb, mSkin, mFont, ref pos, TRects.TButtonRectType.A, "Next");
            }

            sb.End();

            // The additive layer is drawn after the main batch has ended, and the pause GUI and
            // menu come last so they cover everything else.
            mGameWorld.DrawAdditiveInterface(sb);

            if (IsGamePaused == true)
            {
                mGUIManager.Draw(dt);
                sb.Begin();
                mPauseMenu.Draw(sb, dt);
                sb.End();
            }
        }

        private void LoadResources()
        {
            TBaseGame game = BaseGame;
            ContentManager content = game.Content;

            mFont = content.Load<SpriteFont>("Arial");
            mSkin = content.Load<Texture2D>("Texture/AvatarSnowWar_GUI_export");
            mTitleSkin = content.Load<Texture2D>("Texture/ASW_GUI_titles");
            mInGameSkin = content.Load<Texture2D>("Texture/AvatarSnowWar_inGame_export");
            mItemSkin = content.Load<Texture2D>("Texture/ASW_icons_export");

            // The loading screen is drawn with the title skin, which is why that texture is loaded
            // before this call.
            TTitleState.DrawLoadingScreen(BaseGame, mTitleSkin);

        }
        private void SetupScene()
        {
            TBaseGame game = BaseGame;

            mCamera = new TTargetCamera(new Vector3(0f, 9.24f, 16f), new Vector3(0f, -0.3f, 1.3f));

            game.SetCamera(mCamera);

            Viewport viewport = game.Viewport;
            // The aspect ratio comes from the game viewport when the scene is set up.
            mCamera.SetFOV(MathHelper.PiOver4, viewport.AspectRatio, TStatics.sNearPlaneDistance, TStatics.sFarPlaneDistance);

            mCamera.PositionBlendRatio = TStatics.sCameraPositionBlendRatio;

            mGameWorld.IsBiasedItemGeneration = true;

            mAITeamController = new TAITeamController(mGameWorld);

            mCharacterInfoRenderer = new TCharacterInfoRenderer(mGameWorld, mFont, mSkin, mInGameSkin, mItemSkin);

            mCharacterInfoRenderer.IsDrawWin = true;

            // 캐릭터 추가하고 위치 잡기 
            int teamIndex = 0;
            int characterCount = mGameWorld.GetCharacterCount(teamIndex);
            int cpuLevel = 1;

            // Team 0 stands in a two-column grid on the positive z side: j%2 gives x of -2 or 2,
            // and j/2 gives rows at z 4, 8, 12. Character 3 lands at (2, 8). Everyone faces yaw 0.
            for (int j = 0; j < characterCount; ++j)
            {
                TCharacter character = mGameWorld.GetCharacter(teamIndex, j);
                int playerIndex = character.PlayerIndex;

                // The character's PlayerIndex selects its slot in the static participation, CPU
                // level and gamer tag tables.
                if (TStatics.sParticipationTypes[playerIndex] == TParticipationType.Player)
                {
                    mPlayerControllers.Add(new TPlayerController(character, (PlayerIndex)playerIndex));
                }
                else if (TStatics.sParticipationTypes[playerIndex] == TParticipationType.CPU)
                {
                    TAIController aiController = mAITeamController.AddAIController(character, TStatics.sVersusCPULevels[playerIndex]);
                    aiController.RandomAttributes();

                    cpuLevel++;
                }

                int x = j % 2;
                int z = (int)(j / 2f);

                character.SetPosition(x * 4 - 2f, z * 4 + 4f);
                character.Name = TStatics.sGamerTags[playerIndex];

                // Slots without a gamer tag get a random name based on the avatar's body type.
                if (character.Name == null)
                {
                    character.Name = TStatics.GetRandomName(character.AvatarEntity.Description.BodyType);
                }

                character.Idle();
                character.SetYaw(0);
            }

            teamIndex = 1;
            characterCount = mGameWorld.GetCharacterCount(teamIndex);
            // Team 1 uses the same grid mirrored to negative z, for example (2, -8) for character
            // 3, and faces yaw π toward team 0.
            for (int j = 0; j < characterCount; ++j)
            {
                TCharacter character = mGameWorld.GetCharacter(teamIndex, j);
                int playerIndex = character.PlayerIndex;

                if (TStatics.sParticipationTypes[playerIndex] == TParticipationType.Player)
                {
                    mPlayerControllers.Add(new TPlayerController(character, (PlayerIndex)playerIndex));
                }
                else if (TStatics.sParticipationTypes[playerIndex] == TParticipationType.CPU)
                {
                    TAIController aiController = mAITeamController.AddAIController(character, TStatics.sVersusCPULevels[playerIndex]);
                    aiController.RandomAttributes();

                    cpuLevel++;
                }

                int x = j % 2;
                int z = (int)(j / 2f);

                character.SetPosition(x * 4 - 2f, -(z * 4 + 4f));
                character.Name = TStatics.sGamerTags[playerIndex];

                if (character.Name == null)
                {
                    character.Name = TStatics.GetRandomName(character.AvatarEntity.Description.BodyType);
                }

                character.Idle();
                character.SetYaw(MathHelper.Pi);
            }

            // Targets are assigned only after every character on both teams has been placed.
            mGameWorld.AssignCharacterTargets();
        }

        private void ProcessInput(float dt)
        {
            TInputManager inputManager = BaseGame.InputManager;

            ProcessKeyboardInput(inputManager, dt);
            ProcessGamepadInput(inputManager, dt);
        }
        private void ProcessKeyboardInput(TInputManager inputManager, float dt)
        {
            TRenderManager renderManager = BaseGame.RenderManager;

            // Debug keys: H toggles HDR rendering, and Escape pauses on behalf of player one.
            if (inputManager.HasKeyPressed(Keys.H))
            {
                renderManager.IsHDREnabled = !renderManager.IsHDREnabled;
            }

            if (inputManager.HasKeyPressed(Keys.Escape))
            {
                PauseGame(PlayerIndex.One);
            }

            // Add steps the status None → GetReady → Playing → JustEnded and then wraps to 0, so
            // Ended is never picked this way. SetGameStatus runs the entry action of the new
            // status, and a wrap to None goes straight back to GetReady through UpdateGame.
            if (inputManager.HasKeyPressed(Keys.Add))
            {
                int gameStatus = (int)mGameStatus;
                ++gameStatus;

                if (gameStatus > (int)TGameStatus.JustEnded)
                {
                    gameStatus = 0;
                }

                SetGameStatus((TGameStatus)gameStatus);
            }
        }
        private void ProcessGamepadInput(TInputManager inputManager, float dt)
        {
            // All four pads are polled, including pads with no participant. Start from any pad
            // opens the pause menu for that pad.
            for (int i = 0; i <= (int)PlayerIndex.Four; ++i)
            {
                PlayerIndex index = (PlayerIndex)i;

                if (inputManager.HasButtonPressed(index, Buttons.Start))
                {
                    PauseGame(index);
                }

                // A pad assigned to a human that is not connected forces a pause. The IsGamePaused
                // check keeps this from closing the menu again on later frames.
                if (TStatics.sParticipationTypes[i] == TParticipationType.Player &&
                    inputManager.IsGamePadConnected(index) == false &&
                    IsGamePaused == false)
                {
                    PauseGame(index);
                }
            }

            // Once the match has Ended, the pad of the last-hit character (or team 0's first
            // character) drives the orbit camera used by UpdateSphericalCamera.
            if (mGameStatus == TGameStatus.Ended && IsGamePaused == false)
            {
                TCharacter character = mGameWorld.LastHitCharacter;

                if (character == null)
                {
                    character = mGameWorld.GetCharacter(0, 0);
                }

                Vector2 thumbStickValue = inputManager.GetGamePadState(character.PlayerIndex).ThumbSticks.Right;
                // The stick step is per frame, not scaled by dt: a full tilt turns the orbit by
                // 0.05 radians each update.
                mTheta += thumbStickValue.X * 0.05f;
                mPhi -= thumbStickValue.Y * 0.05f;
                mPhi = MathHelper.Clamp(mPhi, -MathHelper.PiOver4, 0f);

                PlayerIndex playerIndex = (PlayerIndex)character.PlayerIndex;

                // The shoulders zoom at 3 units per second. The clamp also lifts the initial
                // radius of 2 to 2.5 on the first Ended frame.
                float delta = dt * 3f;

                if (inputManager.IsButtonDown(playerIndex, Buttons.LeftShoulder))
                {
                    mRadius -= delta;
                }
                if (inputManager.IsButtonDown(playerIndex, Buttons.RightShoulder))
                {
                    mRadius += delta;
                }

                mRadius = MathHelper.Clamp(mRadius, 2.5f, 8f);

                // Win counts are only raised for human controllers on the winning team, and only
                // when leaving for the result state after 3 seconds of Ended.
                if (inputManager.HasButtonPressedForAll(Buttons.A) && mStateDuration > 3f)
                {
                    for (int i = 0; i < mPlayerControllers.Count; ++i)
                    {
                        if (mPlayerControllers[i].Player.TeamID == mWinTeam)
                        {
                            TStatics.sWinCount[mPlayerControllers[i].Player.PlayerIndex]++;
                        }
                    }

                    SetActiveGameState(new TVersusResultState(mGameWorld.GetBattleResult(), mGameWorld));
                }
            }
        }
        /// <summary>
        /// The follow camera backs off as the farthest character moves out. Z = max(1.795·maxZ,
        /// 7.46) and Y = max(1.0366·maxZ, 4.31); both floors give way at about maxZ 4.16, so the
        /// camera slides along one line. For maxZ 6 the target is (0, 6.22, 10.77).
        /// </summary>
        private void UpdateCamera(float dt)
        {
            float maxZ = mGameWorld.GetCharacterMaxZ();

            Vector3 cameraPosition = Vector3.Zero;
            cameraPosition.Z = Math.Max(maxZ * 1.795f, 7.46f);
            cameraPosition.Y = Math.Max(maxZ * 1.0366f, 4.31f);

            mCamera.TargetPosition = cameraPosition;
        }

        #region Group for GUI
        /// <summary>
        /// The pause menu's layout becomes the GUI manager's layout, and both are drawn and updated
        /// only while paused.
        /// </summary>
        private void SetupGUI()
        {
            TBaseGame game = BaseGame;

            mGUIManager = new TGUIManager(game);

            mGUIManager.LoadFont(game.Content.Load<SpriteFont>("GUI"));
            mGUIManager.AddSkin(mSkin);

            TGUIHelper.AddRect(mGUIManager, TRects.TRectType.Button);
            TGUIHelper.AddRect(mGUIManager, TRects.TRectType.FocusedButton);
            TGUIHelper.AddRect(mGUIManager, TRects.TRectType.MiddleButton);
            TGUIHelper.AddRect(mGUIManager, TRects.TRectType.FocusedMiddleButton);
            TGUIHelper.AddRect(mGUIManager, TRects.TRectType.LargeButton);
            TGUIHelper.AddRect(mGUIManager, TRects.TRectType.FocusedLargeButton);
            TGUIHelper.AddRect(mGUIManager, TRects.TRectType.SemiWhite);
            TGUIHelper.AddRect(mGUIManager, TRects.TRectType.White);

            mPauseMenu = new TPauseMenu(game, mGUIManager, this, mFont);

            mGUIManager.GUILayout = mPauseMenu.Layout;
        }

        /// <summary>
        /// The pad that opened the menu is the only one whose Start closes it. IsGamePaused stays
        /// true until UpdateGamePause sees the close blend finish.
        /// </summary>
        private void PauseGame(PlayerIndex playerIndex)
        {
            if (!IsGamePaused)
            {
                IsGamePaused = true;
                mPauseMenu.Activate(playerIndex);
            }
            else
            {
                if (playerIndex == mPauseMenu.PlayerIndex)
                {
                    mPauseMenu.Deactivate(playerIndex);
                }
            }
        }
        private void UpdateGamePause(float dt)
        {
            // GUI input and its sounds are held back while the how-to-play page is showing, but
            // the pause menu still updates.
            if (!mPauseMenu.IsShowingHowToPlay)
            {
                mGUIManager.Update(dt);

                TAudioHelper.ProcessGuiSound(mGUIManager);
            }

            mPauseMenu.Update(dt);

            if (!mPauseMenu.IsActive && mPauseMenu.IsBlendEnded)
            {
                IsGamePaused = false;
            }
        }
        #endregion

        /// <summary>
        /// The timer advances before the per-status update, so thresholds compare against time
        /// including this frame. The status starts at None (index 0) and moves to GetReady once the
        /// state's entering phase is over.
        /// </summary>
        private void UpdateGame(float dt)
        {
            mStateDuration += dt;

            if (mStateUpdateFunctions[(int)mGameStatus] != null)
            {
                mStateUpdateFunctions[(int)mGameStatus](dt);
            }

            if (mGameStatus == TGameStatus.None && IsGameEntering == false)
            {
                SetGameStatus(TGameStatus.GetReady);
            }
        }
        /// <summary>
        /// Timer and latch are reset before the entry action runs, so an entry action that calls
        /// SetGameStatus again starts from a clean state.
        /// </summary>
        private void SetGameStatus(TGameStatus gameStatus)
        {
            mStateDuration = 0f;
            mStateFlag = false;

            this.mGameStatus = gameStatus;

            if (mStateTransitionFunctions[(int)gameStatus] != null)
            {
                mStateTransitionFunctions[(int)gameStatus]();
            }
        }

        private void GetReady()
        {
            mGameWorld.Messenger.AddMessage(TRects.TRectType.Ready, 1f, new Vector2(TStatics.sCenter.X, TStatics.sCenter.Y - 500), TStatics.sVCenter, 0.5f, 1.0f, 1f, 0f);

            TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Popup);
        }
        /// <summary>
        /// Timeline from entering GetReady: the Ready banner at 0 seconds, Fight and its cue at 1
        /// second, and Playing at 1.5 seconds.
        /// </summary>
        private void GetReady(float dt)
        {
            if (!mStateFlag)
            {
                if (mStateDuration >= 1f)
                {
                    mStateFlag = true;

                    mGameWorld.Messenger.AddMessage(TRects.TRectType.Fight, 0.5f, TStatics.sVCenter, TStatics.sVCenter, 1f, 10f, 1f, 0f);

                    TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Fight);
                }
            }

            if (mStateDuration >= 1.5f)
            {
                SetGameStatus(TGameStatus.Playing);
            }
        }
        private void Playing()
        {
        }
        /// <summary>
        /// The check runs every Playing frame. The break stops the loop after the first defeated
        /// team it finds, so only one transition happens per frame.
        /// </summary>
        private void Playing(float dt)
        {
            // If both teams are defeated in the same frame, the loop stops at team 0, so team 1 is
            // recorded as the winner and JustEnded is entered once.
            for (int i = 0; i < 2; ++i)
            {
                if (mGameWorld.IsTeamDefeated(i))
                {
                    mWinTeam = (i == 0 ? 1 : 0);

                    SetGameStatus(TGameStatus.JustEnded);
                    break;
                }
            }
        }
        private void JustEnded()
        {
            float duration = 2f;

            // The win banner is chosen by offset from BlueTeam, which assumes RedTeam directly follows
            // BlueTeam in the enum.
            mGameWorld.Messenger.AddMessage((TRects.TRectType)((int)TRects.TRectType.BlueTeam + mWinTeam), duration,
                new Vector2(TStatics.sCenter.X - 800, TStatics.sCenter.Y), new Vector2(TStatics.sVCenter.X, TStatics.sVCenter.Y + 70f), 0.5f, 1.0f, 0f, 1f);
            // The Winner banner slides in from the right while the team banner slides in from the
            // left, ending 70 pixels above and below the centre. The world is stopped in the same
            // step.
            mGameWorld.Messenger.AddMessage(TRects.TRectType.Winner, duration,
                new Vector2(TStatics.sCenter.X + 1000, TStatics.sCenter.Y), new Vector2(TStatics.sVCenter.X, TStatics.sVCenter.Y - 70f), 0.5f, 1.0f, 0f, 1f);

            TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Win);
            TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Clap);

            mGameWorld.OnGameStop();
        }
        /// <summary>
        /// About 0.67 seconds into JustEnded, a second short Winner message is added once at the
        /// banner's resting spot. After 2 seconds the match moves to Ended.
        /// </summary>
        private void JustEnded(float dt)
        {
            if (!mStateFlag)
            {
                if (mStateDuration > 0.67f)
                {
                    mStateFlag = true;

                    mGameWorld.Messenger.AddMessage(TRects.TRectType.Winner, 0.6f, new Vector2(TStatics.sVCenter.X, TStatics.sVCenter.Y - 70f), new Vector2(TStatics.sVCenter.X, TStatics.sVCenter.Y - 70f), 1.0f, 20f, 1f, 0f, true);
                }
            }

            if (mStateDuration > 2f)
            {
                SetGameStatus(TGameStatus.Ended);
            }
        }
        /// <summary>
        /// The slower blend ratios make the camera ease into the orbit. The orbit starts at the
        /// character's yaw minus π, falling back to team 0's first character when nobody was hit
        /// last.
        /// </summary>
        private void Ended()
        {
            mCamera.PositionBlendRatio = 0.05f;
            mCamera.LookAtPositionBlendRatio = 0.1f;

            mGameWorld.OnGameEnded(mWinTeam);

            TCharacter character = mGameWorld.LastHitCharacter;

            if (character == null)
            {
                character = mGameWorld.GetCharacter(0, 0);
            }

            if (character != null)
            {
                mTheta = character.Yaw - MathHelper.Pi;
            }
        }
        private void Ended(float dt)
        {
            UpdateSphericalCamera(dt);
        }
        /// <summary>
        /// The camera offset is (r·sinθ·cosφ, -r·φ, r·cosθ·cosφ) around the look-at point, then
        /// rescaled to length r. For θ 0, φ -π/4 and r 2.5 the offset (0, 1.96, 1.77) becomes (0,
        /// 1.86, 1.67).
        /// </summary>
        private void UpdateSphericalCamera(float dt)
        {
            Vector3 targetPosition = Vector3.Zero;
            float sinTheta = (float)Math.Sin(mTheta);
            float cosTheta = (float)Math.Cos(mTheta);
            float sinPhi = (float)Math.Sin(mPhi);
            float cosPhi = (float)Math.Cos(mPhi);

            targetPosition.X = mRadius * sinTheta * cosPhi;
            targetPosition.Y = mRadius * -mPhi;
            targetPosition.Z = mRadius * cosTheta * cosPhi;

            TCharacter character = mGameWorld.LastHitCharacter;

            if (mGameWorld.LastHitCharacter == null)
            {
                character = mGameWorld.GetCharacter(0, 0);
            }
            Vector3 lookAtPosition = character.WorldObject.SceneNode.Position;
            // The look-at height is 60% of the character's height, regardless of the scene node's
            // own Y.
            lookAtPosition.Y = character.Height * 0.6f;
            mCamera.LookAtTargetPosition = lookAtPosition;

            targetPosition.X += lookAtPosition.X;
            targetPosition.Y += lookAtPosition.Y;
            targetPosition.Z += lookAtPosition.Z;

            Vector3 direction = targetPosition - lookAtPosition;

            if (direction.LengthSquared() > 0f)
            {
                direction.Normalize();
                targetPosition.X = lookAtPosition.X + direction.X * mRadius;
                targetPosition.Y = lookAtPosition.Y + direction.Y * mRadius;
                targetPosition.Z = lookAtPosition.Z + direction.Z * mRadius;
            }

            // The camera never goes below a height of 0.4, even when rescaling would put it lower.
            if (targetPosition.Y < 0.4f)
            {
                targetPosition.Y = 0.4f;
            }

            mCamera.TargetPosition = targetPosition;
        }
    }
}
