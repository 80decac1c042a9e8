/*
 * Runs the multiplayer lobby screen, which shows up to four player slots with team, ready state
 * and win record, plus a scrolling message log and button hints. OnEnter loads art, hooks the
 * session's GamerJoined and SessionEnded events and builds the popup GUI, and OnExit unhooks them
 * and saves the local record. Each Update checks sign-in and drives a five-second countdown that
 * starts only when every gamer is ready, there are at least two gamers and both teams are used.
 * When the countdown runs out it switches to TMultiplayGameState. Player slots, team numbers,
 * gamer tags and records are shared through static arrays on TStatics that are indexed by slot.
 */
using System;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;


using Burst.System;
using Burst.Avatar;
using Burst.Game;
using Burst.Network;
using Burst.GUI;
using Burst.Scene;

using SnowWar.Game;

namespace SnowWar.GameState
{
    class TMultiplayLobbyState : TGameState
    {
        #region Fields 

        /// <summary>
        /// Number of log lines the network message logger is sized to; DrawMessages also uses it to
        /// choose how far back to draw.
        /// </summary>
        private const int sMessageLineMax = 4;

        /// <summary>
        /// Countdown length in seconds, copied into mCountDownTimer by StartCounting.
        /// </summary>
        private static float sCountDownTime = 5f;
        /// <summary>
        /// Seconds between countdown messages posted to the log.
        /// </summary>
        private static float sDisplayInterval = 1f;

        /// <summary>
        /// Screen Y of the top edge of every player frame.
        /// </summary>
        private static float sTop = 150.0f;
        /// <summary>
        /// Width of one player frame; with sWidthMargin the slots sit 228 pixels apart.
        /// </summary>
        private static float sWidth = 218.0f;
        private static float sWidthMargin = 10.0f;
        /// <summary>
        /// Height of a player frame; the gamer tag strip, record text and avatar are placed
        /// relative to its bottom edge at sTop + sHeight = 480.
        /// </summary>
        private static int sHeight = 330;

        /// <summary>
        /// Top-left of the newest log line; older lines step down from here.
        /// </summary>
        private static Vector2 sMessageLeftTop = new Vector2(200f, 510f);

        private SpriteFont mFont = null;
        private Texture2D mSkin = null;

        private Texture2D mTitleSkin = null;
        private Texture2D mInGameSkin = null;

        private Texture2D mBackground = null;

        private TSnowEffector mSnowEffector = null;
        private TRingEffector mRingEffector = null;

        private StringBuilder mStringBuilder = null;

        private TNetworkManager mNetworkManager = null;
        private TNetworkGameMessageHandler mNetworkMessageHandler = null;
        /// <summary>
        /// The local NetworkGamer, set by OnGamerJoined; it stays null until that event arrives,
        /// and the team, ready and host actions are skipped while it is null.
        /// </summary>
        private NetworkGamer mGamer = null;

        private TGameWorld mGameWorld = null;

        private TGUIManager mGuiManager = null;

        /// <summary>
        /// One-button popup used for error notices such as "Cannot start with 1 player".
        /// </summary>
        private TGUILayout mNotificationLayout = null;
        private TGUILayout mConfirmExitLayout = null;


        /// <summary>
        /// True while the start countdown runs; it also blocks team changes, Back and Invite.
        /// </summary>
        private bool mHasStartedCountDown = false;
        /// <summary>
        /// Seconds left before the game starts; the game state switches when this reaches zero or
        /// below.
        /// </summary>
        private float mCountDownTimer = 0.0f;

        /// <summary>
        /// Counts down to the next countdown message; StartCounting sets it to 0 so the first
        /// message is posted on the next update.
        /// </summary>
        private float mDisplayCounter = 0.0f;
        #endregion

        public TMultiplayLobbyState(TGameWorld gameWorld)
        {
            mGameWorld = gameWorld;
            // Reused by UpdateStartGame to build the countdown text.
            mStringBuilder = new StringBuilder();
        }

