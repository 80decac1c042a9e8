/*
 * Runs the multiplayer menu screen. On entry it loads textures, builds a five-button menu and
 * three popup layouts, and hooks completion events on a network manager that is shared through
 * BaseGame. Each frame it keeps the player signed in, loads that player's record from storage once
 * per sign-in, and sends input either to the ranking display or to the GUI and session selector.
 * The Host, Find and Join buttons start asynchronous network calls. Their completion callbacks
 * clear the popups and then either switch to the lobby state or show a notification. OnExit
 * unhooks those callbacks, because the network manager stays alive on BaseGame after this state is
 * gone.
 */
#region Using directive
using System;
using System.Text;
using System.Globalization;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

using Burst.Game;
using Burst.GUI;
using Burst.System;
using Burst.Network;
using SnowWar.Game;
using SnowWar.GameState;
#endregion

namespace SnowWar.GameState {
    internal class TMultiplayMenuState : TGameState {
        #region Declaration
        SpriteFont mFont;
        Texture2D mSkin;
        Texture2D mTitleSkin;
        Texture2D mBackground;
        TGUIManager mGuiManager;
        TGUILayout mMainLayout;
        TBlendButtonGroup mBlendButtonGroup;

        TButton mJoinGameButton;
        TGUILayout mPopupMessageLayout;
        TGUILayout mNotificationLayout;
        TGUILayout mConfirmSelectLayout;

        TRecordDisplayer mRecordDisplayer;
        TSnowEffector mSnowEffector;
        TRingEffector mRingEffector;
        
        /// <summary>
        /// Passed unchanged to both HostGame and FindGame, so hosting and searching always use the
        /// same session type.
        /// </summary>
        NetworkSessionType mSessionType = NetworkSessionType.PlayerMatch;
        TGameWorld mGameWorld;

        TNetworkManager mNetworkManager;
        TSessionSelector mSessionSelector;

        /// <summary>
        /// The order matters: SetupGUI attaches handlers by position, treats index 2 as the Join
        /// Game button, and sizes the menu background from Length.
        /// </summary>
        static string[] sButtonNames = new string[] {
            "Host Game", "Find Game", "Join Game", "Ranking", "Back"
        };
        /// <summary>
        /// Reset when the player is found signed out, so the record is reloaded after the next
        /// sign-in. It stays false after a failed load, so the load is retried on the next frame.
        /// </summary>
        bool mHasLoadedRecord = false;
        #endregion

        #region Public Methods
        public TMultiplayMenuState(TGameWorld gameWorld) {
            mGameWorld = gameWorld;
        }
        #endregion

        #region State Methods
        /// <summary>
        /// SetupGUI must run before the session selector is built because the selector receives
        /// mGuiManager. SetupNetwork must also run first because the selector receives
        /// mNetworkManager.
        /// </summary>
        public override void OnEnter(TGameStateManager gameStateManager) {
            base.OnEnter(gameStateManager);

            ContentManager content = BaseGame.Content;

            //Load spirte font
            mFont = content.Load<SpriteFont>("Arial");
            mSkin = content.Load<Texture2D>(@"Texture/AvatarSnowWar_GUI_export");
            mTitleSkin = content.Load<Texture2D>(@"Texture/ASW_GUI_titles");
            mBackground = content.Load<Texture2D>(@"Texture/ASW_GUI_Bkgd");

            mSnowEffector = new TSnowEffector(BaseGame);
            mSnowEffector.SetRandomSnowType();
            mSnowEffector.PromptSnow();
            mRingEffector = new TRingEffector(content.Load<Texture2D>("Texture/ring"));

            SetupGUI();

            SetupNetwork();
            mSessionSelector = new TSessionSelector(
                mNetworkManager, content, TStatics.sPlayerIndex, mGuiManager);
            mRecordDisplayer = new TRecordDisplayer(
                mSkin, mFont, new Vector2(400, 800), new Vector2(400, 150));
        }

