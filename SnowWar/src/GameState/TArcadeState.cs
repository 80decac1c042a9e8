/*
 * Runs one arcade level as a snowball match: team 0 is driven by local gamepads through player
 * controllers, and team 1 by an AI team whose skill preset depends on the level, all against a
 * countdown timer. SetGameStatus moves the match through None, GetReady, Playing, JustEnded and
 * Ended. It resets mStateDuration and mStateFlag and runs that status's entry handler from one
 * table, while UpdateGame runs the matching per-frame handler from a second table on each unpaused
 * frame. After the match ends, an orbiting camera circles the player while the score board counts
 * up. Repeated presses of A start the count, skip it, and then commit the score and switch to the
 * next game state. While paused, updates go to the pause menu instead of the match.
 */
using System;
using System.Collections.Generic;
using SnowWar.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Burst.Game;
using Burst.Scene;
using Burst.Graphics;
using Burst.GUI;

namespace SnowWar.GameState
{
    /// <summary>
    /// Relies on the base state's IsGamePaused, IsGameEntering, IsGameExiting and IsGameExited
    /// flags to decide which parts of Update and DrawInterface run.
    /// </summary>
    internal class TArcadeState : TGameState
    {
        /// <summary>
        /// Signature of a level preset that writes AI attribute values onto one AI controller.
        /// </summary>
        delegate void TAISetupFunction(TAIController AIController);
        /// <summary>
        /// Starting value of the match timer, counted down by dt while Playing. It is also the
        /// divisor that maps the remaining time to the timer colour.
        /// </summary>
        static float sMaxTimer = 480;
        /// <summary>
        /// Indexed by a level number minus one or minus three in SetupScene, so every index
        /// computed there must fall in 0..6.
        /// </summary>
        static TAISetupFunction[] sAISetupFunctions =
            {
                SetupLevel1,
                SetupLevel2,
                SetupLevel3,
                SetupLevel4,
                SetupLevel5,
                SetupLevel6,
                SetupLevel7,
            };
        TTargetCamera mCamera;
        SpriteFont mFont;
        Texture2D mSkin;
        Texture2D mInGameSkin;
        Texture2D mItemSkin;
        /// <summary>
        /// One controller per team 0 character, filled in SetupScene. Index 0 is treated as the
        /// main player for score, name, the end camera and the result board.
        /// </summary>
        List<TPlayerController> mPlayerControllers = new List<TPlayerController>();
        TGameWorld mGameWorld;
        int mLevel;
        TCharacterInfoRenderer mCharacterInfoRenderer;
        TAITeamController mAITeamController;
        TGUIManager mGUIManager;
        TPauseMenu mPauseMenu;
        /// <summary>
        /// Starts at None and changes only through SetGameStatus, whose value indexes both handler
        /// tables.
        /// </summary>
        TGameStatus mGameStatus = TGameStatus.None;
        /// <summary>
        /// Time spent in the current status, advanced in UpdateGame and reset to zero by
        /// SetGameStatus.
        /// </summary>
        float mStateDuration;
        /// <summary>
        /// One-shot flag for the current status, cleared by SetGameStatus, so GetReady and
        /// JustEnded show their second message only once.
        /// </summary>
        bool mStateFlag;
        TFunction[] mStateTransitionFunctions;
        TUpdateFunction[] mStateUpdateFunctions;
        /// <summary>
        /// 0 means the player's team won. Any other value means the AI team won or the timer ran
        /// out.
        /// </summary>
        int mWinTeam;
        Vector2 mWinnerNameLeftTop = new Vector2(-1000, 360);
        /// <summary>
        /// Horizontal orbit angle of the end camera, driven by the right stick.
        /// </summary>
        float mTheta;
        /// <summary>
        /// Vertical orbit angle of the end camera, kept between -PiOver4 and 0.
        /// </summary>
        float mPhi;
        /// <summary>
        /// Orbit distance of the end camera, clamped to 2.5..8 once input is read in the Ended
        /// status.
        /// </summary>
        float mRadius = 2;
        /// <summary>
        /// Values shown on the score board: index 0 is the time, then one entry per battle result
        /// type, each counted up from zero toward its target.
        /// </summary>
        float[] mBlendValues;
        TBattleRecord mBattleRecord;
        /// <summary>
        /// Set when the count-up has reached every target, or when it is skipped with A.
        /// </summary>
        bool mIsBlendEnded;
        /// <summary>
        /// Set by the first press of A in the Ended status. Until then the score board is neither
        /// drawn nor counted.
        /// </summary>
        bool mIsBlendStarted;
        /// <summary>
        /// Current position of the winner's name, which slides left toward mTargetTextLeftTop
        /// during JustEnded.
        /// </summary>
        Vector2 mTextLeftTop;
        Vector2 mTargetTextLeftTop;
        string mText;
        /// <summary>
        /// Remaining match time. It can go below zero for one frame before Playing(dt) ends the
        /// match.
        /// </summary>
        float mTimer;