        #region TGameState Members

        
        public override void OnEnter(TGameStateManager gameStateManager)
        {
            // Base setup runs first so BaseGame is available to the lines below.
            base.OnEnter(gameStateManager);

            TBaseGame baseGame = BaseGame;
            
            // Setup font & texture
            ContentManager content = baseGame.Content;
            mFont = content.Load<SpriteFont>("GUI");
            mSkin = content.Load<Texture2D>("Texture/AvatarSnowWar_GUI_export");
            mTitleSkin = content.Load<Texture2D>("Texture/ASW_GUI_titles");

            mInGameSkin = content.Load<Texture2D>("Texture/AvatarSnowWar_inGame_export");
            mBackground = content.Load<Texture2D>("Texture/ASW_GUI_Bkgd");
            
            // Draw loading screen
            TTitleState.DrawLoadingScreen(baseGame, mTitleSkin);

            // Must run before SetupGUI and Update, because both read mNetworkManager.
            SetupNetwork();

            mSnowEffector = new TSnowEffector(baseGame);

            // Set random snow type for prompt effect
            mSnowEffector.SetRandomSnowType();
            // Starts the snow at once so the screen already has falling snow.
            mSnowEffector.PromptSnow(); 

            mRingEffector = new TRingEffector(content.Load<Texture2D>("Texture/ring"));
            // Setup camera
            TCamera camera = new TCamera();
            baseGame.SetCamera(camera);

            // Camera sits 2.651 units behind the origin at height 1 and looks straight ahead, with
            // an orthographic projection the size of the GUI screen.
            camera.Position = new Vector3(0, 1, -2.651f);
            camera.LookAt(new Vector3(0, 1, 0), Vector3.Up);
            camera.SetOrthoProjection(
                TGUIHelper.sScreenWidth,
                TGUIHelper.sScreenHeight,
                0.1f,
                100.0f);

            SetupGUI();

            TStatics.PlayRandomMusic(baseGame);

            // Every avatar already placed in a slot gets a random clip; Random.Next excludes its
            // upper bound, so indices run from 23 to 36.
            for (int loop = 0; loop < TStatics.sAvatarEntities.Length; loop++)
            {
                if (TStatics.sAvatarEntities[loop] != null)
                {
                    TStatics.SetAvatarAnimation(TStatics.sAvatarEntities[loop], THelper.sRandom.Next(23, 37));
                }
            }

        }


        /// <summary>
        /// Plays a random animation clip with index 20 to 33 on the given avatar.
        /// </summary>
        private void SetRandomAnimation(TAvatarEntity avatarEntity)
        {
            int animationClipIndex = THelper.sRandom.Next(20, 34);

            TStatics.SetAvatarAnimation(avatarEntity, animationClipIndex);
        }

        /// <summary>
        /// Unhooks the session events and saves the local multiplayer record when leaving the
        /// lobby.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();

           

            // Detaches the session handlers so they no longer call back into this state after it
            // is replaced.
            UnHookNetworkEvents();

            TBaseGame baseGame = BaseGame;

            // The record is saved only when a storage device is selected and a gamertag is known.
            if (baseGame.StorageDeviceManager.Device != null)
            {
                if (TMultiplayRecord.MultiplayRecord.Gamertag != null)
                TMultiplayRecord.Save(baseGame.StorageDeviceManager.Device, TMultiplayRecord.MultiplayRecord.Gamertag);
            }


        
        }

        /// <summary>
        /// Runs the lobby logic, then sends input to an open popup if there is one and otherwise to
        /// the lobby controls, then updates the effectors.
        /// </summary>
        public override void Update(float dt)
        {
            base.Update(dt);

            // Countdown and sign-in checks pause once the game is exiting, so they cannot start
            // another state switch.
            if (!IsGameExiting && !IsGameExited)
            {
                UpdateStartGame(dt);
                UpdateLogin();
            }

            if (CanInput())
            {
                // While a popup is open, only the GUI manager sees input, so lobby buttons cannot
                // act behind a dialog.
                if (mGuiManager.PopupLayoutCount > 0)
                {
                    mGuiManager.ProcessInput(dt);
                }
                else
                {
                    ProcessInput(dt);
                }
            }

            mSnowEffector.Update(dt);

            mRingEffector.Update(dt);
        }

        public override void Draw(float dt)
        {
            base.Draw(dt);
        }

