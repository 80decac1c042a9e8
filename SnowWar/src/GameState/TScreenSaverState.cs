/*
 * Runs an idle screen-saver scene in which the snow world renders, the camera orbits it, music
 * plays track after track, and a Start-button menu edits and saves display and music options.
 * OnEnter loads resources, builds the camera, world and menu, then applies the saved options from
 * TSaveData.OptionData. Each frame, Update handles input and advances the world and camera, runs
 * the menu while paused, and then always steps the music. Menu handlers write each choice into
 * TSaveData.OptionData and apply it at once, and the Draw methods read the same data back to show
 * each value beside its button. Back To Title saves the options before leaving, but only when a
 * storage device is present.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Burst.Game;
using Burst.Scene;
using Burst.GUI;
using Burst.System;
using SnowWar.Game;


namespace SnowWar.GameState
{
    //----------------------------------------------------------------------
    // TScreenSaverState
    //----------------------------------------------------------------------
    internal class TScreenSaverState : TGameState
    {
        /// <summary>
        /// Button labels for the pause menu. Their order is shared with the PressEvent wiring in
        /// SetupGUI and with mDrawValueFunctions, so all three must be reordered together.
        /// </summary>
        private static string[] sMenuNames =
            {
                "Music On/Off", "Music Volume", "Music Playback", "Next Music", "Snow Type", "Snow Density",
                "Camera Height", "Camera Movement", "Back To Title"
            };

        /// <summary>
        /// This is static, so the camera height that SetupScene writes into Y stays in this field
        /// for any later instance.
        /// </summary>
        private static Vector3 sCameraStartPosition = new Vector3(0.0f, 2.0f, 1.0f);

        private SpriteFont mFont;
        private Texture2D mSkin;
        private Texture2D mInGameSkin;
        private Texture2D mItemSkin;
        /// <summary>
        /// Set by the second constructor, or created in SetupScene when it is still null.
        /// </summary>
        private TGameWorld mGameWorld;
        private TTargetCamera mCamera;
        /// <summary>
        /// The orbit target handed to the camera each frame. X and Z come from UpdateCamera and Y
        /// from the camera height option.
        /// </summary>
        private Vector3 mCameraPosition;
        private TGUIManager mGuiManager;
        private TGUILayout mMainLayout;
        private TBlendButtonGroup mButtonGroup;
        /// <summary>
        /// True from the first Start press until the menu has finished blending out in
        /// UpdateGamePause, not just until the closing press.
        /// </summary>
        private bool mIsPaused;
        /// <summary>
        /// True while the Music Volume row is in left/right adjust mode.
        /// </summary>
        private bool mIsEditing;
        /// <summary>
        /// Seconds left for the fading "Menu" hint. It starts at 10 and is used as alpha =
        /// mMenuTimer / 10, so the hint fades linearly from full to nothing.
        /// </summary>
        private float mMenuTimer = 10.0f;
        /// <summary>
        /// One draw callback per menu button, with the same index as sMenuNames. A null entry means
        /// that button shows no value bar.
        /// </summary>
        private TDrawFunction[] mDrawValueFunctions;
        /// <summary>
        /// Seconds left for the fading snow-change reminder. It is set to 6 by the snow handlers.
        /// </summary>
        private float mSnowReminderTimer;
        /// <summary>
        /// Accumulated orbit time. It only advances while camera movement is on, so turning
        /// movement back on resumes the orbit where it stopped.
        /// </summary>
        private float mTimer;
        /// <summary>
        /// Time since the last track change. ToNextMusic needs it above 0.5 s before it acts.
        /// </summary>
        private float mMusicUpdateTimer;

        /// <summary>
        /// Base orbit radius in world units. It is scaled by sRadiusFactor according to the camera
        /// height option.
        /// </summary>
        private static float sRadius = 26.0f;
        /// <summary>
        /// Indexed by the camera height option, so indices 0, 1 and 2 give orbit radii of 26, 39
        /// and 52.
        /// </summary>
        private static float[] sRadiusFactor = { 1.0f, 1.5f, 2.0f };

        /// <summary>
        /// Emit intervals indexed by the snow density option. A smaller interval means more
        /// frequent emission, so index 2 (0.1 s) is the densest.
        /// </summary>
        private static float[] sSnowEmitIntervals = { 0.5f, 0.2f, 0.1f };
        /// <summary>
        /// Camera Y values indexed by the camera height option, shared by SetupScene and
        /// SetCameraHeight.
        /// </summary>
        private static float[] sCameraHeights = { 14.0f, 20.0f, 46.0f };

#region TDrawFunction

        /// <summary>
        /// Signature of the per-row value drawers. The left argument actually receives the
        /// horizontal center of the value bar, which DrawTextCentered centers on.
        /// </summary>
        private delegate void TDrawFunction(SpriteBatch sb, int left, int top);

        /// <summary>
        /// Passed by ref to the text helpers and shared by every value drawer.
        /// </summary>
        private static Color sValueColor = Color.White;
        private static float sOutline = 1.0f;
        private static float sScale = 0.7f;

        /// <summary>
        /// Indexed by the integer value of TSaveData.OptionData.MusicPlaybackType in
        /// DrawMusicPlayback.
        /// </summary>
        private static string[] sMusicPlaybackTypeNames =
            {
                "In Order", "Random", "Repeat"
            };

        /// <summary>
        /// Display names shared by the snow density and camera height rows, both indexed by a
        /// TValueType value.
        /// </summary>
        private static string[] sValueTypeNames =
            {
                "Low", "Medium", "High"
            };

#endregion

        /// <summary>
        /// Leaves mGameWorld null, so SetupScene builds and sets up a new world on enter.
        /// </summary>
        public TScreenSaverState()
        {
        }

        /// <summary>
        /// Reuses an existing world, so SetupScene skips creating one and the scene carries on from
        /// its current state.
        /// </summary>
        public TScreenSaverState(TGameWorld gameWorld)
        {
            mGameWorld = gameWorld;
        }

        public override void OnEnter(TGameStateManager gameStateManager)
        {
            base.OnEnter(gameStateManager);

            // The order matters: LoadResources supplies mSkin for SetupGUI, and SetupScene
            // guarantees mGameWorld before the saved snow options are applied below.
            LoadResources();
            SetupScene();
            SetupGUI();

            // Each entry lines up with the button of the same index. Next Music and Back To Title
            // have nothing to show, hence the nulls.
            mDrawValueFunctions = new TDrawFunction[]
                                      {
                                          DrawMusicOnOff,
                                          DrawMusicVolume,
                                          DrawMusicPlayback,
                                          null,
                                          DrawSnowType,
                                          DrawSnowDensity,
                                          DrawCameraHeight,
                                          DrawCameraMove,
                                          null
                                      };

            // Repeating is turned off so a finished track leaves the player in the Stopped state,
            // which UpdateMusic watches for to start the next track, or the same one in Repeat
            // playback. OnExit turns repeating back on for the other states.
            BaseGame.IsMusicRepeating = false;
            // Applies the saved music, snow and density options so the scene starts as it was
            // left. Density goes after snow type because it targets whichever emitter the type
            // made active.
            BaseGame.IsMusicEnabled = TSaveData.OptionData.IsMusicEnabled;
            BaseGame.SetMusicVolume(TSaveData.OptionData.MusicVolume);
            mGameWorld.SnowEffector.SetSnowType(TSaveData.OptionData.SnowType);
            SetSnowDensity(TSaveData.OptionData.SnowDensity);
            TStatics.PlayRandomMusic(BaseGame);

            IsGameStarted = true;
        }

        public override void OnExit()
        {
            base.OnExit();

            BaseGame.IsMusicRepeating = true;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Input, world simulation and camera freeze while the system guide is open or input is
            // blocked. Music keeps updating below so tracks still advance.
            if ((!Guide.IsVisible) && (CanInput()))
            {
                ProcessInput(dt);
                mGameWorld.Update(dt);
                UpdateCamera(dt);

                if (mIsPaused)
                {
                    UpdateGamePause(dt);
                }
            }

            UpdateMusic(dt);
        }

        public override void Draw(float dt)
        {
            base.Draw(dt);

            mGameWorld.Draw(dt);
        }

        public override void DrawInterface(float dt)
        {
            base.DrawInterface(dt);

            var sb = BaseGame.SpriteBatch;

            // The menu is drawn only while paused, which includes its blend-out after closing.
            if (mIsPaused)
            {
                mGuiManager.Draw(dt);
            }

            sb.Begin();
            // Value bars are drawn even when the menu is hidden. They follow each button's current
            // Top, so they move with the menu blend.
            DrawValues(sb);

            if (mMenuTimer > 0.0f)
            {
                Vector2 pos = new Vector2(1000, 620);
                // Alpha fades with the remaining time, for example 2.5 s left gives 0.25.
                Color color = new Color(Color.White, mMenuTimer / 10.0f);

                TGUIHelper.DrawButtonInstruction(sb, mSkin, mFont, ref pos,
                                                 TRects.TButtonRectType.Start, "Menu",
                                                 ref color);
                // The timer is counted down in the draw pass, so the fade runs on draw frames.
                mMenuTimer -= dt;
            }

            if (mSnowReminderTimer > 0.0f)
            {
                Vector2 pos = new Vector2(550, 585);
                // Same fade as the menu hint but over 6 seconds, for example 3 s left gives 0.5.
                Color color = new Color(Color.White, mSnowReminderTimer / 6.0f);

                TGUIHelper.DrawTextCentered(sb, mFont, "It takes some time to see snow effect change", pos,
                                            ref color, 1.0f, 0.6f);
                mSnowReminderTimer -= dt;
            }

            // In trial mode the lock notice and the X "Purchase" prompt are drawn every frame. The
            // X press itself is handled in ProcessGamepadInput.
            if (Guide.IsTrialMode)
            {
                TGUIHelper.DrawTextCentered(sb, mFont, "Cusomtizations are locked in Trial Mode", 570, 1.0f, 0.6f);

                Vector2 pos = new Vector2(550, 585);
                TGUIHelper.DrawButtonInstruction(sb, mSkin, mFont, ref pos, 
                    TRects.TButtonRectType.X, "Purchase");
            }
            sb.End();
        }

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

            // Starts at the saved camera height, so the Y index must be within sCameraHeights.
            sCameraStartPosition.Y = sCameraHeights[(int) TSaveData.OptionData.CameraHeight];
            mCamera = new TTargetCamera(sCameraStartPosition, new Vector3(0.0f, 2.0f, 0.0f));
            baseGame.SetCamera(mCamera);
            mCameraPosition = sCameraStartPosition;
            // Set before the first Update assigns TargetPosition in UpdateCamera.
            mCamera.PositionBlendRatio = 0.08f;

            var viewport = baseGame.Viewport;

            // Uses a 45-degree vertical field of view with the viewport's aspect ratio.
            mCamera.SetFOV(TMathHelper.PiDiv4, viewport.AspectRatio, TStatics.sNearPlaneDistance,
                           TStatics.sFarPlaneDistance);

            if (mGameWorld == null)
            {
                mGameWorld = new TGameWorld(baseGame);
                mGameWorld.SetupScene();
            }
        }

        private void SetupGUI()
        {
            TBaseGame baseGame = BaseGame;

            // Create mGuiManager
            mGuiManager = new TGUIManager(baseGame);
            mGuiManager.LoadFont(baseGame.Content.Load<SpriteFont>("GUI"));
            mGuiManager.AddSkin(mSkin);
            TGUIHelper.AddRect(mGuiManager, TRects.TRectType.Button);
            TGUIHelper.AddRect(mGuiManager, TRects.TRectType.FocusedButton);
            TGUIHelper.AddRect(mGuiManager, TRects.TRectType.MiddleButton);
            TGUIHelper.AddRect(mGuiManager, TRects.TRectType.FocusedMiddleButton);
            TGUIHelper.AddRect(mGuiManager, TRects.TRectType.LargeButton);
            TGUIHelper.AddRect(mGuiManager, TRects.TRectType.FocusedLargeButton);
            TGUIHelper.AddRect(mGuiManager, TRects.TRectType.SemiWhite);
            TGUIHelper.AddRect(mGuiManager, TRects.TRectType.White);

            mMainLayout = new TGUILayout(mGuiManager);
            mGuiManager.GUILayout = mMainLayout;

            // Pause menu
            Point ButtonStartPoint = new Point(330, 800);
            TBlendButtonGroup group = new TBlendButtonGroup(mGuiManager, ButtonStartPoint);
            mMainLayout.AddButtonGroup(group);
            // The backdrop starts 20 px left of and 59 px above the first button. Its height grows
            // with the button count: 9 labels give 9 × 42 + 50 = 428 px.
            group.AddBackgroundImage(new TBackgroundImage(TRects.sRect[(int)TRects.TRectType.QuaterWhite], new Rectangle(ButtonStartPoint.X - 20,
                                                                                         ButtonStartPoint.Y - 59,
                                                                                         550,
                                                                                         sMenuNames.Length*42 + 50),
                                                          Color.Black));
            // The group blends from the start point at y 800 up to y 200 and from alpha 0 to 1
            // when activated.
            group.EndPoint = new Point(330, 200);
            group.SetSrcRect(TRects.TRectType.LargeButton.ToString());
            group.SetFocusedSrcRect(TRects.TRectType.FocusedLargeButton.ToString());
            group.ButtonMargin = new Point(0, 5);
            group.StartAlpha = 0.0f;
            group.EndAlpha = 1.0f;
            // The group stays hidden until PauseGame shows it.
            group.CanMoveToNextGroupByOppoDirection = false;
            group.PositionBlendSpeed = 2000.0f;
            group.CreateButtons(sMenuNames);
            group.IsVisible = false;
            mButtonGroup = group;

            // The handlers are wired by index in sMenuNames order, so each i++ pairs the next
            // button with its handler.
            int i = 0;
            group.GetButton(i++).PressEvent += OnMusicPressed;
            group.GetButton(i++).PressEvent += OnMusicVolumePressed;
            group.GetButton(i++).PressEvent += OnMusicPlaybackTypePressed;
            group.GetButton(i++).PressEvent += OnNextMusicPressed;
            group.GetButton(i++).PressEvent += OnSnowTypePressed;
            group.GetButton(i++).PressEvent += OnSnowDensityPressed;
            group.GetButton(i++).PressEvent += OnCameraTypePressed;
            group.GetButton(i++).PressEvent += OnCameraMovementPressed;
            group.GetButton(i++).PressEvent += OnBackToTitlePressed;

            // Focus is given to the layout once, at setup.
            mMainLayout.Focus();
        }

        /// <summary>
        /// Toggles the saved flag and pushes it to the game at once. UpdateMusic also stops
        /// advancing tracks while it is off.
        /// </summary>
        private void OnMusicPressed(TButton button, PlayerIndex playIndex)
        {
            TSaveData.OptionData.IsMusicEnabled =
                !TSaveData.OptionData.IsMusicEnabled;
            BaseGame.IsMusicEnabled = TSaveData.OptionData.IsMusicEnabled;
        }

        /// <summary>
        /// The first press enters volume edit mode and blocks vertical focus moves, so left/right
        /// input adjusts the volume (see UpdateEditing) instead of moving between rows. The next
        /// press restores normal navigation.
        /// </summary>
        private void OnMusicVolumePressed(TButton button, PlayerIndex playIndex)
        {
            if (mIsEditing)
            {
                mIsEditing = false;
                mGuiManager.mIsDisableVerticalFocusMove = false;
            }
            else
            {
                mIsEditing = true;
                mGuiManager.mIsDisableVerticalFocusMove = true;
            }
        }

        /// <summary>
        /// In trial mode this opens the purchase flow and changes nothing.
        /// </summary>
        private void OnMusicPlaybackTypePressed(TButton button, PlayerIndex playIndex)
        {
            if (Guide.IsTrialMode)
            {
                BaseGame.Purchase(playIndex);
                return;
            }

            int playbackType = (int)TSaveData.OptionData.MusicPlaybackType;
            playbackType++;

            // Cycles forward through the playback types and wraps past Repeat back to InOrder.
            if (playbackType > (int)TMusicPlaybackType.Repeat)
            {
                playbackType = (int)TMusicPlaybackType.InOrder;
            }
            TSaveData.OptionData.MusicPlaybackType = (TMusicPlaybackType)playbackType;
        }

        private void OnNextMusicPressed(TButton button, PlayerIndex playIndex)
        {
            if (Guide.IsTrialMode)
            {
                BaseGame.Purchase(playIndex);
                return;
            }

            ToNextMusic();
        }

        private void OnSnowTypePressed(TButton button, PlayerIndex playIndex)
        {
            if (Guide.IsTrialMode)
            {
                BaseGame.Purchase(playIndex);
                return;
            }

            // time bound
            int snowIndex = (int)TSaveData.OptionData.SnowType;
            snowIndex++;

            // This wraps after the last snow type. snowIndex has to stay within TStatics.sSnowNames
            // for DrawSnowType.
            if (snowIndex > TSaveData.OptionData.MaxSnowIndex)
            {
                snowIndex = 0;
            }

            // The snow effector is changed before the option is saved, and density is then
            // reapplied so the emitter that is now active gets the saved emit interval.
            TSnowEffectorType snowType = (TSnowEffectorType)snowIndex;
            mGameWorld.SnowEffector.SetSnowType(snowType);

            TSaveData.OptionData.SnowType = snowType;
            SetSnowDensity(TSaveData.OptionData.SnowDensity);


            // __WorkAround__
            // - a snow shows after a time to set snow type
            // - (it takes some time to make a snow to show)
            // - so a reminder to inform
            mSnowReminderTimer = 6.0f;
        }

        private void OnSnowDensityPressed(TButton button, PlayerIndex playIndex)
        {
            if (Guide.IsTrialMode)
            {
                BaseGame.Purchase(playIndex);
                return;
            }

            // Cycles forward through the density values and wraps past High back to Low.
            int density = (int)TSaveData.OptionData.SnowDensity;
            density++;

            // time bound
            if (density > (int)TValueType.High)
            {
                density = (int)TValueType.Low;
            }

            TValueType valueType = (TValueType)density;
            // Applies the value to the live emitter first, then stores it so it is saved on Back
            // To Title.
            SetSnowDensity(valueType);

            TSaveData.OptionData.SnowDensity = valueType;

            // __WorkAround__
            // - a snow shows after a time to set snow type
            // - (it takes some time to make a snow to show)
            // - so a reminder to inform
            mSnowReminderTimer = 6.0f;
        }

        /// <summary>
        /// Cycles the camera height forward with wrap. Only the orbit target's Y is changed here.
        /// The orbit radius picks up the new value on the next UpdateCamera while movement is on.
        /// </summary>
        private void OnCameraTypePressed(TButton button, PlayerIndex playIndex)
        {
            int height = (int)TSaveData.OptionData.CameraHeight;
            height++;

            if (height > (int)TValueType.High)
            {
                height = (int)TValueType.Low;
            }

            TValueType valueType = (TValueType)height;
            SetCameraHeight(valueType);

            TSaveData.OptionData.CameraHeight = valueType;
        }

        /// <summary>
        /// Turning movement off freezes the camera at its current orbit point, because UpdateCamera
        /// stops updating X and Z.
        /// </summary>
        private void OnCameraMovementPressed(TButton button, PlayerIndex playIndex)
        {
            TSaveData.OptionData.IsCameraMove =
                !TSaveData.OptionData.IsCameraMove;
        }

        private void OnBackToTitlePressed(TButton button, PlayerIndex playIndex)
        {
            TBaseGame baseGame = BaseGame;
            
            // Saving needs a storage device. Without one the player is prompted and stays on this
            // screen until they press again.
            if (baseGame.StorageDeviceManager.Device != null)
            {
                TSaveData.Save(baseGame.StorageDeviceManager.Device);
                SetActiveGameState(new TTitleState());
            }
            else
            {
                baseGame.StorageDeviceManager.PromptForDevice();
            }
        }

        /// <summary>
        /// Keyboard handling is an empty method, so all input comes from gamepads.
        /// </summary>
        private void ProcessInput(float dt)
        {
            var im = BaseGame.InputManager;

            ProcessKeyboardInput(im, dt);
            ProcessGamepadInput(im, dt);
        }

        private void ProcessKeyboardInput(TInputManager inputManager, float dt)
        {
        }

        private void ProcessGamepadInput(TInputManager inputManager, float dt)
        {
            // Start from any pad opens the menu, or starts closing it if it is already open.
            if (inputManager.HasButtonPressedForAll(Buttons.Start))
            {
                PauseGame();

                // The popup sound plays only when the group's blend reports it has ended at the
                // moment of the press.
                if (mButtonGroup.IsBlendEnded)
                {
                    TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Popup);
                }
            }

            // B only closes the menu. It does nothing while the menu is hidden.
            if (inputManager.HasButtonPressedForAll(Buttons.B))
            {
                if (mIsPaused)
                {
                    PauseGame();
                }
            }

            if (Guide.IsTrialMode)
            {
                // Checks all four pads so any player pressing X can start the purchase with their
                // own PlayerIndex.
                for (int i = 0; i < 4; ++i)
                {
                    PlayerIndex playerIndex = (PlayerIndex)i;

                    if (inputManager.HasButtonPressed(playerIndex, Buttons.X))
                    {
                        BaseGame.Purchase(playerIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the target on a horizontal circle around the origin at 0.1 rad/s, so one full
        /// orbit takes about 62.8 s. With Medium height (factor 1.5) the radius is 39.
        /// </summary>
        private void UpdateCamera(float dt)
        {
            if (TSaveData.OptionData.IsCameraMove)
            {
                mTimer += dt;
                float rad = mTimer*0.1f;
                float radius = sRadius*sRadiusFactor[(int) TSaveData.OptionData.CameraHeight];
                mCameraPosition.X = (float) Math.Sin(rad)*radius;
                mCameraPosition.Z = (float) Math.Cos(rad)*radius;
            }
            // The target is set every frame, even when movement is off, so a height change via
            // SetCameraHeight still takes effect.
            mCamera.TargetPosition = mCameraPosition;
        }

        /// <summary>
        /// Acts as a toggle. Opening shows and activates the group at once, but closing only starts
        /// the deactivate blend. mIsPaused stays true until UpdateGamePause sees the blend finish.
        /// </summary>
        private void PauseGame()
        {
            if (!mIsPaused)
            {
                mIsPaused = true;
                mButtonGroup.Activate();
                mButtonGroup.IsVisible = true;
            }
            else
            {
                mButtonGroup.Deactivate();
            }
        }

        /// <summary>
        /// Runs only while paused. Volume editing reads the manager's left/right flags, so it must
        /// run after mGuiManager.Update has refreshed them.
        /// </summary>
        private void UpdateGamePause(float dt)
        {
            mGuiManager.Update(dt);
            UpdateEditing(dt);

            mButtonGroup.Update(dt);

            TAudioHelper.ProcessGuiSound(mGuiManager);

            // close pause dialog
            if ((!mButtonGroup.IsBlendingForward) && (mButtonGroup.IsBlendEnded))
            {
                mIsPaused = false;
            }
        }

        /// <summary>
        /// The 0.5 s gate timer only runs while music is enabled. When the player reports Stopped,
        /// the same track is replayed in Repeat, otherwise the next one is requested.
        /// </summary>
        private void UpdateMusic(float dt)
        {
            if (TSaveData.OptionData.IsMusicEnabled)
            {
                mMusicUpdateTimer += dt;

                if (MediaPlayer.State == MediaState.Stopped)
                {
                    // Repeat plays the finished track again here, not through the 0.5 second gate
                    // of ToNextMusic, so Next Music is never held back by a replay.
                    if (TSaveData.OptionData.MusicPlaybackType == TMusicPlaybackType.Repeat)
                    {
                        TStatics.PlayMusic(TStatics.sMusicIndex, BaseGame);
                    }
                    else
                    {
                        ToNextMusic();
                    }
                }
            }
        }

        /// <summary>
        /// Holding left or right changes the volume by dt per second. Holding right for 0.5 s
        /// raises it by 0.5, for example 0.9 becomes 1.4 and is clamped to 1.0.
        /// </summary>
        private void UpdateEditing(float dt)
        {
            if (mIsEditing)
            {
                float volume = TSaveData.OptionData.MusicVolume;

                if (mGuiManager.mHasLeftAction)
                {
                    volume -= dt;
                }
                else if (mGuiManager.mHasRightAction)
                {
                    volume += dt;
                }

                volume = MathHelper.Clamp(volume, 0.0f, 1.0f);

                // Applies the volume live and stores it in the options, so the value drawn and
                // saved matches what is heard.
                BaseGame.SetMusicVolume(volume);
                TSaveData.OptionData.MusicVolume = volume;
            }
        }

        /// <summary>
        /// Acts at most once per 0.5 s and resets the gate when it does. A call inside the window
        /// is dropped, not queued, and UpdateMusic retries on later frames while the player is
        /// still Stopped.
        /// </summary>
        private void ToNextMusic()
        {
            // this way is applied to take care for OnMediaLoaded event
            if (mMusicUpdateTimer > 0.5f)
            {
                mMusicUpdateTimer = 0.0f;

                // UpdateMusic replays a finished track in Repeat playback, so only Next Music gets
                // here with it, and it advances to the next index like InOrder does.
                if (TSaveData.OptionData.MusicPlaybackType == TMusicPlaybackType.Random)
                {
                    TStatics.PlayRandomMusic(BaseGame);
                }
                else
                {
                    int musicIndex = TStatics.sMusicIndex;
                    musicIndex++;

                    // In order, wrapping past MaxMusicIndex back to index 0.
                    if (musicIndex > TSaveData.OptionData.MaxMusicIndex)
                    {
                        musicIndex = 0;
                    }

                    TStatics.PlayMusic(musicIndex, BaseGame);
                }
            }
        }

        /// <summary>
        /// Does nothing when no emitter is active. Otherwise the index picks from
        /// sSnowEmitIntervals, for example index 1 sets 0.2 s between emissions.
        /// </summary>
        private void SetSnowDensity(TValueType valueType)
        {
            if (mGameWorld.SnowEffector.GetActiveEmitter() != null)
            {
                mGameWorld.SnowEffector.GetActiveEmitter().EmitInterval = sSnowEmitIntervals[(int) valueType];
            }
        }

        /// <summary>
        /// Only Y changes here, and it reaches the camera through UpdateCamera's TargetPosition
        /// assignment.
        /// </summary>
        private void SetCameraHeight(TValueType valueType)
        {
            mCameraPosition.Y = sCameraHeights[(int) valueType];
        }

        /// <summary>
        /// Draws a 150-px bar at x 690 beside each button that has a value drawer, with the value
        /// text centered at x 765. Below that it draws the current track name and play time.
        /// </summary>
        private void DrawValues(SpriteBatch sb)
        {
            const int left = 690;
            const int width = 150;

            int center = left + width/2;
            int top;

            // Draw values
            for (int i = 0; i < mButtonGroup.ButtonCount; ++i)
            {
                if (mDrawValueFunctions[i] != null)
                {
                    // The bar sits 3 px below the button's top and the text 4 px further down, so
                    // the values follow the buttons as they blend.
                    top = mButtonGroup.GetButton(i).Top + 3;
                    TGUIHelper.DrawBar(sb, mSkin, left, top, width, TRects.TRectsType.BlackFrame);

                    mDrawValueFunctions[i].Invoke(sb, center, top + 4);
                }
            }

            // Music index
            float scale = 0.7f;
            string label = "Music:  ";
            // The label goes 35 px above the first button, at the menu's left edge.
            Vector2 pos = new Vector2(330, mButtonGroup.GetButton(0).Top - 35);
            TGUIManager.DrawStringWithOutline(sb, mFont, label, ref pos, Color.LightGray,
                                              1.0f, scale);
            // The track text starts right after the label's scaled width and 5 px higher, which
            // offsets its larger 0.85 scale.
            pos.X += mFont.MeasureString(label).X*scale;
            pos.Y -= 5;
            StringBuilder builder = new StringBuilder();
            // The displayed number is one-based, so index 0 shows as "1.".
            builder.Append(TStatics.sMusicIndex + 1);
            builder.Append(". ");
            builder.Append(TStatics.sMusicNames[TStatics.sMusicIndex]);
            TGUIManager.DrawStringWithOutline(sb, mFont, builder.ToString(), ref pos, Color.Orange,
                                              1.0f, 0.85f);

            // Music time
            pos.X = 780;
            THelper.ClearStringBuilder(builder);
            // Formatted as zero-padded mm:ss, for example 3 min 7 s gives "03:07". Only the
            // Minutes and Seconds components are used.
            TimeSpan playPosition = MediaPlayer.PlayPosition;
            if (playPosition.Minutes < 10)
            {
                builder.Append("0");
            }
            builder.Append(playPosition.Minutes);
            builder.Append(":");
            if (playPosition.Seconds < 10)
            {
                builder.Append("0");
            }
            builder.Append(playPosition.Seconds);
            TGUIManager.DrawStringWithOutline(sb, mFont, builder.ToString(), ref pos, Color.LightGray,
                                              1.0f, 0.85f);
        }

        private void DrawMusicOnOff(SpriteBatch sb, int left, int top)
        {
            Vector2 pos = new Vector2(left, top);

            TGUIHelper.DrawTextCentered(sb, mFont,
                                        TSaveData.OptionData.IsMusicEnabled ? "ON" : "OFF", pos, ref sValueColor,
                                        sOutline, sScale);
        }

        private void DrawMusicVolume(SpriteBatch sb, int left, int top)
        {
            Vector2 pos = new Vector2(left, top);
            StringBuilder builder = new StringBuilder();
            if (mIsEditing)
            {
                builder.Append("<< ");
            }
            // Shown as a truncated percentage, for example 0.456 shows "45%". Arrows around it
            // mark edit mode.
            builder.Append((int)(TSaveData.OptionData.MusicVolume*100));
            builder.Append("%");
            if (mIsEditing)
            {
                builder.Append(" >>");
            }
            TGUIHelper.DrawTextCentered(sb, mFont, builder.ToString(), pos, ref sValueColor,
                            sOutline, sScale);
        }

        private void DrawMusicPlayback(SpriteBatch sb, int left, int top)
        {
            Vector2 pos = new Vector2(left, top);

            TGUIHelper.DrawTextCentered(sb, mFont,
                                        sMusicPlaybackTypeNames[(int) TSaveData.OptionData.MusicPlaybackType], pos,
                                        ref sValueColor, sOutline, sScale);
        }

        private void DrawSnowType(SpriteBatch sb, int left, int top)
        {
            Vector2 pos = new Vector2(left, top);

            // The index comes from SnowType, which OnSnowTypePressed keeps within 0..MaxSnowIndex.
            TGUIHelper.DrawTextCentered(sb, mFont,
                                        TStatics.sSnowNames[(int) TSaveData.OptionData.SnowType], pos, ref sValueColor,
                                        sOutline, sScale);
        }

        private void DrawSnowDensity(SpriteBatch sb, int left, int top)
        {
            Vector2 pos = new Vector2(left, top);

            TGUIHelper.DrawTextCentered(sb, mFont,
                                        sValueTypeNames[(int) TSaveData.OptionData.SnowDensity], pos, ref sValueColor,
                                        sOutline, sScale);
        }

        private void DrawCameraHeight(SpriteBatch sb, int left, int top)
        {
            Vector2 pos = new Vector2(left, top);

            TGUIHelper.DrawTextCentered(sb, mFont,
                                        sValueTypeNames[(int) TSaveData.OptionData.CameraHeight], pos, ref sValueColor,
                                        sOutline, sScale);
        }

        private void DrawCameraMove(SpriteBatch sb, int left, int top)
        {
            Vector2 pos = new Vector2(left, top);

            TGUIHelper.DrawTextCentered(sb, mFont,
                                        TSaveData.OptionData.IsCameraMove ? "YES" : "NO", pos, ref sValueColor,
                                        sOutline, sScale);
        }
    }
}