        /// <summary>
        /// Only stores its inputs and builds the status tables; resources, scene and GUI are
        /// created later in OnEnter.
        /// </summary>
        public TArcadeState(TGameWorld gameWorld,
            int level)
        {
            mTimer = sMaxTimer;
            mGameWorld = gameWorld;
            mLevel = level;
            // Both tables are indexed by (int)TGameStatus, so the entry order must follow the enum
            // order None, GetReady, Playing, JustEnded, Ended. None (preparing) has no handler,
            // which is why index 0 is null.
            mStateTransitionFunctions =
                new TFunction[(int)TGameStatus.Length]
                {
                    null,
                    new TFunction(GetReady),
                    new TFunction(Playing),
                    new TFunction(JustEnded),
                    new TFunction(Ended),
                };
            // Per-frame handlers in the same enum order, using the dt overloads of the same method
            // names.
            mStateUpdateFunctions =
                new TUpdateFunction[(int)TGameStatus.Length]
                {
                    null,
                    new TUpdateFunction(GetReady),
                    new TUpdateFunction(Playing),
                    new TUpdateFunction(JustEnded),
                    new TUpdateFunction(Ended),
                };
        }

        /// <summary>
        /// LoadResources must run before SetupScene and SetupGUI, because both hand the loaded font
        /// and skins to objects they create.
        /// </summary>
        public override void OnEnter(TGameStateManager gameStateManager)
        {
            base.OnEnter(gameStateManager);
            LoadResources();
            SetupScene();
            SetupGUI();
            // Only the first level clears the running arcade total, so later levels add onto the
            // score carried from the earlier ones.
            if (mLevel == 1)
            {
                TStatics.sArcadeTotalScore = 0;
            }
            IsGameStarted = true;
        }

        /// <summary>
        /// Tells the world the game is exiting, skipped when no world was passed in.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
            if (mGameWorld != null)
            {
                mGameWorld.OnGameExit();
            }
        }