        /// <summary>
        /// Draws the 2D interface in layers: background, rings, frames and title; then avatars and
        /// snow; then the slot tops, log and button hints; and finally any popup on top.
        /// </summary>
        public override void DrawInterface(float dt)
        {
            base.DrawInterface(dt);

            TBaseGame baseGame = BaseGame;

            SpriteBatch sb = baseGame.SpriteBatch;

            sb.Begin();
            // Draw background
            sb.Draw(mBackground, Vector2.Zero, Color.White);

            mRingEffector.Draw(sb);

            DrawIcons(sb, dt);

            // Title
            TGUIHelper.DrawImageCentered(
                sb, mTitleSkin, 72, 
                ref TRects.sRect[(int)TRects.TRectType.Versus], Color.White);

            // The sprite batch is ended here because DrawAvatars and the snow effector draw
            // without it, and it is begun again afterwards so the slot tops cover the avatars.
            sb.End();
            DrawAvatars(dt);

            mSnowEffector.Draw();

            sb.Begin();

            DrawTopIcons(sb, dt);

            DrawMessages(sb, dt);

            Vector2 pos = new Vector2(188, 610);

            // pos is passed by ref, so each hint's X offset is added to whatever value the
            // previous call left in pos.
            TGUIHelper.DrawButtonInstruction(sb, mSkin, mFont,
                ref pos, TRects.TButtonRectType.A, "Change Team");

            pos.X = pos.X + 170.0f;

            TGUIHelper.DrawButtonInstruction(sb, mSkin, mFont,
                ref pos, TRects.TButtonRectType.X, "Toggle Ready");

            pos.X = pos.X + 170.0f;

            TGUIHelper.DrawButtonInstruction(sb, mSkin, mFont,
                ref pos, TRects.TButtonRectType.Y, "Invite Friends");

            pos.X = pos.X + 400.0f;
           
     

            TGUIHelper.DrawButtonInstruction(sb, mSkin, mFont,
                ref pos, TRects.TButtonRectType.B, "Back");

         

            sb.End();

            // Popups are drawn after the batch ends so they sit above everything else.
            if (mGuiManager.PopupLayoutCount > 0)
            {
                mGuiManager.DrawPopup(dt);
            }
        }

        #endregion 

        /// <summary>
        /// Set callback actions and other network configurations.
        /// </summary>
        private void SetupNetwork()
        {
            // Uses the game-wide manager, so the session and message log carry over from the menu
            // state.
            mNetworkManager = BaseGame.NetworkManager;

            // Set scrolling text amount
            if (mNetworkManager.DisplayMessageLogger.MessageCapacity != sMessageLineMax)
            {
                mNetworkManager.DisplayMessageLogger.SetMessageCapacity(sMessageLineMax);
            }

            // Register message handlers
            mNetworkMessageHandler = new TNetworkGameMessageHandler(mNetworkManager, null, mGameWorld);
            
            NetworkSession session = mNetworkManager.Session;
            if (session != null)
            {
                // These handlers fill mGamer and the local slot, and return to the menu if the
                // session ends.
                session.GamerJoined += new EventHandler<GamerJoinedEventArgs>(OnGamerJoined);
                session.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(OnSessionEnded);
            }

            // Set layout screen gamer id
            mNetworkManager.LocalNetworkGamer = mNetworkManager.Session.LocalGamers[0];
        }

        /// <summary>
        /// Unregister network callback actions when exiting MultiplayLobbyState.
        /// </summary>
        private void UnHookNetworkEvents()
        {
            // Called from OnExit; it releases the message handler before the session events are
            // removed.
            mNetworkMessageHandler.OnDestroy();


            NetworkSession session = mNetworkManager.Session;
            if (session != null)
            {
                session.GamerJoined -= OnGamerJoined;
                session.SessionEnded -= OnSessionEnded;
            }
        }


        /// <summary>
        /// Draws the four slot frames, which are the layer drawn behind the avatars.
        /// </summary>
        private void DrawIcons(SpriteBatch sb, float dt)
        {
            for (int loop = 0; loop < 4; loop++)
            {
                DrawPlayer(sb, loop, dt);
            }
        }

        /// <summary>
        /// Draws the four slot overlays, which are the layer drawn over the avatars.
        /// </summary>
        private void DrawTopIcons(SpriteBatch sb, float dt)
        {
            for (int loop = 0; loop < 4; loop++)
            {
                DrawPlayerTops(sb, loop, dt);
            }
        }

        /// <summary>
        /// Updates and draws each slot's avatar; Update runs here in the draw pass, so avatar
        /// animation moves only while the lobby is drawn.
        /// </summary>
        private void DrawAvatars(float dt)
        {
            for (int loop = 0; loop < 4; loop++)
            {
                if (TStatics.sAvatarEntities[loop] != null)
                {
                    // Slot offsets run from -2 to 1 around the screen centre; for example slot 0
                    // is at sCenter.X - 456 and slot 3 at sCenter.X + 228.
                    int playerIndexOffset = loop - 2;

                    Vector2 pos = 
                        new Vector2(
                        TStatics.sCenter.X + playerIndexOffset*(sWidth + sWidthMargin),
                        sTop);

                    // Avatar anchor is 120 pixels right of the frame's left edge and 200 above its
                    // bottom, at Y 280.
                    Vector2 offset = new Vector2(pos.X + 120f, sTop + sHeight - 200f);

                    TAvatarEntity avatarEntity = TStatics.sAvatarEntities[loop];
                    avatarEntity.Update(dt);

                    avatarEntity.PreDraw();
                    TGUIHelper.DrawAvatar(avatarEntity, ref offset);
                }
            }
        }