        public override void OnExit() {
            base.OnExit();
            // The network manager outlives this state on BaseGame, so without this unhook its end
            // events would keep calling handlers of a state that is no longer active.
            UnHookNetworkEvents();
        }

        public override void Update(float dt) {
            base.Update(dt);

            // Checked every frame. The Guide.IsVisible guard stops the sign-in panel from being
            // reopened while it is already showing.
            if (!THelper.IsControllerSignedIn(TStatics.sPlayerIndex)) {
                if (!Guide.IsVisible) {
                    Guide.ShowSignIn(1, true);
                    mHasLoadedRecord = false;
                }
            }
            else {
                if (!mHasLoadedRecord) {
                    // Without a storage device the record cannot be loaded, so the player is
                    // prompted for one and the load is tried again on later frames.
                    if (BaseGame.StorageDeviceManager.Device != null) {
                        try {
                            string tag = Gamer.SignedInGamers[TStatics.sPlayerIndex].Gamertag;
                            TMultiplayRecord.Load(
                                BaseGame.StorageDeviceManager.Device, tag);
                            mHasLoadedRecord = true;
                        }
                        catch (Exception) {
                            mHasLoadedRecord = false;
                        }
                    }
                    else {
                        BaseGame.StorageDeviceManager.PromptForDevice();
                    }
                }
            }

            if (CanInput()) {
                // While the ranking display is active it takes all input, and neither the menu
                // buttons nor the session selector are updated.
                if (mRecordDisplayer.IsActive) {
                    mRecordDisplayer.Update(dt, BaseGame.InputManager, TStatics.sPlayerIndex);
                }
                else {
                    mGuiManager.Update(dt);
                    if (mSessionSelector.IsActive) {
                        mSessionSelector.Update(BaseGame.InputManager, dt);
                    }
                }
                ProcessInput(dt);
            }

            mSnowEffector.Update(dt);
            mRingEffector.Update(dt);
        }

        public override void Draw(float dt) {
            base.Draw(dt);
        }

        public override void DrawInterface(float dt) {
            base.DrawInterface(dt);

            SpriteBatch spriteBatch = BaseGame.SpriteBatch;
            // The background is drawn first so the ring effect and title appear over it. The logo,
            // record panel and session list go in a second batch on top.
            spriteBatch.Begin();
            spriteBatch.Draw(mBackground, Vector2.Zero, Color.White);
            mRingEffector.Draw(spriteBatch);
            TGUIHelper.DrawImageCentered(spriteBatch, mTitleSkin, 72, ref TRects.sRect[(int)TRects.TRectType.MultiplayTitle], Color.White);
            spriteBatch.End();
            spriteBatch.Begin();
            spriteBatch.Draw(mSkin, new Vector2(128, 590), TRects.sRect[(int)TRects.TRectType.Logo], Color.White);
            
            DrawRecord(spriteBatch);
            mSessionSelector.Draw(spriteBatch);
            if (mSessionSelector.IsActive) {
                mSessionSelector.DrawFocus(spriteBatch);
            }
            if (mRecordDisplayer.IsActive) {
                mRecordDisplayer.Draw(spriteBatch, dt);
            }
            spriteBatch.End();
            // Snow is drawn after the sprite batch ends, over the record panel. The GUI and its
            // popups are drawn last so they stay on top of everything.
            mSnowEffector.Draw();
            //Work as GUI final
            mGuiManager.Draw(dt);
            mGuiManager.DrawPopup(dt);
        }
        #endregion