        /// <summary>
        /// Per frame: handle input, then while unpaused advance timer, controllers, AI, world,
        /// status logic and camera; otherwise update the pause menu.
        /// </summary>
        public override void Update(float dt)
        {
            base.Update(dt);

            // The system guide overlay pauses the game for the main player. The IsGamePaused check
            // matters because PauseGame on an already paused game could close the menu instead.
            if (Guide.IsVisible && !IsGamePaused)
            {
                PauseGame(TStatics.sPlayerIndex);
            }

            // Once exiting or exited, no input or game logic runs, but vibration below is still
            // updated.
            if (!IsGameExiting && !IsGameExited)
            {
                ProcessInput(dt);

                if (!IsGamePaused)
                {
                    // The timer, player input and AI only advance while Playing. The world keeps
                    // updating in every status so messages and animations continue before and
                    // after the match.
                    if (mGameStatus == TGameStatus.Playing)
                    {
                        mTimer -= dt;
                        TInputManager inputManager = BaseGame.InputManager;

                        for (int i = 0, count = mPlayerControllers.Count; i < count; ++i)
                        {
                            mPlayerControllers[i].ProcessInput(inputManager, dt);
                        }
                        mAITeamController.Update(dt);
                    }

                    // The world updates before UpdateGame, so the defeat checks in Playing(dt) see
                    // this frame's results.
                    mGameWorld.Update(dt);
                    UpdateGame(dt);

                    // Rechecked after UpdateGame because the status may have just changed. From
                    // Ended onward the orbit camera in Ended(dt) takes over instead.
                    if (mGameStatus == TGameStatus.Playing)
                    {
                        UpdateCamera(dt);
                    }
                }
                else
                {
                    UpdateGamePause(dt);
                }
            }

            // Runs on every frame whatever the pause or exit state.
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

        /// <summary>
        /// Draws HUD sprites in one batch, then the world's additive layer, then the pause GUI on
        /// top when paused.
        /// </summary>
        public override void DrawInterface(float dt)
        {
            base.DrawInterface(dt);
            SpriteBatch spriteBatch = BaseGame.SpriteBatch;
            spriteBatch.Begin();
            mCharacterInfoRenderer.Draw(spriteBatch, dt);
            mGameWorld.DrawInterface(spriteBatch);

            //draw time
            Vector2 posTimer = new Vector2(1060, 550);
            spriteBatch.Draw(mSkin, posTimer, TRects.sRect[(int)TRects.TRectType.TimerBg], Color.White);
            // Fades from SpringGreen at full time to Red at zero. For example, 240 of 480
            // remaining gives the colour halfway between them.
            Color timerColor = Color.Lerp(Color.Red, Color.SpringGreen, mTimer / sMaxTimer);
            // The cast truncates the time, so 12.7 shows as 12.
            TGUIHelper.DrawNumberCentered(spriteBatch, mSkin, (int)mTimer, 1085, (int)posTimer.Y + 38, timerColor);

            //draw score
            Vector2 posScore = Vector2.Zero;
            posScore.X = 130;
            posScore.Y = 490;

            spriteBatch.Draw(mSkin, posScore, TRects.sRect[(int)TRects.TRectType.Score], Color.White);
            posScore.X += 50;

            spriteBatch.Draw(mSkin, posScore, TRects.sRect[(int)TRects.TRectType.Coin], Color.White);

            // The displayed score is the carried arcade total plus this level's BlendScore of the
            // main player.
            int score = (int)TStatics.sArcadeTotalScore;
            if (!IsGameExiting && !IsGameExited)
            {
                score += (int)mPlayerControllers[0].Player.BlendScore;
            }
            posScore.X += 60;
            TGUIHelper.DrawNumber(spriteBatch, mSkin, score, (int)posScore.X, (int)posScore.Y, Color.Gold);

            // The result text fades in during Ended: alpha = min(duration - 1, 1), so it is
            // invisible for the first second, half visible at 1.5 and opaque from 2.
            if (mGameStatus == TGameStatus.Ended)
            {
                if (mWinTeam == 0)
                {
                    float alpha = Math.Min(mStateDuration - 1, 1);
                    TGUIHelper.DrawImageCentered(spriteBatch, mInGameSkin, 120, ref TRects.sRect[(int)TRects.TRectType.CongraturationText], new Color(Color.White, alpha));
                    // The score board appears only after the first press of A has set
                    // mIsBlendStarted.
                    if (mIsBlendStarted)
                    {
                        DrawScoreBoard(spriteBatch);
                    }
                }
                else
                {
                    float alpha = Math.Min(mStateDuration - 1, 1);
                    TGUIHelper.DrawImageCentered(spriteBatch, mInGameSkin, 120, ref TRects.sRect[(int)TRects.TRectType.TryAgainText], new Color(Color.White, alpha));
                }
            }

            // Draws the player's name sliding in during JustEnded, only when the player's team
            // won.
            if (mGameStatus == TGameStatus.JustEnded)
            {
                if (mWinTeam == 0)
                {
                    TGUIManager.DrawStringWithOutline(spriteBatch, mFont, mText, ref mTextLeftTop, Color.White, 3, 2);
                }
            }

            // Relies on enum order, so the "Next" prompt shows in Ended and any status after it.
            if (mGameStatus >= TGameStatus.Ended)
            {
                Vector2 pos = Vector2.Zero;
                pos.X = 830;
                pos.Y = 560;
                TGUIHelper.DrawButtonInstruction(spriteBatch, mSkin, mFont, ref pos, TRects.TButtonRectType.A, "Next");
            }
            spriteBatch.End();
            // Called after End, so the world begins its own batch for the additive layer.
            mGameWorld.DrawAdditiveInterface(spriteBatch);

            // The pause GUI is drawn last so it covers the HUD and the result screens.
            if (IsGamePaused)
            {
                mGUIManager.Draw(dt);
                spriteBatch.Begin();
                mPauseMenu.Draw(spriteBatch, dt);
                spriteBatch.End();
            }
        }

        void LoadResources()
        {
            TBaseGame baseGame = BaseGame;
            ContentManager Content = baseGame.Content;
            mFont = Content.Load<SpriteFont>("Arial");
            mSkin = Content.Load<Texture2D>("Texture/AvatarSnowWar_GUI_export");
            mInGameSkin = Content.Load<Texture2D>("Texture/AvatarSnowWar_inGame_export");
            mItemSkin = Content.Load<Texture2D>("Texture/ASW_icons_export");
        }

        /// <summary>
        /// Builds camera, AI team, HUD renderer and controllers for both teams, then applies the AI
        /// presets and assigns targets.
        /// </summary>
        void SetupScene()
        {
            TBaseGame baseGame = BaseGame;

            //Setup camera
            mCamera = new TTargetCamera(new Vector3(0, 9.24f, 16), new Vector3(0, -0.3f, 1.3f));
            baseGame.SetCamera(mCamera);

            Viewport viewport = baseGame.Viewport;
            // Near and far planes come from shared statics, and the aspect ratio comes from the
            // current viewport.
            mCamera.SetFOV(MathHelper.PiOver4, viewport.AspectRatio, TStatics.sNearPlaneDistance, TStatics.sFarPlaneDistance);
            mCamera.PositionBlendRatio = TStatics.sCameraPositionBlendRatio;
            mCamera.LookAtPositionBlendRatio = TStatics.sCameraLookAtPositionBlendRatio;

            // Created before the team loops because the team 1 loop registers each AI character
            // into it.
            mAITeamController = new TAITeamController(mGameWorld);

            //Create profile character
            mCharacterInfoRenderer = new TCharacterInfoRenderer(mGameWorld, mFont, mSkin, mInGameSkin, mItemSkin);

            // Marks the main player's slot as a human participant.
            TStatics.sParticipationTypes[(int)TStatics.sPlayerIndex] = TParticipationType.Player;

            mGameWorld.SnowEffector.SetRandomSnowType();
            mGameWorld.SnowEffector.PromptSnow();

            mGameWorld.IsBiasedItemGeneration = true;

            // Team 0: each character gets a player controller bound to its own PlayerIndex. A
            // missing gamer tag is filled with a random name and stored back, so the same name is
            // reused on later levels.
            int teamIndex = 0;
            int playerCount = mGameWorld.GetCharacterCount(teamIndex);
            int characterIndex = 1;
            for (int i = 0; i < playerCount; ++i)
            {
                TCharacter character = mGameWorld.GetCharacter(teamIndex, i);
                int playerIndex = character.PlayerIndex;
                mPlayerControllers.Add(new TPlayerController(character, (PlayerIndex)playerIndex));
                if (TStatics.sGamerTags[playerIndex] == null)
                {
                    TStatics.sGamerTags[playerIndex] = TStatics.GetRandomName(character.AvatarEntity.Description.BodyType);
                }
                character.Name = TStatics.sGamerTags[playerIndex];
                character.Idle();
                // Team 0 faces yaw 0 and team 1 faces Pi, so the two teams start facing opposite
                // ways.
                character.SetYaw(0);
            }

            // Team 1: each character becomes an AI at the CPU level stored for its player index,
            // and gets a fresh random name on every level.
            teamIndex = 1;
            playerCount = mGameWorld.GetCharacterCount(teamIndex);
            for (int i = 0; i < playerCount; ++i)
            {
                TCharacter character = mGameWorld.GetCharacter(teamIndex, i);
                int playerIndex = character.PlayerIndex;
                mAITeamController.AddAIController(character, TStatics.sVersusCPULevels[playerIndex]);
                character.Name = TStatics.GetRandomName(character.AvatarEntity.Description.BodyType);
                ++characterIndex;
                character.Idle();
                character.SetYaw(MathHelper.Pi);
            }

            // AI controller 0 gets the preset for the current level and the others get the preset
            // two levels lower. At level 5, for example, the first uses SetupLevel5 and the rest
            // SetupLevel3. Smart is then set from the saved AI level option.
            for (int i = 0, count = mAITeamController.AIControllerCount; i < count; ++i)
            {
                if (i > 0)
                {
                    sAISetupFunctions[mLevel - 3](mAITeamController.GetAIController(i));
                }
                else
                {
                    sAISetupFunctions[mLevel - 1](mAITeamController.GetAIController(i));
                }
                mAITeamController.GetAIController(i).SetAttribute(TAIAttribute.Smart, TSaveData.OptionData.AILevel);
            }

            // Targets are assigned only after both teams are named, controlled and turned.
            mGameWorld.AssignCharacterTargets();
        }

        /// <summary>
        /// Each preset sets the same four attributes. Difficulty rises through the levels until
        /// level 7 sets all four to High.
        /// </summary>
        static void SetupLevel1(TAIController AIController)
        {
            AIController.SetAttribute(TAIAttribute.SnowBallCount, TAIValue.High);
            AIController.SetAttribute(TAIAttribute.Shoot, TAIValue.Low);
            AIController.SetAttribute(TAIAttribute.Power, TAIValue.Low);
            AIController.SetAttribute(TAIAttribute.Dodge, TAIValue.Low);
        }

        static void SetupLevel2(TAIController AIController)
        {
            AIController.SetAttribute(TAIAttribute.SnowBallCount, TAIValue.Medium);
            AIController.SetAttribute(TAIAttribute.Shoot, TAIValue.Low);
            AIController.SetAttribute(TAIAttribute.Power, TAIValue.Low);
            AIController.SetAttribute(TAIAttribute.Dodge, TAIValue.Low);
        }

        static void SetupLevel3(TAIController AIController)
        {
            AIController.SetAttribute(TAIAttribute.SnowBallCount, TAIValue.Low);
            AIController.SetAttribute(TAIAttribute.Shoot, TAIValue.Low);
            AIController.SetAttribute(TAIAttribute.Power, TAIValue.Medium);
            AIController.SetAttribute(TAIAttribute.Dodge, TAIValue.Low);
        }

        static void SetupLevel4(TAIController AIController)
        {
            AIController.SetAttribute(TAIAttribute.SnowBallCount, TAIValue.Medium);
            AIController.SetAttribute(TAIAttribute.Shoot, TAIValue.Medium);
            AIController.SetAttribute(TAIAttribute.Power, TAIValue.Medium);
            AIController.SetAttribute(TAIAttribute.Dodge, TAIValue.Medium);
        }

        static void SetupLevel5(TAIController AIController)
        {
            AIController.SetAttribute(TAIAttribute.SnowBallCount, TAIValue.High);
            AIController.SetAttribute(TAIAttribute.Shoot, TAIValue.Medium);
            AIController.SetAttribute(TAIAttribute.Power, TAIValue.Medium);
            AIController.SetAttribute(TAIAttribute.Dodge, TAIValue.Medium);
        }

        static void SetupLevel6(TAIController AIController)
        {
            AIController.SetAttribute(TAIAttribute.SnowBallCount, TAIValue.Medium);
            AIController.SetAttribute(TAIAttribute.Shoot, TAIValue.High);
            AIController.SetAttribute(TAIAttribute.Power, TAIValue.High);
            AIController.SetAttribute(TAIAttribute.Dodge, TAIValue.Medium);
        }

        static void SetupLevel7(TAIController AIController)
        {
            AIController.SetAttribute(TAIAttribute.SnowBallCount, TAIValue.High);
            AIController.SetAttribute(TAIAttribute.Shoot, TAIValue.High);
            AIController.SetAttribute(TAIAttribute.Power, TAIValue.High);
            AIController.SetAttribute(TAIAttribute.Dodge, TAIValue.High);
        }

        /// <summary>
        /// Only gamepad input is handled while the match runs.
        /// </summary>
        void ProcessInput(float dt)
        {
            TInputManager inputManager = BaseGame.InputManager;
            ProcessGamepadInput(inputManager, dt);
        }

        void ProcessKeyboardInput(TInputManager inputManager, float dt)
        {
            TRenderManager renderManager = BaseGame.RenderManager;
            if (inputManager.HasKeyPressed(Keys.H))
            {
                renderManager.IsHDREnabled = !renderManager.IsHDREnabled;
            }

            if (inputManager.HasKeyPressed(Keys.Escape))
            {
                PauseGame(PlayerIndex.One);
            }

            if (inputManager.HasKeyPressed(Keys.Add))
            {
                int gameStatus = (int)mGameStatus;
                ++gameStatus;
                if (gameStatus > (int)TGameStatus.JustEnded)
                {
                    gameStatus = (int)TGameStatus.None;
                }
                SetGameStatus((TGameStatus)gameStatus);
            }
        }

        void ProcessGamepadInput(TInputManager inputManager, float dt)
        {
            // Start on any of the four pads toggles pause through PauseGame, which closes the menu
            // only for the pad that opened it.
            for (int i = 0; i < 4; ++i)
            {
                PlayerIndex playerIndex = (PlayerIndex)i;
                if (inputManager.HasButtonPressed(playerIndex, Buttons.Start))
                {
                    PauseGame(playerIndex);
                }
            }

            // Losing the main player's pad pauses the game, unless it is already paused.
            if (!inputManager.IsGamePadConnected(TStatics.sPlayerIndex) && !IsGamePaused)
            {
                PauseGame(TStatics.sPlayerIndex);
            }

            // After the match: the right stick orbits the camera, the shoulder buttons zoom, and A
            // advances the result screen.
            if (mGameStatus == TGameStatus.Ended && !IsGamePaused)
            {
                TCharacter character = mPlayerControllers[0].Player;
                Vector2 vector = inputManager.GetGamePadState(character.PlayerIndex).ThumbSticks.Right;
                // Each frame at full deflection turns the camera by 0.05 radians, so the orbit
                // speed depends on frame rate rather than dt.
                mTheta += vector.X * 0.05f;
                mPhi -= vector.Y * 0.05f;
                mPhi = MathHelper.Clamp(mPhi, -MathHelper.PiOver4, 0);

                PlayerIndex playerIndex = (PlayerIndex)character.PlayerIndex;
                // Zoom moves 3 units per unit of dt. Clamping puts the starting radius of 2 up to
                // 2.5 on the first frame handled here.
                float speed = dt * 3;
                if (inputManager.IsButtonDown(playerIndex, Buttons.LeftShoulder))
                {
                    mRadius -= speed;
                }

                if (inputManager.IsButtonDown(playerIndex, Buttons.RightShoulder))
                {
                    mRadius += speed;
                }

                mRadius = MathHelper.Clamp(mRadius, 2.5f, 8);

                // A from any pad moves through three steps: start the count-up, skip it to the
                // final values, then commit and leave the state.
                if (inputManager.HasButtonPressedForAll(Buttons.A))
                {
                    TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Change);

                    if (!mIsBlendStarted)
                    {
                        mIsBlendStarted = true;
                    }
                    else if (!mIsBlendEnded)
                    {
                        mIsBlendEnded = true;
                        EndBlendValue();
                    }
                    else if (mWinTeam == 0)
                    {
                        // The committed score is the last board entry, the same row DrawScoreBoard
                        // highlights. It is stored for this level, added to the run total, and
                        // added to the saved total, which is capped at 999999.
                        float score = mBlendValues[mBlendValues.Length - 1];
                        TStatics.sArcadeScores[mLevel - 1] = score;
                        TStatics.sArcadeTotalScore += score;
                        TSaveData.OptionData.TotalScore += score;
                        TSaveData.OptionData.TotalScore = Math.Min(999999, TSaveData.OptionData.TotalScore);

                        // If the new saved total reaches an unlock index higher than the saved one
                        // and inside the item table, the unlock screen is shown first with the
                        // number of new unlocks. Otherwise play goes to the next level's road, or
                        // to the end state after level 7.
                        int unlockIndex = TStatics.GetUnlockIndex(TSaveData.OptionData.TotalScore);

                        if (unlockIndex > TSaveData.OptionData.UnlockIndex && unlockIndex < TStatics.sItemUnlocked.Length)
                        {
                            SetActiveGameState(new TShowUnlockedItemState(mLevel + 1, unlockIndex - TSaveData.OptionData.UnlockIndex, mGameWorld));
                        }
                        else
                        {
                            if (mLevel < 7)
                            {
                                SetActiveGameState(new TArcadeRoadState(mLevel + 1));
                            }
                            else
                            {
                                SetActiveGameState(new TArcadeEndState(mGameWorld));
                            }
                        }
                    }
                    else
                    {
                        // A loss at the final step leads to the continue screen for the same
                        // level.
                        SetActiveGameState(new TContinueState(mLevel));
                    }
                }

            }
        }