        /// <summary>
        /// Draws the empty vertical frame for one slot; its X follows the same slot offset as
        /// DrawAvatars.
        /// </summary>
        private void DrawPlayer(SpriteBatch sb, int playerIndex, float dt)
        {
            // Draw player frame
            int playerIndexOffset = playerIndex - 2;

            Vector2 pos =
               new Vector2(
               TStatics.sCenter.X + playerIndexOffset * (sWidth + sWidthMargin), sTop);

            Color focusColor = Color.White;

            TGUIHelper.DrawVerticalMenu(sb, mSkin, pos, sHeight,
                TRects.TRectsType.SmallFrame, ref focusColor);
        }

        /// <summary>
        /// Draws everything that sits over a slot's avatar: the gamer tag strip, ready state, team
        /// strip and win record.
        /// </summary>
        private void DrawPlayerTops(SpriteBatch sb, int playerIndex, float dt)
        {
            // Draw player frame
            int playerIndexOffset = playerIndex - 2;

            Vector2 pos =
               new Vector2(
               TStatics.sCenter.X + playerIndexOffset * (sWidth + sWidthMargin), sTop);

            // Draw player gamer tag at the top
            Color focusColor = Color.White;

            int gamerTagHeight = 40;
            // Black strip along the frame bottom, from Y 440 to 480, behind the gamer tag.
            Rectangle blackStrip =
                new Rectangle((int)pos.X, (int)(sTop + sHeight - gamerTagHeight), (int)(sWidth), gamerTagHeight);

            sb.Draw(mSkin, blackStrip,
                TRects.sRect[(int)TRects.TRectType.SemiWhite],
                Color.Black);


            Vector2 namePos = pos;
            // Empty slots show this placeholder; an occupied slot whose tag is null draws no name.
            string name = "---";


            if (TStatics.sNetworkGamers[playerIndex] != null) name = TStatics.sGamerTags[playerIndex];

            if (name != null)
            {

                namePos.X = namePos.X + (sWidth / 2.0f);
                // Name is centred on the frame at Y 447, inside the black strip.
                namePos.Y = (pos.Y + sHeight - 33);

                TGUIHelper.DrawTextCentered(sb, mFont, name, namePos,
                    ref focusColor, 1.0f, 0.7f);
            }



            // Draw ready of player
            
            if (TStatics.sNetworkGamers[playerIndex] != null)
            {
                // Ready state is drawn at the top of the frame, at Y 153, in green when ready and
                // red otherwise.
                bool isReady = TStatics.sNetworkGamers[playerIndex].IsReady;
                string readyText = isReady ? "Ready" : "Not Ready";
                Color color = isReady ? Color.SpringGreen : Color.Tomato;
            

                Vector2 position = new Vector2(
                    pos.X + (sWidth / 2.0f), 
                    pos.Y + 3f);

                TGUIHelper.DrawTextCentered(sb, mFont, readyText, ref position, ref color);
            }



            

            // Display team
            if (TStatics.sNetworkGamers[playerIndex] != null)
            {
                // Team strip is 40 pixels tall at mid-frame, Y 315, and is tinted with the team's
                // colour.
                Rectangle rect = new Rectangle(
                    (int)pos.X, 
                    (int)(pos.Y + sHeight / 2.0f), 
                    (int)sWidth, 40);

                // Team number indexes both sTeamColors and sTeamNames.
                int iTeam = TStatics.sTeams[playerIndex];

                sb.Draw(mSkin, rect, TRects.sRect[(int)TRects.TRectType.SemiWhite], TStatics.sTeamColors[iTeam]);

                Vector2 position = new Vector2(
                    (pos.X + (sWidth / 2.0f)), 
                    rect.Y + 8);

                TGUIHelper.DrawTextCentered(sb, mFont, TStatics.sTeamNames[iTeam], 
                    ref position, ref focusColor);
            }

            // Display multiplay record
            // Match won, Win rate
            if (TStatics.sNetworkGamers[playerIndex] != null)
            {
                Vector2 position = Vector2.Zero;

                // Record block starts 80 pixels above the frame bottom, at Y 400, with labels at
                // X+5 and values at X+100 on rows 20 pixels apart.
                float y = pos.Y + sHeight - 80f;

                position.X = pos.X + 5f;
                position.Y = y;
                focusColor = Color.Aqua;
                float outline = 1.0f;
                float scale = 0.7f;

                float spacing = 20f;


                TGUIManager.DrawStringWithOutline(sb, mFont, "Match Won", ref position, focusColor, outline, scale);

                position.Y = position.Y + spacing;

                TGUIManager.DrawStringWithOutline(sb, mFont, "Win Rate", ref position, focusColor, outline, scale);

                focusColor = Color.White;

                position.X = pos.X + 100f;
                position.Y = y;
                StringBuilder builder = new StringBuilder();

                builder.Append(TStatics.sMultiplayRecord[playerIndex].MatchWon);
                TGUIManager.DrawStringWithOutline(sb, mFont, builder.ToString(), ref position, focusColor, outline, scale);



                position.Y = position.Y + spacing;

                int winRate = 0;

                // The win rate is an integer percentage truncated toward zero, and a player with
                // no matches shows 0%; for example 2 won of 3 played gives 66.
                if (TStatics.sMultiplayRecord[playerIndex].MatchPlayed > 0)
                {
                    winRate =
                        (int)(((float)TStatics.sMultiplayRecord[playerIndex].MatchWon) /
                        ((float)TStatics.sMultiplayRecord[playerIndex].MatchPlayed) * 100f);
                }

                // The same builder is cleared and reused for the percentage text.
                THelper.ClearStringBuilder(builder);

                builder.Append(winRate);
                builder.Append("%");

                TGUIManager.DrawStringWithOutline(sb, mFont, builder.ToString(), ref position, focusColor, outline, scale);
            }
        }

