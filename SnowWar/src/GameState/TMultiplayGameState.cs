/*
 * Runs one networked snowball match, from spawning the characters to showing the results screen.
 * On entry it loads the skins, places one character per occupied gamer slot from the shared
 * TStatics tables, builds the pause GUI and hooks the session events. Each frame, Update advances
 * the world and then drives a status machine through two parallel delegate tables indexed by
 * TGameStatus: SetGameStatus calls the entry delegate once, and UpdateGame calls the per-frame
 * delegate every frame. Status timing rests on mStateDuration and mStateFlag, which SetGameStatus
 * resets on each change. After the match the camera orbits a character, records are saved, and
 * pressing A returns to the lobby.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Burst;
using Burst.Avatar;
using Burst.Game;
using Burst.Graphics;
using Burst.GUI;
using Burst.Network;
using Burst.Scene;
using Burst.System;
using SnowWar.Game;

namespace SnowWar.GameState
{
    class TMultiplayGameState : TGameState
    {
        /// <summary>
        /// Controllers for local gamers. Index 0 is read unchecked by the results-screen input and
        /// by the record update in Ended, so those paths assume SetupScene found at least one local
        /// gamer.
        /// </summary>
        List<TPlayerController> mPlayerControllers = new List<TPlayerController>();
        /// <summary>
        /// Controllers for remote gamers, one per non-local slot, searched by GetNetworkController.
        /// </summary>
        List<TNetworkController> mNetworkControllers = new List<TNetworkController>();
        TTargetCamera mCamera;
        SpriteFont mFont;
        Texture2D mSkin;
        Texture2D mTitleSkin;
        Texture2D mInGameSkin;
        Texture2D mItemSkin;
        TGameWorld mGameWorld;
        TCharacter mCharacter;
        TCharacterInfoRenderer mCharacterInfoRenderer;
        TGUIManager mGUIManager;
        TPauseMenu mPauseMenu;
        TGameStatus mGameStatus;
        /// <summary>
        /// Seconds since the last SetGameStatus. Every timed step (1.0, 1.5, 0.67, 2.0 and 3.0 s)
        /// compares against it.
        /// </summary>
        float mStateDuration;
        /// <summary>
        /// One-shot latch per status, cleared by SetGameStatus, so a timed message inside a
        /// per-frame update is added only once.
        /// </summary>
        bool mStateFlag;
        TFunction[] mStateTransitionFunctions;
        TUpdateFunction[] mStateUpdateFunctions;
        /// <summary>
        /// Index (0 or 1) of the team that was not defeated, written in Playing(dt) and read by
        /// JustEnded and Ended.
        /// </summary>
        int mWinTeam;
        /// <summary>
        /// Orbit coordinates for the results camera: ProcessGamepadInput clamps mPhi to [-π/4, 0]
        /// and mRadius to [2.5, 8].
        /// </summary>
        float mTheta;
        float mPhi;
        float mRadius = 2.0f;
        TNetworkManager mNetworkManager;
        TNetworkGameMessageHandler mNetworkMessageHandler;
        StringBuilder mStringBuilder;
 
        public TMultiplayGameState(TGameWorld gameWorld)
        {
            mGameWorld = gameWorld;
            mStringBuilder = new StringBuilder();
            // The array size must be a constant equal to the five initializers, so this only
            // compiles while (int)TGameStatus.Ended is 4. Slot 0 is null, so the starting status
            // has no handlers, and each method name binds to the overload that matches its
            // delegate type: the parameterless one here, the float one below.
            mStateTransitionFunctions = new TFunction[(int)TGameStatus.Ended + 1] { null, GetReady, Playing, JustEnded, Ended };
            mStateUpdateFunctions = new TUpdateFunction[(int)TGameStatus.Ended + 1] { null, GetReady, Playing, JustEnded, Ended };
        }

        /// <summary>
        /// LoadResources has to run before SetupScene and SetupGUI, because both pass mFont and the
        /// loaded skins into the renderer and the pause menu.
        /// </summary>
        public override void OnEnter(TGameStateManager gameStateManager)
        {
            base.OnEnter(gameStateManager);

            LoadResources();
            SetupScene();
            SetupGUI();
            SetupNetwork();

            IsGameStarted = true;
        }

        /// <summary>
        /// Clears the world's characters and detaches this instance's session handlers, so a later
        /// state is not sent GamerLeft or SessionEnded callbacks aimed at this one.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();

            if (mGameWorld != null)
            {
                mGameWorld.OnGameExit();
                mGameWorld.RemoveAllCharacters();
            }

            UnHookNetworkEvents();
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            TInputManager inputManager = BaseGame.InputManager;

            // While CanInput is false, the world, the status machine and the camera all stand
            // still. Only the vibration loop below runs outside this gate.
            if (CanInput() == true)
            {
                ProcessInput(dt);

                // Local pads and remote controllers move characters only during Playing. In
                // GetReady and after the match the world still updates, but no controller drives
                // it.
                if (mGameStatus == TGameStatus.Playing)
                {
                    for (int i = 0; i < mPlayerControllers.Count; i++)
                    {
                        mPlayerControllers[i].ProcessInput(inputManager, dt);
                        mPlayerControllers[i].UpdateNetwork(dt);
                    }

                    for (int i = 0; i < mNetworkControllers.Count; i++)
                    {
                        mNetworkControllers[i].Update(dt);
                    }
                }

                mGameWorld.Update(dt);
                UpdateGame(dt);

                // This framing camera runs only during Playing. In Ended, UpdateSphericalCamera
                // sets the camera target instead, through UpdateGame.
                if (mGameStatus == TGameStatus.Playing)
                {
                    UpdateCamera(dt);
                }
            }

            for (int i = 0; i < mPlayerControllers.Count; i++)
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
        /// Draws the interface in three steps: HUD and world interface inside one Begin/End pair,
        /// the world's additive interface after End, then the pause GUI and menu in their own batch
        /// on top.
        /// </summary>
        public override void DrawInterface(float dt)
        {
            base.DrawInterface(dt);

            SpriteBatch spriteBatch = BaseGame.SpriteBatch;
            spriteBatch.Begin();

            mCharacterInfoRenderer.Draw(spriteBatch, dt);
            mGameWorld.DrawInterface(spriteBatch);

            // Draw Next button.
            if (mGameStatus == TGameStatus.Ended)
            {
                // Alpha is negative for the first second of Ended, reaches 0.5 at 1.5 s and holds
                // at 1 from 2 s. The A prompt below is drawn at once, but ProcessGamepadInput
                // ignores A until 3 s.
                float alpha = Math.Min(mStateDuration - 1.0f, 1.0f);
                TGUIHelper.DrawImageCentered(spriteBatch, mInGameSkin, 72, ref TRects.sRect[(int)TRects.TRectType.Next], new Color(Color.White, alpha));

                Vector2 center = Vector2.Zero;
                center.X = 700;
                center.Y = 560;
                TGUIHelper.DrawButtonInstruction(spriteBatch, mSkin, mFont, ref center, TRects.TButtonRectType.A, "Next");
            }

            spriteBatch.End();
            mGameWorld.DrawAdditiveInterface(spriteBatch);

            if (IsGamePaused == true)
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
            ContentManager content = baseGame.Content;

            mFont = content.Load<SpriteFont>("Arial");
            mSkin = content.Load<Texture2D>("Texture/AvatarSnowWar_GUI_export");
            mTitleSkin = content.Load<Texture2D>("Texture/ASW_GUI_titles");
            mInGameSkin = content.Load<Texture2D>("Texture/AvatarSnowWar_inGame_export");
            mItemSkin = content.Load<Texture2D>("Texture/ASW_icons_export");

            // Needs mTitleSkin, so it has to follow the texture loads.
            TTitleState.DrawLoadingScreen(BaseGame, mTitleSkin);
        }

        void SetupScene()
        {
            TBaseGame baseGame = BaseGame;

            mGameWorld.IsBiasedItemGeneration = true;

            mGameWorld.RemoveAllCharacters();

            mCharacterInfoRenderer = new TCharacterInfoRenderer(mGameWorld, mFont, mSkin, mInGameSkin, mItemSkin);

            // Team sizes set the spacing passed to CreateCharacter: two players on team A gives
            // stepY 4/2 = 2.
            int playerCountA = 0;
            int playerCountB = 0;
            TStatics.GetTeamCounts(ref playerCountA, ref playerCountB);

            float startX = 0.0f;
            float yRange = 4.0f;

            for (int i = 0; i < TStatics.sNetworkGamers.Length; i++)
            {
                if (TStatics.sNetworkGamers[i] != null)
                {
                    // Avatars persist in the static table, and only empty slots get a new one with
                    // a random description. OnGamerLeft clears a departed slot, so whoever joins
                    // next gets a new avatar.
                    if (TStatics.sAvatarEntities[i] == null)
                    {
                        TStatics.sAvatarEntities[i] = CreateAvatar();
                    }

                    TCharacter character = null;

                    if (TStatics.sTeams[i] == 0)
                    {
                        float stepY = yRange / playerCountA;
                        Vector2 position = new Vector2(startX, stepY * mGameWorld.TeamAIndex + 2.0f);
                        character = mGameWorld.CreateCharacter(position, TStatics.sTeams[i], i, TStatics.sAvatarEntities[i]);

                        // Whatever position went to CreateCharacter is overwritten here by a grid
                        // keyed on the slot index: x = i % 2 and z = i / 2, so slot 3 lands at (2,
                        // 8) for team A.
                        int x = i % 2;
                        int z = (int)(i / 2.0f);
                        character.SetPosition(4 * x - 2, 4 * z + 4);
                        character.SetYaw(0);
                    }
                    else
                    {
                        float stepY = yRange / playerCountB;
                        Vector2 position = new Vector2(startX, stepY * mGameWorld.TeamBIndex + 2.0f);
                        position.Y = -position.Y;
                        character = mGameWorld.CreateCharacter(position, TStatics.sTeams[i], i, TStatics.sAvatarEntities[i]);

                        // Team B uses the same grid mirrored in Z, so slot 3 lands at (2, -8), and
                        // gets yaw π against team A's 0.
                        int x = i % 2;
                        int z = (int)(i / 2.0f);
                        character.SetPosition(4 * x - 2, -(4 * z + 4));
                        character.SetYaw(MathHelper.Pi);
                    }

                    character.Idle();
                    TStatics.SetAvatarAnimation(character.AvatarEntity, 0);
                    character.GamerID = TStatics.sNetworkGamers[i].Id;
                    character.Name = TStatics.sNetworkGamers[i].Gamertag;
                    character.WorldObject.SceneNode.Visible = true;

                    // Every local controller uses the one static sPlayerIndex, and mCharacter
                    // keeps the last local character found. Remote characters are bound to their
                    // NetworkGamer.
                    if (TStatics.sNetworkGamers[i].IsLocal == true)
                    {
                        mPlayerControllers.Add(new TPlayerController(character, TStatics.sPlayerIndex));
                        mCharacter = character;
                    }
                    else
                    {
                        mNetworkControllers.Add(new TNetworkController(character, TStatics.sNetworkGamers[i]));
                    }
                }
            }

            // Runs only after the loop, once every occupied slot has its character.
            mGameWorld.AssignCharacterTargets();

            Viewport viewport = baseGame.Viewport;
            // Match camera. SetFOV uses the current viewport's aspect ratio and the shared near
            // and far planes.
            mCamera = new TTargetCamera(new Vector3(0.0f, 9.24f, 16.0f), new Vector3(0.0f, -0.3f, 1.3f));
            baseGame.SetCamera(mCamera);
            mCamera.SetFOV(MathHelper.PiOver4, viewport.AspectRatio, TStatics.sNearPlaneDistance, TStatics.sFarPlaneDistance);
            mCamera.PositionBlendRatio = TStatics.sCameraPositionBlendRatio;
        }

        /// <summary>
        /// Fallback for a slot with no stored avatar; it gives a random appearance.
        /// </summary>
        TAvatarEntity CreateAvatar()
        {
            AvatarDescription description = AvatarDescription.CreateRandom();
            return CreateAvatar(description);
        }

        /// <summary>
        /// Wraps the avatar in an unnamed scene node before TCharacter applies its setup.
        /// </summary>
        TAvatarEntity CreateAvatar(AvatarDescription description)
        {
            TBaseGame baseGame = BaseGame;
            ContentManager content = baseGame.Content;

            TAvatarEntity avatarEntity = new TAvatarEntity(content, description, baseGame.LineManager);
            TSceneNode sceneNode = new TSceneNode("");
            sceneNode.AddEntity(avatarEntity);
            TCharacter.SetupAvatarEntity(avatarEntity);

            return avatarEntity;
        }

        void ProcessInput(float dt)
        {
            TInputManager inputManager = BaseGame.InputManager;

            ProcessGamepadInput(inputManager, dt);
        }

        /// <summary>
        /// H toggles HDR. Add moves to the next status number and wraps to 0 after JustEnded, so
        /// Ended is never reached this way.
        /// </summary>
        void ProcessKeyboardInput(TInputManager inputManager, float dt)
        {
            TRenderManager renderManager = BaseGame.RenderManager;

            if (inputManager.HasKeyPressed(Keys.H) == true)
            {
                renderManager.IsHDREnabled = !renderManager.IsHDREnabled;
            }

            if (inputManager.HasKeyPressed(Keys.Add) == true)
            {
                int status = (int)mGameStatus;
                status++;

                if (status > (int)TGameStatus.JustEnded)
                {
                    status = 0;
                }

                SetGameStatus((TGameStatus)status);
            }
        }

        /// <summary>
        /// The pad is read here only on the results screen. The right stick turns the orbit by 0.05
        /// rad per frame at full tilt, with no dt scaling, while the shoulders zoom at 3 units per
        /// second.
        /// </summary>
        void ProcessGamepadInput(TInputManager inputManager, float dt)
        {
            if (mGameStatus == TGameStatus.Ended)
            {
                PlayerIndex playerIndex = mPlayerControllers[0].PlayerIndex;
                Vector2 thumbStickRight = inputManager.GetGamePadState((int)playerIndex).ThumbSticks.Right;
                mTheta += thumbStickRight.X * 0.05f;
                mPhi -= thumbStickRight.Y * 0.05f;
                mPhi = MathHelper.Clamp(mPhi, -MathHelper.PiOver4, 0.0f);

                float delta = dt * 3.0f;

                if (inputManager.IsButtonDown(playerIndex, Buttons.LeftShoulder) == true)
                {
                    mRadius -= delta;
                }

                if (inputManager.IsButtonDown(playerIndex, Buttons.RightShoulder) == true)
                {
                    mRadius += delta;
                }

                mRadius = MathHelper.Clamp(mRadius, 2.5f, 8.0f);

                if (inputManager.HasButtonPressed(playerIndex, Buttons.A) == true && mStateDuration > 3.0f)
                {
                    // Go back to the lobby when 'A' is pressed.
                    SetActiveGameState(new TMultiplayLobbyState(mGameWorld));
                }
            }
        }

        /// <summary>
        /// Pulls the camera back as characters spread in Z. For example, maxZ 6 gives Z 10.77 and Y
        /// 6.22, and below a maxZ of about 4.16 the floors 7.46 and 4.31 take over.
        /// </summary>
        void UpdateCamera(float dt)
        {
            float maxZ = mGameWorld.GetCharacterMaxZ();
            Vector3 cameraTargetPosition = Vector3.Zero;
            cameraTargetPosition.Z = Math.Max(maxZ * 1.795f, 7.46f);
            cameraTargetPosition.Y = Math.Max(maxZ * 1.0366f, 4.31f);
            mCamera.TargetPosition = cameraTargetPosition;
        }

        void UpdateGame(float dt)
        {
            // The timer advances before the per-frame delegate, so thresholds see time that
            // includes this frame.
            mStateDuration += dt;

            if (mStateUpdateFunctions[(int)mGameStatus] != null)
            {
                mStateUpdateFunctions[(int)mGameStatus](dt);
            }

            // The starting status leaves only once IsGameEntering turns false, and doing so runs
            // GetReady's entry.
            if (mGameStatus == TGameStatus.None)
            {
                if (IsGameEntering == false)
                {
                    SetGameStatus(TGameStatus.GetReady);
                }
            }
        }

        void SetupGUI()
        {
            TBaseGame baseGame = BaseGame;

            // The pause menu's layout becomes the GUI layout, and only the rects registered here
            // are available to it.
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
        /// Session handlers are attached only when a session exists. The local network gamer is set
        /// either way.
        /// </summary>
        void SetupNetwork()
        {
            mNetworkManager = BaseGame.NetworkManager;
            mNetworkMessageHandler = new TNetworkGameMessageHandler(mNetworkManager, this, mGameWorld);

            NetworkSession session = mNetworkManager.Session;

            if (session != null)
            {
                session.GamerLeft += new EventHandler<GamerLeftEventArgs>(OnGamerLeft);
                session.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(OnSessionEnded);
            }

            mNetworkManager.LocalNetworkGamer = mNetworkMessageHandler.GetLocalGamer();
        }

        /// <summary>
        /// Shuts down the message handler first, then removes the same two handlers SetupNetwork
        /// added, again only when a session exists.
        /// </summary>
        void UnHookNetworkEvents()
        {
            mNetworkMessageHandler.OnDestroy();

            NetworkSession session = mNetworkManager.Session;

            if (session != null)
            {
                session.GamerLeft -= OnGamerLeft;
                session.SessionEnded -= OnSessionEnded;
            }
        }

        void OnGamerLeft(object sender, GamerLeftEventArgs e)
        {
            // Remove corresponding character.
            mGameWorld.RemoveCharacterByGamerID(e.Gamer.Id);

            // Remove the left gamer from sNetworkGamers so it can be replaced if some gamer join again.
            int gamerIndex = -1;

            // Compares by reference against the stored NetworkGamer objects. When no slot matches,
            // gamerIndex stays -1 and nothing is cleared.
            for (int i = 0; i < TStatics.sNetworkGamers.Length; i++)
            {
                // Find the order of the left gamer.
                if (TStatics.sNetworkGamers[i] == e.Gamer)
                {
                    gamerIndex = i;
                    break;
                }
            }

            // Only slots 0 to 3 are cleared.
            if (gamerIndex >= 0 && gamerIndex < 4)
            {
                TStatics.sNetworkGamers[gamerIndex] = null;
                TStatics.sAvatarEntities[gamerIndex] = null;
            }
        }

        void OnHostChanged(object sender, HostChangedEventArgs e)
        {
            // Reuses one StringBuilder for the message text.
            THelper.ClearStringBuilder(mStringBuilder);
            mStringBuilder.Append("Host changed from ");
            mStringBuilder.Append(e.OldHost.Gamertag);
            mStringBuilder.Append(" to ");
            mStringBuilder.Append(e.NewHost.Gamertag);

            mNetworkManager.DisplayMessageLogger.AddMessage(mStringBuilder.ToString());
        }

        void OnSessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            // Leaving the session sends every player back to the multiplayer menu.
            SetActiveGameState(new TMultiplayMenuState(mGameWorld));
        }

        /// <summary>
        /// Linear search by ID. It returns null when no remote controller matches, which includes
        /// IDs that belong to local gamers.
        /// </summary>
        public TNetworkController GetNetworkController(int gamerID)
        {
            for (int i = 0; i < mNetworkControllers.Count; i++)
            {
                if (mNetworkControllers[i].GamerID == gamerID)
                {
                    return mNetworkControllers[i];
                }
            }

            return null;
        }

        void SetGameStatus(TGameStatus gameStatus)
        {
            // Resets the timer and latch before the entry delegate runs, so both the entry and the
            // next frame's update start from zero.
            mStateDuration = 0.0f;
            mStateFlag = false;
            mGameStatus = gameStatus;

            if (mStateTransitionFunctions[(int)gameStatus] != null)
            {
                mStateTransitionFunctions[(int)gameStatus]();
            }
        }

        /// <summary>
        /// Entry of GetReady: the Ready banner moves in from 500 pixels above the centre.
        /// </summary>
        void GetReady()
        {
            // 1.
            mGameWorld.Messenger.AddMessage(TRects.TRectType.Ready, 1.0f, new Vector2(TStatics.sCenter.X, TStatics.sCenter.Y - 500), TStatics.sVCenter, 0.5f, 1.0f, 1.0f, 0.0f);
            TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Popup);
        }

        /// <summary>
        /// Timeline: Ready at 0 s, Fight at 1.0 s (latched by mStateFlag), Playing from 1.5 s.
        /// </summary>
        void GetReady(float dt)
        {
            if (mStateFlag == false)
            {
                if (mStateDuration >= 1.0f)
                {
                    // 2.
                    mStateFlag = true;
                    mGameWorld.Messenger.AddMessage(TRects.TRectType.Fight, 0.5f, TStatics.sVCenter, TStatics.sVCenter, 1.0f, 10.0f, 1.0f, 0.0f);
                    TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Fight);
                }
            }

            if (mStateDuration >= 1.5f)
            {
                // 3.
                SetGameStatus(TGameStatus.Playing);
            }
        }

        void Playing()
        {
        }

        /// <summary>
        /// Team 0 is checked first, so if both teams are defeated in the same frame, team 1 is
        /// recorded as the winner.
        /// </summary>
        void Playing(float dt)
        {
            for (int i = 0; i < 2; i++)
            {
                if (mGameWorld.IsTeamDefeated(i) == true)
                {
                    mWinTeam = i == 0 ? 1 : 0;
                    SetGameStatus(TGameStatus.JustEnded);
                    break;
                }
            }
        }

        /// <summary>
        /// BlueTeam + mWinTeam picks the banner of the winning team, so the RedTeam rect must come right
        /// after BlueTeam.
        /// </summary>
        void JustEnded()
        {
            // The team banner starts 800 pixels to the left and Winner starts 1000 pixels to the
            // right, settling 70 pixels below and above the centre.
            float delay = 2.0f;
            mGameWorld.Messenger.AddMessage(TRects.TRectType.BlueTeam + mWinTeam, delay, new Vector2(TStatics.sCenter.X - 800, TStatics.sCenter.Y), new Vector2(TStatics.sVCenter.X, TStatics.sVCenter.Y + 70), 0.5f, 1.0f, 0.0f, 1.0f);
            mGameWorld.Messenger.AddMessage(TRects.TRectType.Winner, delay, new Vector2(TStatics.sCenter.X + 1000, TStatics.sCenter.Y), new Vector2(TStatics.sVCenter.X, TStatics.sVCenter.Y - 70), 0.5f, 1.0f, 0.0f, 1.0f);
            TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Win);
            TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Clap);
            mGameWorld.OnGameStop();
        }

        /// <summary>
        /// At 0.67 s a second Winner message is added once, already at Winner's resting position.
        /// From 2 s the state moves to Ended.
        /// </summary>
        void JustEnded(float dt)
        {
            if (!mStateFlag && mStateDuration > 0.67f)
            {
                mStateFlag = true;
                mGameWorld.Messenger.AddMessage(TRects.TRectType.Winner, 0.6f, new Vector2(TStatics.sVCenter.X, TStatics.sVCenter.Y - 70), new Vector2(TStatics.sVCenter.X, TStatics.sVCenter.Y - 70), 1.0f, 20.0f, 1.0f, 0.0f, true);
            }

            if (mStateDuration > 2.0f)
            {
                SetGameStatus(TGameStatus.Ended);
            }
        }

        void Ended()
        {
            // Lower blend ratios than during the match smooth the orbit camera.
            mCamera.PositionBlendRatio = 0.05f;
            mCamera.LookAtPositionBlendRatio = 0.1f;
            mGameWorld.OnGameEnded(mWinTeam);

            // The orbit focuses on the last character hit, falling back to GetCharacter(0, 0).
            TCharacter character = mGameWorld.LastHitCharacter;

            if (character == null)
            {
                character = mGameWorld.GetCharacter(0, 0);
            }

            if (character != null)
            {
                // Starts the orbit angle half a turn from the character's yaw.
                mTheta = character.Yaw - MathHelper.Pi;
            }

            // Only the host ends the network game.
            if (mNetworkManager.Session != null && mNetworkManager.Session.IsHost == true)
            {
                mNetworkManager.Session.EndGame();
            }

            // Update multiplay record data.
            ++TMultiplayRecord.MultiplayRecord.MatchPlayed;

            // The result is judged by the first local player's team.
            if (mWinTeam == mPlayerControllers[0].Player.TeamID)
            {
                ++TMultiplayRecord.MultiplayRecord.MatchWon;
            }

            TBaseGame baseGame = BaseGame;

            // The counters above change in memory either way. Without a storage device the player
            // is prompted, and this match's record is not written now.
            if (baseGame.StorageDeviceManager.Device != null)
            {
                // A failed save is only written to debug output, and the state goes on.
                try
                {
                    string gamertag = Gamer.SignedInGamers[TStatics.sPlayerIndex].Gamertag;
                    TMultiplayRecord.MultiplayRecord.UpdateRankingData(gamertag);
                    TMultiplayRecord.Save(baseGame.StorageDeviceManager.Device, gamertag);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine("TMultiplayGameState.Ended(\"Save failed!\")");
                    System.Diagnostics.Debug.WriteLine(e.Message);
                }
            }
            else
            {
                baseGame.StorageDeviceManager.PromptForDevice();
            }
        }

        void Ended(float dt)
        {
            UpdateSphericalCamera(dt);
        }

        /// <summary>
        /// Builds the orbit offset from the angles: θ 0, φ 0 and r 2 give (0, 0, 2). Y uses -mPhi
        /// rather than sin φ, so φ -π/4 gives (0, 1.57, 1.41), which has length 2.11; the rescale
        /// below brings it back to r.
        /// </summary>
        void UpdateSphericalCamera(float dt)
        {
            Vector3 cameraPosition = Vector3.Zero;
            float sinTheta = (float)Math.Sin(mTheta);
            float cosTheta = (float)Math.Cos(mTheta);
            float sinPhi = (float)Math.Sin(mPhi);
            float cosPhi = (float)Math.Cos(mPhi);
            cameraPosition.X = mRadius * sinTheta * cosPhi;
            cameraPosition.Y = mRadius * -mPhi;
            cameraPosition.Z = mRadius * cosTheta * cosPhi;

            TCharacter character = mGameWorld.LastHitCharacter;

            // Unlike Ended, this dereferences the fallback without a null check, so a character
            // must exist at (0, 0) when nobody has been hit.
            if (mGameWorld.LastHitCharacter == null)
            {
                character = mGameWorld.GetCharacter(0, 0);
            }

            Vector3 characterPosition = character.WorldObject.SceneNode.Position;
            // Looks at 60% of the character's height rather than at its scene-node origin.
            characterPosition.Y = character.Height * 0.6f;

            mCamera.LookAtTargetPosition = characterPosition;
            cameraPosition.X += characterPosition.X;
            cameraPosition.Y += characterPosition.Y;
            cameraPosition.Z += characterPosition.Z;

            // When the y value of target position is smaller than some limit, the distance may be shortened.
            Vector3 positionDirection = cameraPosition - characterPosition;
            if (positionDirection.LengthSquared() > 0.0f)
            {
                positionDirection.Normalize();
                cameraPosition.X = characterPosition.X + positionDirection.X * mRadius;
                cameraPosition.Y = characterPosition.Y + positionDirection.Y * mRadius;
                cameraPosition.Z = characterPosition.Z + positionDirection.Z * mRadius;
            }

            // Keeps the camera at least 0.4 high, even when that shortens the distance.
            if (cameraPosition.Y < 0.4f)
            {
                cameraPosition.Y = 0.4f;
            }

            mCamera.TargetPosition = cameraPosition;
        }
    }
}