        /// <summary>
        /// Pulls the camera back and up as characters move further along Z. For maxZ = 5 the target
        /// is Z 8.975 and Y 5.183. Below about maxZ 4.16 the minimums 7.46 and 4.31 hold.
        /// </summary>
        void UpdateCamera(float dt)
        {
            float maxZ = mGameWorld.GetCharacterMaxZ();

            Vector3 targetPosition = Vector3.Zero;
            targetPosition.Z = Math.Max(maxZ * 1.795f, 7.46f);
            targetPosition.Y = Math.Max(maxZ * 1.0366f, 4.31f);
            mCamera.TargetPosition = targetPosition;

            // Only the Z of the characters' centre point is followed. X is fixed at 0 and Y at -1.
            targetPosition = mGameWorld.GetCharacterCenterPoint();
            targetPosition.Y = -1;
            targetPosition.X = 0;
            mCamera.LookAtTargetPosition = targetPosition;
        }

        /// <summary>
        /// Registers the button and backdrop rectangles with a dedicated GUI manager, then makes
        /// the pause menu's layout the active one.
        /// </summary>
        void SetupGUI()
        {
            TBaseGame baseGame = BaseGame;
            mGUIManager = new TGUIManager(baseGame);
            mGUIManager.LoadFont(baseGame.Content.Load<SpriteFont>("GUI"));
            mGUIManager.AddSkin(mSkin);
            TGUIHelper.AddRect(mGUIManager, TRects.TRectType.Button);
            TGUIHelper.AddRect(mGUIManager, TRects.TRectType.FocusedButton);
            TGUIHelper.AddRect(mGUIManager, TRects.TRectType.MiddleButton);
            TGUIHelper.AddRect(mGUIManager, TRects.TRectType.FocusedMiddleButton);
            TGUIHelper.AddRect(mGUIManager, TRects.TRectType.LargeButton);
            TGUIHelper.AddRect(mGUIManager, TRects.TRectType.FocusedLargeButton);
            TGUIHelper.AddRect(mGUIManager, TRects.TRectType.SemiWhite);
            TGUIHelper.AddRect(mGUIManager, TRects.TRectType.White);

            mPauseMenu = new TPauseMenu(baseGame, mGUIManager, this, mFont);
            mGUIManager.GUILayout = mPauseMenu.Layout;
        }