        /// <summary>
        /// Draws a dark panel and writes the log newest-first, one line every 25 pixels down from Y
        /// 510.
        /// </summary>
        private void DrawMessages(SpriteBatch sb, float dt)
        {
            

            sb.Draw(mSkin, 
                new Rectangle(185, 500, 905, 115), 
                TRects.sRect[(int)TRects.TRectType.SemiWhite],
                Color.Black);

            Vector2 leftTop = sMessageLeftTop;
            Color messageColor = Color.White;
            float outline = 1.0f;
            float scale = 0.8f;
            float spacing = 25f;

            TMessageLogger messageLogger = mNetworkManager.DisplayMessageLogger;
            int messageLineLimit = sMessageLineMax;
            if (messageLogger.MessageCount > 0)
            {
                // For example, with 3 messages startIndex is clamped to 0 and indices 2, 1 and 0
                // are drawn at Y 510, 535 and 560.
                int startIndex = messageLogger.MessageCount - 1 - messageLineLimit;
                if (startIndex < 0) startIndex = 0;

                int padding = 0;
                // latest message on the top
                for (int i = messageLogger.MessageCount - 1; i >= startIndex; i--)
                {
                    // padding counts the lines drawn so far, so each older message sits one
                    // spacing lower.
                    leftTop.Y = sMessageLeftTop.Y + spacing * padding++;

                    string message = messageLogger.GetMessage(i);
                    if (message != null)
                    {
                        TGUIManager.DrawStringWithOutline(sb, mFont, message, 
                            ref leftTop, messageColor, outline, scale);
                    }
                }
            }
        }

        /// <summary>
        /// Only gamepad input drives the lobby here.
        /// </summary>
        private void ProcessInput(float dt)
        {
            TInputManager inputManager = BaseGame.InputManager;

            ProcessGamepadInput(inputManager, dt);
        }

        /// <summary>
        /// Keyboard version of the lobby controls, mapping A, X, B and Y to the same actions as the
        /// gamepad buttons.
        /// </summary>
        private void ProcessKeyboardInput(TInputManager inputManager, float dt)
        {
            if (inputManager.HasKeyPressed(Keys.A))
            {
                ToggleTeam();
            }


            if (inputManager.HasKeyPressed(Keys.X))
            {
                ToggleReady();
            }

            if (inputManager.HasKeyPressed(Keys.B))
            {
                PopConfirmExit();
            }

            if (inputManager.HasKeyPressed(Keys.Y))
            {
                InviteFriends(TStatics.sPlayerIndex);
            }
        }

        /// <summary>
        /// A and X respond to any controller, while Y responds only to the controller in
        /// TStatics.sPlayerIndex. Back and Invite are ignored while the countdown runs.
        /// </summary>
        private void ProcessGamepadInput(TInputManager inputManager, float dt)
        {
            if (inputManager.HasButtonPressedForAll(Buttons.A))
            {
                ToggleTeam();
            }


            if (inputManager.HasButtonPressedForAll(Buttons.X))
            {
                ToggleReady();
            }

            if (inputManager.HasButtonPressedForAll(Buttons.B) &&
                !mHasStartedCountDown)
            {
                PopConfirmExit();
            }

            if (inputManager.HasButtonPressed(TStatics.sPlayerIndex,
                Buttons.Y) && !mHasStartedCountDown)
            {
                InviteFriends(TStatics.sPlayerIndex);
            }
        }