        #region GUI Method
        private void SetupGUI() {
            TBaseGame game = BaseGame;
            mGuiManager = new TGUIManager(game);
            mGuiManager.LoadFont(game.Content.Load<SpriteFont>("GUI"));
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

            Point playButtonLocation = new Point(128, 1000);
            TBlendButtonGroup buttonGroup = new TBlendButtonGroup(mGuiManager, playButtonLocation);
            mMainLayout.AddButtonGroup(buttonGroup);

            // The backdrop is 235 pixels wide and starts 20 pixels left and 9 pixels above the
            // first button. Its height is 5 buttons × 38 + 18 = 208 pixels.
            buttonGroup.AddBackgroundImage(new TBackgroundImage(
                TRects.sRect[(int)TRects.TRectType.SemiWhite], new Rectangle(
                    playButtonLocation.X - 20, playButtonLocation.Y - 9, 235, 
                    sButtonNames.Length * (40 - 2) + 18), Color.Black));

            buttonGroup.EndPoint = new Point(128, 170);
            buttonGroup.SetSrcRect(TRects.TRectType.MiddleButton.ToString());
            buttonGroup.SetFocusedSrcRect(TRects.TRectType.FocusedMiddleButton.ToString());
            buttonGroup.ButtonMargin = new Point(0, 3);
            buttonGroup.StartAlpha = 0.0f;
            buttonGroup.EndAlpha = 1.0f;
            buttonGroup.CanMoveToNextGroupByOppoDirection = false;
            buttonGroup.CreateButtons(sButtonNames);
            buttonGroup.PositionBlendSpeed = 2000;

            mBlendButtonGroup = buttonGroup;
            mBlendButtonGroup.Activate();

            // Join Game stays disabled until OnFindGameEnded reports at least one session.
            mJoinGameButton = buttonGroup.GetButton(2);
            mJoinGameButton.IsEnabled = false;

            // Handlers are bound in the same order as sButtonNames, so reordering that array
            // requires reordering these lines.
            int index = 0;
            buttonGroup.GetButton(index++).PressEvent += OnHostGamePressed;
            buttonGroup.GetButton(index++).PressEvent += OnFindGamePressed;
            buttonGroup.GetButton(index++).PressEvent += OnJoinGamePressed;
            buttonGroup.GetButton(index++).PressEvent += OnRankingPressed;
            buttonGroup.GetButton(index++).PressEvent += OnBackPressed;

            mGuiManager.GUILayout = mMainLayout;
            mMainLayout.Focus();

            Color popColor = Color.Orange;
            // Its button groups are removed, so this popup has no button and disappears only when
            // a network callback calls RemoveAllPopup.
            mPopupMessageLayout = TGUIHelper.CreatePopupLayout(mGuiManager, ref popColor);
            mPopupMessageLayout.ClearButtonGroups();

            // Unlike the message popup, this one keeps its default button, and pressing it
            // dismisses every popup.
            mNotificationLayout = TGUIHelper.CreatePopupLayout(mGuiManager, ref popColor);
            TButton notificationButton = mNotificationLayout.GetButtonGroup(0).GetButton(0);
            notificationButton.PressEvent += OnNotificationPressed;

            // The default buttons are replaced by a horizontal Join/Back pair placed at (543,360).
            mConfirmSelectLayout = TGUIHelper.CreatePopupLayout(mGuiManager, ref popColor);
            mConfirmSelectLayout.ClearButtonGroups();

            Point confirmButtonLocation = new Point(543, 360);
            TBlendButtonGroup confirmButtonGroup = new TBlendButtonGroup(mGuiManager, confirmButtonLocation);
            confirmButtonGroup.ButtonDirection = TButtonDirection.Horizontal;
            confirmButtonGroup.StartAlpha = 0.0f;
            confirmButtonGroup.EndAlpha = 1.0f;
            confirmButtonGroup.SetSrcRect(TRects.TRectType.MiddleButton.ToString());
            confirmButtonGroup.SetFocusedSrcRect(TRects.TRectType.FocusedMiddleButton.ToString());
            confirmButtonGroup.ButtonMargin = new Point(0, 3);
            confirmButtonGroup.EndPoint = confirmButtonLocation;

            mConfirmSelectLayout.AddButtonGroup(confirmButtonGroup);
            confirmButtonGroup.AddButton("Join");
            confirmButtonGroup.AddButton("Back");
            index = 0;
            confirmButtonGroup.GetButton(index++).PressEvent += OnConfirmJoinPressed;
            confirmButtonGroup.GetButton(index++).PressEvent += OnCancelJoinPressed;
        }