        /// <summary>
        /// The first call pauses and opens the menu for that pad. Later calls close it only when
        /// they come from the pad that opened it.
        /// </summary>
        void PauseGame(PlayerIndex playerIndex)
        {
            if (!IsGamePaused)
            {
                IsGamePaused = true;
                mPauseMenu.Activate(playerIndex);
            }
            else if (playerIndex == mPauseMenu.PlayerIndex)
            {
                mPauseMenu.Deactivate(playerIndex);
            }
        }

        /// <summary>
        /// GUI input and sounds stop while the how-to-play page is shown. The game unpauses only
        /// after the menu is inactive and its closing blend has finished.
        /// </summary>
        void UpdateGamePause(float dt)
        {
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

        /// <summary>
        /// Adds dt before calling the handler, so handlers compare against time that includes this
        /// frame.
        /// </summary>
        void UpdateGame(float dt)
        {
            mStateDuration += dt;
            if (mStateUpdateFunctions[(int)mGameStatus] != null)
            {
                mStateUpdateFunctions[(int)mGameStatus](dt);
            }

            // None (preparing) lasts until the state's entering transition finishes, and only then does
            // the countdown to "Fight" begin.
            if (mGameStatus == TGameStatus.None && !IsGameEntering)
            {
                SetGameStatus(TGameStatus.GetReady);
            }
        }

        /// <summary>
        /// The duration and the one-shot flag are reset and the status is assigned before the entry
        /// handler runs, so the handler already sees the new status.
        /// </summary>
        void SetGameStatus(TGameStatus gameStatus)
        {
            mStateDuration = 0;
            mStateFlag = false;
            mGameStatus = gameStatus;
            if (mStateTransitionFunctions[(int)gameStatus] != null)
            {
                mStateTransitionFunctions[(int)gameStatus]();
            }
        }

        /// <summary>
        /// Entry to GetReady: adds the Ready message, starting 500 pixels above screen centre, and
        /// plays the popup cue.
        /// </summary>
        void GetReady()
        {
            mGameWorld.Messenger.AddMessage(TRects.TRectType.Ready, 1, new Vector2(TStatics.sCenter.X, TStatics.sCenter.Y - 500), TStatics.sVCenter, 0.5f, 1, 1, 0);
            TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Popup);
        }