        /// <summary>
        /// Moves to TPrepareFightState only when at least two teams are used, and otherwise posts
        /// an empty log line.
        /// </summary>
        private void ToNextState()
        {
            if (IsAllPlayerSameTeam() == false)
            {
                SetActiveGameState(new TPrepareFightState());
            }
            else
            {
                mNetworkManager.DisplayMessageLogger.AddMessage("");
            }
        }

        /// <summary>
        /// Swaps the local slot between team 0 and team 1, and any nonzero team becomes 0. It works
        /// only before the countdown and while the local gamer is not ready, because the team is
        /// locked once ready.
        /// </summary>
        private void ToggleTeam()
        {
            if (mHasStartedCountDown == false)
            {
                if (mGamer != null && mGamer.IsReady == false)
                {
                    int team = TStatics.sTeams[TStatics.sGamerIndex];
                    team = (team != 0) ? 0 : 1;

                    TStatics.sTeams[TStatics.sGamerIndex] = team;

                    // The change is broadcast so other machines update the same slot in their own
                    // sTeams.
                    mNetworkMessageHandler.BroadcastChangeTeam(TStatics.sGamerIndex, team);
                }
            }
        }

        /// <summary>
        /// Flips the local ready flag, but first shows a notice and returns when the session has
        /// one gamer or every gamer is on one team.
        /// </summary>
        private void ToggleReady()
        {

            NetworkSession session = mNetworkManager.Session;

            if (session != null)
            {
                if (session.AllGamers.Count == 1)
                {
                    PopNotification("Cannot start with 1 player");
                    return;
                }

                if (IsAllPlayerSameTeam() == true)
                {
                    PopNotification("Cannot start with 1 team");
                    return;
                }

                // Ready can only change while the session is in the Lobby state, which it leaves
                // once the host's StartCounting calls StartGame.
                if (session.SessionState == NetworkSessionState.Lobby && mGamer != null)
                {
                    mGamer.IsReady = !mGamer.IsReady;
                }
            }
        }

        /// <summary>
        /// Returns true when every occupied slot has the same team as the first occupied slot, and
        /// false when teams differ or no slot is occupied.
        /// </summary>
        private bool IsAllPlayerSameTeam()
        {
            int firstOccupiedSlot = -1;
            for (int loop = 0; loop < TStatics.sNetworkGamers.Length; loop++)
            {
                if (TStatics.sNetworkGamers[loop] != null)
                {
                    firstOccupiedSlot = loop;
                    break;
                }
            }

            if (firstOccupiedSlot >= 0)
            {
                // This loop runs over sTeams.Length but reads sNetworkGamers at the same index, so
                // the two arrays are expected to match slot by slot.
                for (int loop = 0; loop < TStatics.sTeams.Length; loop++)
                {
                    if (TStatics.sNetworkGamers[loop] != null)
                    {
                        if (TStatics.sTeams[loop] != TStatics.sTeams[firstOccupiedSlot]) return false;
                    }
                }

                return true;
            }
            else return false;
        }