        void OnHostGamePressed(TButton button, PlayerIndex playIndex) {
            // Presses from any controller other than the configured player index are ignored, in
            // this handler and in the other network handlers.
            if (playIndex == TStatics.sPlayerIndex) {
                if (THelper.IsControllerSignedIn(playIndex)) {
                    // The signed-in gamer for the configured index is passed as the only local
                    // gamer of the hosted session.
                    SignedInGamer[] signedInGamer = {Gamer.SignedInGamers[playIndex]};
                    mNetworkManager.HostGame(mSessionType, signedInGamer);
                    PopMessage("Hosting Game");
                }
                else {
                    if (!Guide.IsVisible) {
                        Guide.ShowSignIn(1, true);
                    }
                }
            }
        }

        void OnFindGamePressed(TButton button, PlayerIndex playIndex) {
            if (playIndex == TStatics.sPlayerIndex) {
                if (THelper.IsControllerSignedIn(playIndex)) {
                    mNetworkManager.FindGame(mSessionType);
                    PopMessage("Finding Game");
                }
                else {
                    if (!Guide.IsVisible) {
                        Guide.ShowSignIn(1, true);
                    }
                }
            }
        }

        void OnJoinGamePressed(TButton button, PlayerIndex playIndex) {
            if (playIndex == TStatics.sPlayerIndex) {
                if (THelper.IsControllerSignedIn(playIndex)) {
                    // The first press opens the session selector. A second press while the
                    // selector is open resets the button's pressed state and asks to confirm the
                    // highlighted session.
                    if (mSessionSelector.IsActive) {
                        button.IsPressed = false;
                        PopSelectGame(mSessionSelector.SelectedIndex);
                    }
                    else {
                        mSessionSelector.Activate();
                        // The flag is set while the selector is open and again when the confirm
                        // popup closes. PopSelectGame clears it while the confirm popup is
                        // showing.
                        mGuiManager.mIsDisableVerticalFocusMove = true;
                    }
                }
                else {
                    if (!Guide.IsVisible) {
                        Guide.ShowSignIn(1, true);
                    }
                }
            }
        }

        void OnRankingPressed(TButton button, PlayerIndex playIndex) {
            // Once the record displayer is active, Update routes input only to it.
            mRecordDisplayer.Activate();
        }

        void OnBackPressed(TButton button, PlayerIndex playIndex) {
            SetActiveGameState(new TTitleState());
        }

        private void OnNotificationPressed(TButton button, PlayerIndex playIndex) {
            mGuiManager.RemoveAllPopup();
        }

        void OnConfirmJoinPressed(TButton button, PlayerIndex playIndex) {
            mGuiManager.RemoveAllPopup();
            mGuiManager.mIsDisableVerticalFocusMove = true;
            // Bounds are checked again before joining because AvailableSessions is set to null on
            // entry and is filled only after a search.
            if (mNetworkManager.AvailableSessions != null && 
                mSessionSelector.SelectedIndex < mNetworkManager.AvailableSessionCount) {
                mNetworkManager.JoinGame(mSessionSelector.SelectedIndex);
            }
            PopMessage("Joining Game");
        }

        void OnCancelJoinPressed(TButton button, PlayerIndex playIndex) {
            mGuiManager.RemoveAllPopup();
            mGuiManager.mIsDisableVerticalFocusMove = true;
        }

        private void PopMessage(string message) {
            mGuiManager.AddPopupLayout(mPopupMessageLayout);
            // The text is centered horizontally: for a layout center of 640 and a measured width
            // of 200, it starts at x = 540.
            mPopupMessageLayout.SetText(0, message, mPopupMessageLayout.Center.X - mGuiManager.Font.MeasureString(message).X / 2);
        }