        /// <summary>
        /// Shows Fight once at 1 second and starts play at 1.5 seconds, so the countdown lasts 1.5
        /// seconds in total.
        /// </summary>
        void GetReady(float dt)
        {
            if (!mStateFlag && mStateDuration >= 1)
            {
                mStateFlag = true;
                mGameWorld.Messenger.AddMessage(TRects.TRectType.Fight, 0.5f, TStatics.sVCenter, TStatics.sVCenter, 1, 10, 1, 0);
                TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Fight);
            }

            if (mStateDuration >= 1.5f)
            {
                SetGameStatus(TGameStatus.Playing);
            }
        }

        /// <summary>
        /// Needs no entry work, but keeps a non-null table entry.
        /// </summary>
        void Playing()
        {
        }

        void Playing(float dt)
        {
            // The first defeated team found ends the game, so if both are defeated in the same
            // frame, team 0 is checked first and team 1 wins, and JustEnded is entered once.
            for (int i = 0; i < 2; ++i)
            {
                if (mGameWorld.IsTeamDefeated(i))
                {
                    mWinTeam = (i == 0 ? 1 : 0);
                    SetGameStatus(TGameStatus.JustEnded);
                    break;
                }
            }

            // A timeout counts as a loss for the player's team. The status check stops a second
            // transition when a defeat already ended the match this frame.
            if (mGameStatus == TGameStatus.Playing && mTimer <= 0)
            {
                mWinTeam = 1;
                SetGameStatus(TGameStatus.JustEnded);
            }
        }

        /// <summary>
        /// Entry to JustEnded: on a win, the Winner message slides in from the right and the name
        /// is set to slide so that its right edge stops at screen centre. On a loss, GameOver is
        /// shown. Either way the world is stopped.
        /// </summary>
        void JustEnded()
        {
            if (mWinTeam == 0)
            {
                float duration = 3;
                mGameWorld.Messenger.AddMessage(TRects.TRectType.Winner,
                    duration,
                    new Vector2(TStatics.sCenter.X + 1000, TStatics.sCenter.Y),
                    new Vector2(TStatics.sVCenter.X, TStatics.sVCenter.Y - 70),
                    0.5f,
                    1,
                    0,
                    1);

                mText = mPlayerControllers[0].Player.Name;
                mTextLeftTop = new Vector2(1300, TStatics.sVCenter.Y);
                // The target X is the centre minus the text width. For example, a 200 pixel name
                // stops with its left edge 200 pixels left of centre.
                mTargetTextLeftTop.X = TStatics.sVCenter.X - mFont.MeasureString(mText).X;
                mTargetTextLeftTop.Y = mTextLeftTop.Y;
                TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Win);
                TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Clap);
            }
            else
            {
                mGameWorld.Messenger.AddMessage(TRects.TRectType.GameOver,
                    3,
                    new Vector2(TStatics.sCenter.X + 1000, TStatics.sCenter.Y),
                    new Vector2(TStatics.sVCenter.X, TStatics.sVCenter.Y - 70),
                    0.5f,
                    1,
                    0,
                    1);
                TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Lose);
            }

            mGameWorld.OnGameStop();
        }

        /// <summary>
        /// On a win, a second Winner message appears once after 0.77 seconds. The status moves to
        /// Ended after 3 seconds.
        /// </summary>
        void JustEnded(float dt)
        {
            if (mWinTeam == 0 && !mStateFlag && mStateDuration > 0.77f)
            {
                mStateFlag = true;
                mGameWorld.Messenger.AddMessage(TRects.TRectType.Winner,
                    0.6f,
                    new Vector2(TStatics.sVCenter.X, TStatics.sVCenter.Y - 70),
                    new Vector2(TStatics.sVCenter.X, TStatics.sVCenter.Y - 70),
                    1,
                    20,
                    1,
                    0,
                    true);
            }

            // Moves the name left at 1500 pixels per unit of dt without passing the target. At dt
            // 1/60 that is 25 pixels per frame.
            if(mTextLeftTop.X > mTargetTextLeftTop.X)
            {
                mTextLeftTop.X -= 1500 * dt;
                if(mTextLeftTop.X < mTargetTextLeftTop.X)
                {
                    mTextLeftTop.X = mTargetTextLeftTop.X;
                }
            }

            if (mStateDuration > 3)
            {
                SetGameStatus(TGameStatus.Ended);
            }
        }

        /// <summary>
        /// Entry to Ended: slows the camera blend for the orbit, reports the winner to the world,
        /// sizes the board to one time slot plus one slot per result label, and finalises the
        /// battle record.
        /// </summary>
        void Ended()
        {
            mCamera.PositionBlendRatio = 0.05f;
            mCamera.LookAtPositionBlendRatio = 0.1f;

            mGameWorld.OnGameEnded(mWinTeam);
            mBlendValues = new float[TStatics.sResultType.Length + 1];
            TCharacter character = null;
            // Falls back to the first team 0 character when no player controller exists.
            if (mPlayerControllers.Count > 0)
            {
                character = mPlayerControllers[0].Player;
            }
            else
            {
                character = mGameWorld.GetCharacter(0, 0);
            }

            if (character != null)
            {
                mBattleRecord = character.BattleRecord;
                TBattleResult.CalculateRecord(mBattleRecord);
                // The remaining time is added to the record's Score entry after CalculateRecord
                // has run.
                mBattleRecord.AddRecord(TBattleResultType.Score, mTimer);
                // Starts the orbit angle at the character's yaw minus Pi.
                mTheta = character.Yaw - MathHelper.Pi;
            }
        }

        void Ended(float dt)
        {
            UpdateSphericalCamera(dt);
            if (mIsBlendStarted)
            {
                UpdateBlendValues(dt);
            }
        }

        /// <summary>
        /// Places the camera at distance mRadius around the character, looking at 0.6 of its
        /// height. The height uses -mPhi directly rather than a sine, and the offset is then
        /// rescaled to length mRadius.
        /// </summary>
        void UpdateSphericalCamera(float dt)
        {
            Vector3 vector = Vector3.Zero;

            float sinTheta = (float)Math.Sin(mTheta);
            float cosTheta = (float)Math.Cos(mTheta);

            float sinPhi = (float)Math.Sin(mPhi);
            float cosPhi = (float)Math.Cos(mPhi);

            vector.X = mRadius * sinTheta * cosPhi;
            // Example: phi = -PiOver4 and radius 4 give x and z scaled by 0.707 and y = 3.14, an
            // offset of length about 4.23. At theta 0 the rescale turns this into about (0, 2.97,
            // 2.68).
            vector.Y = mRadius * -mPhi;
            vector.Z = mRadius * cosTheta * cosPhi;

            TCharacter character = mPlayerControllers[0].Player;
            Vector3 lookAt = character.WorldObject.SceneNode.Position;
            lookAt.Y = character.Height * 0.6f;
            mCamera.LookAtTargetPosition = lookAt;

            vector.X += lookAt.X;
            vector.Y += lookAt.Y;
            vector.Z += lookAt.Z;

            Vector3 target = vector - lookAt;
            // A zero offset is left as it is, since it cannot be normalized.
            if (target.LengthSquared() > 0)
            {
                target.Normalize();
                vector.X = lookAt.X + target.X * mRadius;
                vector.Y = lookAt.Y + target.Y * mRadius;
                vector.Z = lookAt.Z + target.Z * mRadius;
            }

            // Keeps the camera at least 0.4 high.
            if (vector.Y < 0.4f)
            {
                vector.Y = 0.4f;
            }

            mCamera.TargetPosition = vector;
        }

        /// <summary>
        /// Draws labels at x 340 and numbers at x 800 on 35 pixel rows. The backdrop is 620 wide
        /// and 35 * rows + 30 tall. Alpha is half the time spent in Ended, capped at 1.
        /// </summary>
        void DrawScoreBoard(SpriteBatch sb)
        {
            float alpha = Math.Min(mStateDuration * 0.5f, 1);
            Color cc = new Color(Color.White, alpha);
            Vector2 leftTop = new Vector2(340, 220);
            int border = 30;
            int interval = 5;
            int count = border + interval;
            sb.Draw(mSkin, new Rectangle((int)leftTop.X - interval * 2, (int)leftTop.Y - interval,
                600 + interval * 4, count * mBlendValues.Length + interval * 6), TRects.sRect[(int)TRects.TRectType.TransDark], new Color(Color.Black, alpha));

            Vector2 pos = Vector2.Zero;
            pos.X = leftTop.X;
            pos.Y = leftTop.Y;
            cc = new Color(Color.Orange, alpha);
            TGUIManager.DrawStringWithOutline(sb, mFont, "Time", ref pos, cc, 2, 0.85f);
            pos.Y += count;
            // Label i sits on the same row as mBlendValues[i + 1]. The last label is drawn in
            // SpringGreen and has an extra 10 pixel gap above it.
            for (int i = 0; i < TStatics.sResultType.Length; ++i)
            {
                if (i == TStatics.sResultType.Length - 1)
                {
                    TGUIManager.DrawStringWithOutline(sb, mFont, TStatics.sResultType[i], ref pos, new Color(Color.SpringGreen, alpha), 2, 0.85f);
                }
                else
                {
                    TGUIManager.DrawStringWithOutline(sb, mFont, TStatics.sResultType[i], ref pos, cc, 2, 0.85f);
                }
                pos.Y += count;
                if (i == TStatics.sResultType.Length - 2)
                {
                    pos.Y += interval * 2;
                }
            }

            pos.X = 800;
            pos.Y = leftTop.Y;
            cc = new Color(Color.White, alpha);
            TGUIHelper.DrawNumber(sb, mSkin, (int)mBlendValues[0], (int)pos.X, (int)pos.Y, cc);
            pos.Y += count;
            for (int i = 1; i < mBlendValues.Length; ++i)
            {
                int number = (int)mBlendValues[i];
                TGUIHelper.DrawNumber(sb, mSkin, number, (int)pos.X, (int)pos.Y, cc);
                // Entry 6 gets a "%" placed after its digits at 25 pixels per digit: 7 puts it 25
                // pixels right, 42 puts it 50 and 120 puts it 75.
                if (i == 6)
                {
                    Vector2 pos2 = new Vector2(pos.X, pos.Y);
                    int spacing = 25;
                    if (number > 99)
                    {
                        pos2.X += spacing * 3;
                    }
                    else if (number > 9)
                    {
                        pos2.X += spacing * 2;
                    }
                    else
                    {
                        pos2.X += spacing;
                    }

                    TGUIManager.DrawStringWithOutline(sb, mFont, "%", ref pos2, cc, 2, 0.85f);
                }
                pos.Y += count;
                if (i == mBlendValues.Length - 2)
                {
                    pos.Y += interval * 2;
                }
            }
        }

        /// <summary>
        /// Moves each board value toward its target by 100 per unit of dt. The results are combined
        /// with &amp;=, so mIsBlendEnded stays true only if every value reports it has arrived, and
        /// the count-up then stops.
        /// </summary>
        void UpdateBlendValues(float dt)
        {
            if (!mIsBlendEnded)
            {
                mIsBlendEnded = true;
                float speed = dt * 100;
                mIsBlendEnded &= TBlendButtonGroup.BlendFloat(ref mBlendValues[0], mBlendValues[0], mTimer, speed);
                if (mBattleRecord != null)
                {
                    for (int i = 0; i < (int)TBattleResultType.TypeCount; ++i)
                    {
                        mIsBlendEnded &= TBlendButtonGroup.BlendFloat(ref mBlendValues[i + 1], mBlendValues[i + 1], mBattleRecord.GetRecord(i), speed);
                    }
                }
            }
        }

        void EndBlendValue()
        {
            // Skips the count-up animation by jumping every value to its final target. This
            // assumes mBlendValues holds one entry more than there are battle record types.
            mBlendValues[0] = mTimer;
            for (int i = 0; i < (int)TBattleResultType.TypeCount; ++i)
            {
                mBlendValues[i + 1] = mBattleRecord.GetRecord(i);
            }
        }
    }
}