        private void InviteFriends(PlayerIndex playerIndex)
        {
            // The invite guide opens only when no Guide screen is already showing, and any
            // exception it throws is ignored.
            if (!Guide.IsVisible)
            {
                try
                {
                    Guide.ShowGameInvite(playerIndex, null);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Builds an avatar from a random AvatarDescription.
        /// </summary>
        private TAvatarEntity CreateAvatar()
        {
            return CreateAvatar(AvatarDescription.CreateRandom());
        }

        private TAvatarEntity CreateAvatar(AvatarDescription description)
        {
            TBaseGame baseGame = BaseGame;
            TAvatarEntity avatarEntity = new TAvatarEntity(baseGame.Content, description, baseGame.LineManager);

            // The entity is attached to a new scene node with an empty name before it is set up as
            // a character.
            TSceneNode newSceneNode = new TSceneNode("");
            newSceneNode.AddEntity(avatarEntity);

            TCharacter.SetupAvatarEntity(avatarEntity);

            return avatarEntity;
        }


        /// <summary>
        /// Runs the start countdown. Once the countdown is running it counts down and posts
        /// messages, and any lost start condition cancels it; otherwise it starts counting as soon
        /// as all conditions hold.
        /// </summary>
        private void UpdateStartGame(float dt)
        {
            if (mHasStartedCountDown == true)
            {
                // Leaving these conditions (all ready, more than one gamer, two teams) stops the
                // countdown, and StopCounting can end a game the host already started.
                if (IsAllReady() == false || TStatics.GetNetworkGamerCount() <= 1 || IsAllPlayerSameTeam() == true)
                {
                    StopCounting();
                }
                else
                {
                    mCountDownTimer = mCountDownTimer - dt;

                    mDisplayCounter = mDisplayCounter - dt;
                    // Start game?
                    if (mCountDownTimer <= 0f) SetActiveGameState(new TMultiplayGameState(mGameWorld));
                    else if (mDisplayCounter <= 0f && (int)mCountDownTimer > 0)
                    {
                        THelper.ClearStringBuilder(mStringBuilder);
                        mStringBuilder.Append((int)mCountDownTimer);
                        if ((int)mCountDownTimer > 1)
                        {
                            mStringBuilder.Append(" seconds to start game");
                        }
                        else
                        {
                            mStringBuilder.Append(" second to start game");
                        }

                        mNetworkManager.DisplayMessageLogger.AddMessage(mStringBuilder.ToString());
                        mDisplayCounter = sDisplayInterval;
                    }
                }
            }
            else
            {
                // The countdown starts in the same frame the conditions hold, and the timer first
                // decreases on the next Update.
                if (IsAllReady() == true && TStatics.GetNetworkGamerCount() > 1 && IsAllPlayerSameTeam() == false)
                    StartCounting();
            }
        }

        /// <summary>
        /// Arms the countdown; only the host also moves the network session out of Lobby with
        /// StartGame.
        /// </summary>
        private void StartCounting()
        {
            mHasStartedCountDown = true;
            mCountDownTimer = sCountDownTime;
            mDisplayCounter = 0;

            if (mGamer != null)
            {
                if (mGamer.IsHost)
                {
                    if (mGamer.Session.SessionState == NetworkSessionState.Lobby) mGamer.Session.StartGame();
                }
            }
        }

        /// <summary>
        /// Clears the countdown flag, and the host returns a started session to the lobby with
        /// EndGame.
        /// </summary>
        private void StopCounting()
        {
            mHasStartedCountDown = false;

            if (mGamer != null)
            {
                if (mGamer.IsHost)
                {
                    if (mGamer.Session != null && mGamer.Session.SessionState != NetworkSessionState.Lobby) mGamer.Session.EndGame();
                }
            }
        }

        /// <summary>
        /// With no session this returns false, so the countdown cannot start.
        /// </summary>
        private bool IsAllReady()
        {
            NetworkSession session = mNetworkManager.Session;

            // Check all players are ready.
            return session != null && session.IsEveryoneReady;
        }

        /// <summary>
        /// If the controller in TStatics.sPlayerIndex is no longer signed in, the lobby leaves the
        /// network game and returns to the multiplayer menu.
        /// </summary>
        private void UpdateLogin()
        {
            if (THelper.IsControllerSignedIn(TStatics.sPlayerIndex) == false)
            {
                mNetworkManager.LeaveGame();

                SetActiveGameState(new TMultiplayMenuState(mGameWorld));
            }
        }

        /// <summary>
        /// Builds the GUI manager with the lobby skin and button rects, creates the notification
        /// and confirm-exit popups, and hooks their buttons.
        /// </summary>
        private void SetupGUI()
        {
            TBaseGame baseGame = BaseGame;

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

            Color focusColor = Color.Orange;
            mNotificationLayout = TGUIHelper.CreatePopupLayout(mGuiManager, ref focusColor);

            // The notification popup's only button closes all popups.
            TButton button = mNotificationLayout.GetButtonGroup(0).GetButton(0);
            button.PressEvent += OnOKButtonPressed;

            // Setup confirm exit
            mConfirmExitLayout = TGUIHelper.CreateConfirmExitLayout(mGuiManager, ref focusColor);
            int index = 0;
            // On the confirm-exit popup, the first button leaves the game and the second closes
            // the popup like OK.
            button = mConfirmExitLayout.GetButtonGroup(0).GetButton(index++);
            button.PressEvent += OnConfirmExitPressed;
            
            button = mConfirmExitLayout.GetButtonGroup(0).GetButton(index++);
            button.PressEvent += OnOKButtonPressed;
        }

        private void OnOKButtonPressed(TButton button, PlayerIndex playIndex)
        {
            mGuiManager.RemoveAllPopup();
        }

        private void OnConfirmExitPressed(TButton button, PlayerIndex playIndex)
        {
            // The network game is left before the state switches back to the menu.
            mNetworkManager.LeaveGame();

            SetActiveGameState(new TMultiplayMenuState(mGameWorld));
        }

        private void PopNotification(string message)
        {
            mGuiManager.AddPopupLayout(mNotificationLayout);

            // The text is centred on the layout; for example, a centre X of 640 and text 200
            // pixels wide place it at X 540.
            mNotificationLayout.SetText(0, message, 
                mNotificationLayout.Center.X - mGuiManager.Font.MeasureString(message).X/2);

            mNotificationLayout.Focus();
        }

        private void PopConfirmExit()
        {
            mGuiManager.AddPopupLayout(mConfirmExitLayout);

            mConfirmExitLayout.Focus();
        }


        #region Accessors

        /// <summary>
        /// Returns the index of the first empty slot in TStatics.sNetworkGamers, or 0 when every
        /// slot is filled.
        /// </summary>
        public int GetMinNetworkGamerIndex()
        {
            for (int loop = 0; loop < TStatics.sNetworkGamers.Length; loop++)
            {
                if (TStatics.sNetworkGamers[loop] == null)
                {
                    return loop;
                }
            }

            return 0;
        }

        /// <summary>
        /// Counts the occupied slots in TStatics.sNetworkGamers.
        /// </summary>
        public int GetGamerCount()
        {
            int gamerCount = 0;
            for (int loop = 0; loop < TStatics.sNetworkGamers.Length; loop++)
            {
                if (TStatics.sNetworkGamers[loop] != null) gamerCount++;
            }

            return gamerCount;
        }

        #endregion

        #region Network Events

        private void OnGamerJoined(object sender, GamerJoinedEventArgs e)
        {

            // GamerJoined is called when new PlayerA joins:
            // 1. All players will receive this message first.
            // 2. PlayerA receives this message twice.
            if (e.Gamer.IsLocal)
            {
                // mGamer is only set from a local join, which is what lets the team, ready and
                // host actions run.
                mGamer = e.Gamer;
                if (mGamer.IsHost)
                {

                    // The host fills property 0 with 0 only if no value is set yet, and always
                    // writes its own win rate into property 1.
                    if (!mGamer.Session.SessionProperties[0].HasValue)
                    {
                        mGamer.Session.SessionProperties[0] = 0;

                    }

                   
                    
                    int winRate = 0;

                    // Win rate uses the same truncated percentage as the slot display, with 0 when
                    // no matches have been played.
                    if (TMultiplayRecord.MultiplayRecord.MatchPlayed > 0)
                    {
                        winRate =
                            (int)(((float)TMultiplayRecord.MultiplayRecord.MatchWon) /
                            ((float)TMultiplayRecord.MultiplayRecord.MatchPlayed) * 100f);
                    }

                    mGamer.Session.SessionProperties[1] = winRate;

                }
            }

            // Find the local player
            NetworkGamer gamer = null;
            int gamerIndex = 0;
            // The loop does not break, so if several slots are local, the last one found becomes
            // the local slot.
            for (int loop = 0; loop < TStatics.sNetworkGamers.Length; loop++)
            {
                if (TStatics.sNetworkGamers[loop] != null &&
                    TStatics.sNetworkGamers[loop].IsLocal == true)
                {
                    gamer = TStatics.sNetworkGamers[loop];
                    gamerIndex = loop;
                }
            }

            if (gamer != null)
            {
                // The local slot index is stored globally, and the saved record is copied into
                // that slot before it is broadcast.
                TStatics.sGamerIndex = gamerIndex;
                TStatics.sMultiplayRecord[gamerIndex].MatchPlayed = 
                    TMultiplayRecord.MultiplayRecord.MatchPlayed;

                TStatics.sMultiplayRecord[gamerIndex].MatchWon =
                    TMultiplayRecord.MultiplayRecord.MatchWon;

                mNetworkMessageHandler.BroadcastGameInfo(gamerIndex);
            }


            string gamerTag;

            // Ranking refresh failures are ignored, and the ranking data is broadcast either way.
            try
            {
                gamerTag = TMultiplayRecord.MultiplayRecord.Gamertag;
                if (gamerTag != null)
                {
                    TMultiplayRecord.MultiplayRecord.UpdateRankingData(gamerTag);
                }
            }
            catch (Exception)
            {

            }

            mNetworkMessageHandler.BroadcastRankingData();
        }

        /// <summary>
        /// Any end of the session sends the player back to the multiplayer menu.
        /// </summary>
        private void OnSessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            // If failed, session will get close, back to MultiplayMenuState and try again!
            SetActiveGameState(new TMultiplayMenuState(mGameWorld));
        }
        #endregion

    }
}