        private void PopNotification(string message) {
            mGuiManager.AddPopupLayout(mNotificationLayout);
            mNotificationLayout.SetText(0, message, mNotificationLayout.Center.X - mGuiManager.Font.MeasureString(message).X / 2);
            mNotificationLayout.Focus();
        }

        private void PopSelectGame(int index) {
            // Nothing is shown when there is no session list or the index is past its end.
            if (mNetworkManager.AvailableSessions != null &&
                index < mNetworkManager.AvailableSessionCount) {
                mGuiManager.AddPopupLayout(mConfirmSelectLayout);
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("Selected Game: ");
                // The index is zero-based, so the first session is displayed as "Selected Game:
                // 1".
                stringBuilder.Append(index + 1);

                string message = stringBuilder.ToString();

                // Text slot 1 holds the selected-game line and slot 0 holds the host line.
                mConfirmSelectLayout.SetText(1, message, mConfirmSelectLayout.Center.X - mGuiManager.Font.MeasureString(message).X / 2);

                THelper.ClearStringBuilder(stringBuilder);
                stringBuilder.Append("Host: ");
                stringBuilder.Append(mNetworkManager.AvailableSessions[index].HostGamertag);

                message = stringBuilder.ToString();

                mConfirmSelectLayout.SetText(0, message, mConfirmSelectLayout.Center.X - mGuiManager.Font.MeasureString(message).X / 2);
                mConfirmSelectLayout.Focus();

                mGuiManager.mIsDisableVerticalFocusMove = false;
            }
        }

        #endregion

        #region Network
        void SetupNetwork() {

            // An existing manager is reused so that state held on BaseGame carries across game
            // states. Otherwise a new one is created and stored there for later states.
            if (BaseGame.NetworkManager != null) {
                mNetworkManager = BaseGame.NetworkManager;
            }
            else {
                mNetworkManager = new TNetworkManager();
                BaseGame.NetworkManager = mNetworkManager;
            }

            // Sessions created or searched for from this menu allow up to 4 gamers.
            mNetworkManager.MaxGamer = 4;

            //Hook network events
            mNetworkManager.HostGameEndEvent += OnHostGameEnded;
            mNetworkManager.FindGameEndEvent += OnFindGameEnded;
            mNetworkManager.JoinGameEndEvent += OnJoinGameEnded;

            // Entering the menu, for example when returning from the lobby, leaves any current
            // session.
            if (mNetworkManager.Session != null) {
                mNetworkManager.LeaveGame();
            }
            mNetworkManager.DisplayMessageLogger.ClearMessages();

            // Per-match multiplayer data and every avatar slot are cleared so nothing from a
            // previous match carries into the next one.
            TStatics.ClearNetworkMultiplayData();
            //Clear Avatar
            for (int i = 0; i < TStatics.sAvatarEntities.Length; i++) {
                if (TStatics.sAvatarEntities[i] != null) {
                    TStatics.sAvatarEntities[i] = null;
                }
            }

            // Clearing the list makes PopSelectGame and OnConfirmJoinPressed ignore any results
            // from an earlier search until a new one completes.
            mNetworkManager.AvailableSessions = null;
        }

        void UnHookNetworkEvents() {
            //UnHook network events
            mNetworkManager.HostGameEndEvent -= OnHostGameEnded;
            mNetworkManager.FindGameEndEvent -= OnFindGameEnded;
            mNetworkManager.JoinGameEndEvent -= OnJoinGameEnded;
        }

        /// <summary>
        /// A non-null Session after the asynchronous host call means hosting succeeded.
        /// Join-in-progress is turned off before moving to the lobby.
        /// </summary>
        private void OnHostGameEnded(IAsyncResult ar) {
            mGuiManager.RemoveAllPopup();
            if (mNetworkManager.Session != null) {
                mNetworkManager.Session.AllowJoinInProgress = false;
                SetActiveGameState(new TMultiplayLobbyState(mGameWorld));
            }
            else {
                PopNotification("Host Game Failed");
            }
        }

        private void OnFindGameEnded(IAsyncResult ar) {
            mGuiManager.RemoveAllPopup();
            // For example, a count of 0 shows "No Game Found" and disables Join, 1 shows "1 Game
            // Found", and 3 shows "3 Games Found" using invariant digits.
            int count = mNetworkManager.AvailableSessionCount;
            if (count == 0) {
                PopNotification("No Game Found");
                mJoinGameButton.IsEnabled = false;
            }
            else {
                mJoinGameButton.IsEnabled = true;
                if (count == 1) {
                    PopNotification("1 Game Found");
                }
                else {
                    PopNotification(count.ToString(
                        CultureInfo.InvariantCulture.NumberFormat) + " Games Found");
                }
            }
        }

        /// <summary>
        /// A null Session after the join attempt is reported as "Game Room Closed".
        /// </summary>
        private void OnJoinGameEnded(IAsyncResult ar) {
            mGuiManager.RemoveAllPopup();
            if (mNetworkManager.Session != null) {
                SetActiveGameState(new TMultiplayLobbyState(mGameWorld));
            }
            else {
                PopNotification("Game Room Closed");
            }
        }
        #endregion

        #region Input Methods
        private void ProcessInput(float dt) {
            TInputManager im = BaseGame.InputManager;
            ProcessKeyboardInput(im, dt);
            ProcessGamepadInput(im, dt);
        }

        private void ProcessKeyboardInput(TInputManager inputManager, float dt) {
        }

        private void ProcessGamepadInput(TInputManager inputManager, float dt) {
        }
        #endregion

        #region Display Methods
        private void UpdateGUI(float dt) {
        }

        private void DrawRecord(SpriteBatch sb) {
            // The black panel is 235 by 170 pixels with its top-left corner at (108, 400).
            Vector2 location = new Vector2(128 - 20, 850 - 450);
            Color c = Color.Orange;
            StringBuilder stringBuilder = new StringBuilder();
            sb.Draw(mSkin, new Rectangle((int)location.X, (int)location.Y, 235, 170), TRects.sRect[(int)TRects.TRectType.Black], Color.Black);

            location.X = 128 + THelper.HalfInt(107.0f);
            location.Y += THelper.HalfInt(10);
            TGUIHelper.DrawTextCentered(sb, mFont, "Record", location, ref c, 1.0f, 0.8f);

            location.X = 128 + 20;
            float outline = 1.0f;
            float scale = 0.7f;
            c = Color.Aqua;
            // Each row advances 30 pixels for its aqua label and then 25 pixels for its white
            // value.
            location.Y += 30;
            TGUIManager.DrawStringWithOutline(sb, mFont, "Match Won", ref location, c, outline, scale);
            c = Color.White;
            stringBuilder.Append(TMultiplayRecord.MultiplayRecord.MatchWon);
            location.Y += 25;
            TGUIManager.DrawStringWithOutline(sb, mFont, stringBuilder.ToString(), ref location, c, outline, scale);

            c = Color.Aqua;
            location.Y += 30;
            TGUIManager.DrawStringWithOutline(sb, mFont, "Win Rate", ref location, c, outline, scale);
            location.Y += 25;
            c = Color.White;

            // Integer division truncates the percentage: 2 wins in 3 matches gives 200 / 3 = 66%.
            // With no matches played the rate stays 0 and no division happens.
            int rate = 0;
            if (TMultiplayRecord.MultiplayRecord.MatchPlayed > 0) {
                rate = (TMultiplayRecord.MultiplayRecord.MatchWon * 100) /
                    TMultiplayRecord.MultiplayRecord.MatchPlayed;
            }
            THelper.ClearStringBuilder(stringBuilder);
            stringBuilder.Append(rate);
            stringBuilder.Append("%");
            TGUIManager.DrawStringWithOutline(sb, mFont, stringBuilder.ToString(), ref location, c, outline, scale);
        }
        #endregion
    }
}
