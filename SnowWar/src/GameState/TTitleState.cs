/*
 * Runs the title screen: on entry it loads a font and textures, shows a loading image, builds a
 * two-level button menu and starts a snowy 3D scene behind it. Update sends input either to the
 * sliding credits panel or to the menu and its options popup, and keeps trying to load save data
 * until a storage device exists, then applies the saved audio settings and starts the title music.
 * DrawInterface layers the animated logos, the text for the focused button, the menu, popups,
 * credits, a trial-mode purchase prompt and a scrolling banner over several SpriteBatch passes.
 * Most menu handlers store the pressing controller in TStatics before switching to another game
 * state.
 */
using System;
using System.Net;
using System.Text;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using Burst;
using Burst.Audio;
using Burst.Game;
using Burst.GUI;
using Burst.Scene;
using Burst.System;
using SnowWar.Game;

namespace SnowWar.GameState
{
    /// <summary>
    /// Title game state. OnEnter must run before Update or the draw methods, because every field
    /// they use is created there.
    /// </summary>
    public class TTitleState : TGameState
    {
        #region Field

        /// <summary>
        /// Labels for the main menu buttons. SetupGUI hooks up the press handlers by position, so
        /// this order must match the order of the handler lines there.
        /// </summary>
        private static string[] sMainMenuButtonNames = new string[] { "Game", "Screensaver", 
            "Ranking", "Unlocked Items", "Option", "Credits", "Exit",
                "Secret"
        };
        /// <summary>
        /// Labels for the submenu shown after "Game" is pressed. Its handlers are also hooked up by
        /// position in SetupGUI.
        /// </summary>
        private static string[] sGameSubMenuButtonNames = new string[] { "Arcade", 
            "LIVE Multiplay", "Versus", "Survival" };

        /// <summary>
        /// Indexed by each button's UserIndex3. SetupGUI numbers the submenu buttons 0 to 3 first
        /// and the main menu buttons 4 to 11 after them, so entries 0 to 3 describe Arcade through
        /// Survival and entries 4 to 11 describe Game through Secret. Adding a button means adding
        /// its text at the matching position.
        /// </summary>
        private static string[] sButtonDescriptions = new string[]{
            "Play a set of 7 games to enter score ranking \nItems can be unlocked between levels",
            "Play with other players on LIVE!",
            "Play with CPU/Player combinations \nSupport up to 4 players",
            "How long can you stand under the \nvigorous attacks of computer players?",
            "Play snowball fight in 4 different game modes: \nArcade, LIVE Multiplay, Versus, Survival",
            "Customize the screen with settings including \nmusic, camera and visual effects",
            "Check out the great players in the ranking list!",
            "Record of unlocked items",
            "Customize game settings including \nCOM level, music and view how to play",
            "Know more about the developers",
            "Thanks for playing! Have a nice day!",
            "???",
        };

        private SpriteFont mFont;
        private Texture2D mSkin, mTitleSkin, mBackground, mLogoSkin, mLogoTexture;

        /// <summary>
        /// Owns the main layout and any popup layouts. It is updated in UpdateGUI and drawn in
        /// DrawInterface.
        /// </summary>
        private TGUIManager mGuiManager;
        private TGUILayout mMainLayout;
        /// <summary>
        /// True while the Game submenu has focus. UpdateGUI uses it to send a cancel action back to
        /// the main menu.
        /// </summary>
        private bool mIsInSubMenu;
        private TBlendButtonGroup mGameButtonGroup;

        private TGameWorld mGameWorld;
        private TTargetCamera mCamera;

        /// <summary>
        /// Black box behind the description text, and the position of that text. Both are set once
        /// in SetupDescription.
        /// </summary>
        private Rectangle mDescriptionDestRect;
        private Vector2 mTextLeftTop;
        /// <summary>
        /// Fades the description text from 0 to 1 over one second. It restarts at 0 whenever the
        /// focused button changes.
        /// </summary>
        private float mTextAlphaTimer;
        /// <summary>
        /// UserIndex3 of the button whose description is shown. It starts at 0, the Arcade text,
        /// until a focused button reports another index.
        /// </summary>
        private int mDescriptionIndex;

        private TPauseMenu mPauseMenu;
        /// <summary>
        /// The button that opened the options. It is kept so its pressed state can be cleared once
        /// the options popup has faded out.
        /// </summary>
        private TButton mOptionButton;

        /// <summary>
        /// Current screen positions of the three logo pieces. UpdateTitle moves them toward
        /// mTargetTitlePositions.
        /// </summary>
        private Vector2[] mTitlePositions;
        /// <summary>
        /// Draw origins for the logo sprites. Index 0 serves both the snowball logo and its
        /// additive glow, index 1 the fight logo and index 2 the avatar wave.
        /// </summary>
        private static Vector2[] sTitleCenters = new Vector2[]{ 
            new Vector2(222.5f, 128.5f), new Vector2(106.0f, 55.0f), new Vector2(60.5f, 36.5f),
        new Vector2(222.5f,116.0f)};
        private Vector2[] mTargetTitlePositions;
        /// <summary>
        /// Set once every logo coordinate has reached its target. After that, the pulsing effects
        /// driven by mTitleBlendingTimer begin.
        /// </summary>
        private bool mIsTitleBlendingEnded;
        private float mTitleBlendingTimer;

        /// <summary>
        /// Credits state: whether the panel is shown, whether its slide has finished, and whether
        /// it is sliding in (true) or out (false).
        /// </summary>
        private bool mIsShowingCredits;
        private bool mIsBlendingEnded;
        private bool mIsBlendingForward;
        private Vector2 mCreditsLeftTop;
        /// <summary>
        /// Entry 0 is the hidden top-left of the credits panel, below the screen at y 800. Entry 1
        /// is its shown top-left at y 210.
        /// </summary>
        private Vector2[] mCreditsTargetLeftTops;
        private static string[] sGameNames = new string[] { "Altar of\n  Gems", "Bowling X", "Gamerbots:\nThird Robot\n  Shooting" };

        /// <summary>
        /// Drives the pulsing alpha of the trial-mode purchase prompt. It only advances while the
        /// game is in trial mode.
        /// </summary>
        private float mTrialModeTimer;

        /// <summary>
        /// The banner text starts at x 1280, past the right edge, and scrolls left.
        /// </summary>
        private Vector2 mRunningTextLeftTop = new Vector2(1280, 612.0f);
        private string mRunningText = "Win a free copy of next Jalrevel Games' Online Multiplayer Avatar Game! Record your best record by photo in Survival Mode (the screen of counting total score with your Avatar) and upload/share the photo on our Facebook page (Please find the link in Credits) on or before 31 December 2009. The top 5 players will win the free copies and the result will be announced in Jalrevel Games' Blog/Facebook page in the first week of January 2010. Start playing Survival Mode now!";
        /// <summary>
        /// Negative pixel width of the banner text, measured in OnEnter. Once the text's left edge
        /// passes this value, all of the text is off screen.
        /// </summary>
        private float mMinRunningTextX;
        #endregion

        #region Constructor
        public TTitleState()
        {
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Builds the menu from two TBlendButtonGroups on one layout. The Game submenu is added
        /// first, so it is group 0, and the main menu is group 1. UpdateGUI depends on that order.
        /// mSkin and mFont must already be loaded.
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

            mMainLayout = new TGUILayout(mGuiManager);
            // Runs across both groups, so UserIndex3 ends up unique across the whole menu and can
            // index sButtonDescriptions.
            int index = 0;
            {//Game
                Point startPoint = new Point(155, 290);
                TBlendButtonGroup group = new TBlendButtonGroup(mGuiManager, startPoint);
                mMainLayout.AddButtonGroup(group);
                int buttonCount = sGameSubMenuButtonNames.Length;
                // Black backing sized to the button count. For 4 buttons the rectangle is at (135,
                // 281) with size 236 by 176.
                group.AddBackgroundImage(new TBackgroundImage(TRects.sRect[(int)TRects.TRectType.White], new Rectangle(startPoint.X - 20, startPoint.Y - 9, 236, buttonCount * 44), Color.Black));
                // With StartAlpha 0 and EndAlpha 1, the group fades in while it moves from
                // startPoint toward EndPoint.
                group.EndPoint = new Point(370, 290);

                group.SetSrcRect(TRects.TRectType.MiddleButton.ToString());
                group.SetFocusedSrcRect(TRects.TRectType.FocusedMiddleButton.ToString());
                group.ButtonMargin = new Point(0, 3);
                group.StartAlpha = 0.0f;
                group.EndAlpha = 1.0f;
                group.CanMoveToNextGroupByOppoDirection = false;

                group.CreateButtons(TTitleState.sGameSubMenuButtonNames);
                mGameButtonGroup = group;
                // Stays hidden until OnGamePressed shows it and moves focus to it.
                group.IsVisible = false;
                int subMenuIndex = 0;
                // The handlers follow the order of sGameSubMenuButtonNames: Arcade, LIVE
                // Multiplay, Versus, Survival.
                group.GetButton(subMenuIndex++).PressEvent += this.OnArcadePressed;
                group.GetButton(subMenuIndex++).PressEvent += this.OnLiveMultiPlayPressed;
                group.GetButton(subMenuIndex++).PressEvent += this.OnVersusPressed;
                group.GetButton(subMenuIndex++).PressEvent += this.OnSurvivalPressed;

                for (int i = 0; i < group.ButtonCount; i++)
                {
                    group.GetButton(i).UserIndex3 = index++;
                }
            }
            {//Main Menu
                // Starts off the left edge at x -250 and slides to (125, 252). With 8 buttons the
                // backing is 8 * 40 + 20 = 340 pixels tall.
                Point startPoint = new Point(-250, 263);
                TBlendButtonGroup group = new TBlendButtonGroup(mGuiManager, startPoint);
                mMainLayout.AddButtonGroup(group);
                int buttonCount = sMainMenuButtonNames.Length;
                group.AddBackgroundImage(new TBackgroundImage(TRects.sRect[(int)TRects.TRectType.White], new Rectangle(startPoint.X - 25, startPoint.Y - 11, 245, buttonCount * 40 + 20), Color.Black));
                group.EndPoint = new Point(125, 252);

                group.SetSrcRect(TRects.TRectType.MiddleButton.ToString());
                group.SetFocusedSrcRect(TRects.TRectType.FocusedMiddleButton.ToString());
                group.ButtonMargin = new Point(0, 5);
                group.StartAlpha = 0.0f;
                group.EndAlpha = 1.0f;
                group.CanMoveToNextGroupByOppoDirection = false;
                group.CreateButtons(TTitleState.sMainMenuButtonNames);
                int subMenuIndex = 0;
                // The handlers follow the order of sMainMenuButtonNames, one per label.
                group.GetButton(subMenuIndex++).PressEvent += this.OnGamePressed;
                group.GetButton(subMenuIndex++).PressEvent += this.OnScreenSaverPressed;
                group.GetButton(subMenuIndex++).PressEvent += this.OnRankingPressed;
                group.GetButton(subMenuIndex++).PressEvent += this.OnItemUnlockedPressed;
                group.GetButton(subMenuIndex++).PressEvent += this.OnOptionPressed;
                group.GetButton(subMenuIndex++).PressEvent += this.OnCreditPressed;
                group.GetButton(subMenuIndex++).PressEvent += this.OnExitPressed;
                group.GetButton(subMenuIndex++).PressEvent += this.OnSecretPressed;
                // The main menu takes the initial focus. The submenu only gains focus through
                // OnGamePressed.
                mMainLayout.FocusGroup(group, false);
                for (int i = 0; i < group.ButtonCount; i++)
                {
                    group.GetButton(i).UserIndex3 = index++;
                }
            }
            mGuiManager.GUILayout = mMainLayout;

            // The options popup. Its back-to-title button is redirected to close the popup through
            // ToggleOption instead of leaving the state.
            mPauseMenu = new TPauseMenu(baseGame, mGuiManager,
                this, mFont, true);
            TButton button = mPauseMenu.GetBackToTitleButton();
            button.PressEvent += OnExitOptionPressed;
        }

        /// <summary>
        /// Opens the Game submenu by making it visible and moving focus to it. mIsInSubMenu lets a
        /// cancel return focus to the main menu.
        /// </summary>
        private void OnGamePressed(TButton button, PlayerIndex playIndex)
        {
            mIsInSubMenu = true;
            mMainLayout.FocusGroup(mGameButtonGroup, false);
            mGameButtonGroup.IsVisible = true;
        }
        private void OnScreenSaverPressed(TButton button, PlayerIndex playIndex)
        {
            TStatics.sPlayerIndex = playIndex;
            SetActiveGameState(new TScreenSaverState(mGameWorld));
        }
        private void OnRankingPressed(TButton button, PlayerIndex playIndex)
        {
            TStatics.sPlayerIndex = playIndex;
            SetActiveGameState(new THighestScoreState());
        }
        private void OnItemUnlockedPressed(TButton button, PlayerIndex playIndex)
        {
            TStatics.sPlayerIndex = playIndex;
            SetActiveGameState(new TItemUnlockedState());
        }
        /// <summary>
        /// Opens or closes the options popup for this controller. The button is remembered so
        /// UpdateGUI can clear its pressed state after the popup fades out.
        /// </summary>
        private void OnOptionPressed(TButton button, PlayerIndex playIndex)
        {
            TStatics.sPlayerIndex = playIndex;
            ToggleOption(playIndex);
            mOptionButton = button;
        }
        /// <summary>
        /// Starts the credits slide-in. While mIsShowingCredits is set, Update stops calling
        /// UpdateGUI, so the menu does not react.
        /// </summary>
        private void OnCreditPressed(TButton button, PlayerIndex playIndex)
        {
            mIsShowingCredits = true;
            mIsBlendingForward = true;
            mIsBlendingEnded = false;
        }
        private void OnExitPressed(TButton button, PlayerIndex playIndex)
        {
            this.BaseGame.Exit();
        }
        private void OnSecretPressed(TButton button, PlayerIndex playIndex)
        {
            TStatics.sPlayerIndex = playIndex;
            SetActiveGameState(new TSecretState(mGameWorld));
        }

        #region Option
        private void OnExitOptionPressed(TButton button, PlayerIndex playerIndex)
        {
            ToggleOption(playerIndex);
        }
        /// <summary>
        /// Opens the options popup for the given controller and pushes its layout as a popup. While
        /// it is open, only the controller that opened it can close it, and closing it saves the
        /// data. The popup layout itself is removed later in UpdateGUI, once the fade-out has
        /// finished.
        /// </summary>
        void ToggleOption(PlayerIndex playerIndex)
        {
            if (!mPauseMenu.IsActive)
            {
                mPauseMenu.Activate(playerIndex);
                mGuiManager.AddPopupLayout(mPauseMenu.Layout);
            }
            else if (playerIndex == mPauseMenu.PlayerIndex)
            {
                mPauseMenu.Deactivate(playerIndex);
                TSaveData.Save(this.BaseGame);
            }
        }
        #endregion

        /// <summary>
        /// Arcade needs a signed-in controller. When one is signed in, cached data is cleared and
        /// every arcade score is reset to 0 before the state changes. Otherwise the sign-in guide
        /// opens with one pane, for local profiles, unless the guide is already showing.
        /// </summary>
        private void OnArcadePressed(TButton button, PlayerIndex playIndex)
        {
            if (THelper.IsControllerSignedIn(playIndex))
            {
                TStatics.ClearCachedData();
                for (int i = 0; i < TStatics.sArcadeScores.Length; i++)
                {
                    TStatics.sArcadeScores[i] = 0;
                }
                TStatics.sPlayerIndex = playIndex;
                SetActiveGameState(new TArcadeRoadState(1));
            }
            else
            {
                if (!Guide.IsVisible)
                {
                    Guide.ShowSignIn(1, false);
                }
            }
        }
        /// <summary>
        /// LIVE play is blocked in trial mode, where pressing it opens the purchase flow instead. A
        /// controller that is not signed in gets a one-pane sign-in guide limited to online
        /// profiles.
        /// </summary>
        private void OnLiveMultiPlayPressed(TButton button, PlayerIndex playIndex)
        {
            if (!Guide.IsTrialMode)
            {
                if (THelper.IsControllerSignedIn(playIndex))
                {
                    TStatics.ClearCachedData();
                    TStatics.sPlayerIndex = playIndex;
                    SetActiveGameState(new TMultiplayMenuState(mGameWorld));
                }
                else
                {
                    if (!Guide.IsVisible)
                    {
                        Guide.ShowSignIn(1, true);
                    }
                }
            }
            else
            {
                BaseGame.Purchase(playIndex);
            }
        }
        /// <summary>
        /// Versus needs no sign-in, but like LIVE play it is blocked in trial mode, where pressing
        /// it opens the purchase flow instead.
        /// </summary>
        private void OnVersusPressed(TButton button, PlayerIndex playIndex)
        {
            if (!Guide.IsTrialMode)
            {
                TStatics.ClearCachedData();
                TStatics.sPlayerIndex = playIndex;
                SetActiveGameState(new TSelectGamepadState());
            }
            else
            {
                BaseGame.Purchase(playIndex);
            }
        }
        /// <summary>
        /// Survival has the same sign-in check as Arcade but does not reset the arcade scores.
        /// </summary>
        private void OnSurvivalPressed(TButton button, PlayerIndex playIndex)
        {
            if (THelper.IsControllerSignedIn(playIndex))
            {
                TStatics.ClearCachedData();
                TStatics.sPlayerIndex = playIndex;
                SetActiveGameState(new TSurvivalPrepareFightState(mGameWorld));
            }
            else
            {
                if (!Guide.IsVisible)
                {
                    Guide.ShowSignIn(1, false);
                }
            }
        }

        private void OnBackFromOption()
        {
            mGuiManager.GUILayout = mMainLayout;
        }

        /// <summary>
        /// GUI input is paused while the options popup shows its how-to-play page, so the menu does
        /// not react behind it.
        /// </summary>
        private void UpdateGUI(float dt)
        {
            if (!mPauseMenu.IsShowingHowToPlay)
            {
                mGuiManager.Update(dt);
                TAudioHelper.ProcessGuiSound(mGuiManager);
            }

            // A cancel while in the submenu gives focus back to group 1, the main menu, as set up
            // in SetupGUI.
            if (mIsInSubMenu && mGuiManager.mHasCancelAction)
            {
                mMainLayout.FocusGroup(mMainLayout.GetButtonGroup(1), true);
                mIsInSubMenu = false;
            }

            // B closes the options popup, but only when pressed on the controller that opened it.
            // Otherwise an open popup gets its own update.
            if (mPauseMenu.IsActive && !mPauseMenu.IsShowingHowToPlay &&
                this.BaseGame.InputManager.HasButtonPressed(mPauseMenu.PlayerIndex, Buttons.B))
            {
                ToggleOption(mPauseMenu.PlayerIndex);
            }
            else if (mPauseMenu.IsActive)
            {
                mPauseMenu.Update(dt);
            }

            // Once the popup is closed and its fade has ended, its layout is popped off the GUI
            // manager and the Options button is released.
            if (!mPauseMenu.IsActive && mPauseMenu.IsBlendEnded)
            {
                mGuiManager.RemoveTopPopupLayout();
                if (mOptionButton != null)
                    mOptionButton.IsPressed = false;
            }
        }

        /// <summary>
        /// Anchors the 500 by 100 description box to the right of a 1152-pixel-wide area, at (652,
        /// 480). The text is inset 10 pixels, at (662, 490).
        /// </summary>
        private void SetupDescription()
        {
            int rectWidth = 500;
            int screenWidth = 1152;
            mDescriptionDestRect = new Rectangle(screenWidth - rectWidth, 480, rectWidth, 100);
            mTextLeftTop = Vector2.Zero;
            mTextLeftTop.X = mDescriptionDestRect.X + 10;
            mTextLeftTop.Y = mDescriptionDestRect.Y + 10;
        }
        /// <summary>
        /// Fades the text in over one second of accumulated dt, clamped at 1. When focus moves to a
        /// button with a different UserIndex3, the alpha restarts at 0 and the new index is used.
        /// </summary>
        private void UpdateDescription(float dt)
        {
            if (mTextAlphaTimer < 1.0f)
            {
                mTextAlphaTimer += dt;
                if (mTextAlphaTimer > 1.0f)
                {
                    mTextAlphaTimer = 1.0f;
                }
            }
            if (mGuiManager.GUILayout.CurrentFocusButton != null && mGuiManager.GUILayout.CurrentFocusButton.UserIndex3 != mDescriptionIndex)
            {
                mTextAlphaTimer = 0.0f;
                mDescriptionIndex = mGuiManager.GUILayout.CurrentFocusButton.UserIndex3;
            }
        }
        /// <summary>
        /// The description is updated here, inside drawing, so its fade timing follows draw calls
        /// rather than Update.
        /// </summary>
        private void DrawDescription(SpriteBatch sb, float dt)
        {
            this.UpdateDescription(dt);

            sb.Draw(mSkin, mDescriptionDestRect,
                        TRects.sRect[(int)TRects.TRectType.White], Color.Black);
            string text = sButtonDescriptions[mDescriptionIndex];
            // Indices 1 and 2 are LIVE Multiplay and Versus, the two modes that open the purchase
            // flow in trial mode.
            if (Guide.IsTrialMode)
            {
                if (mDescriptionIndex == 1 || mDescriptionIndex == 2)
                {
                    text += "\nLocked in Trial Mode";
                }
            }

            TGUIManager.DrawStringWithOutline(sb, mFont, text,
                ref mTextLeftTop, new Color(Color.White,
                mTextAlphaTimer), 1.2f, 0.7f);
        }

        /// <summary>
        /// Each logo piece starts far off screen on a different side. Piece 0 starts at x -1400,
        /// left of its target x 600. Piece 1 starts 3000 pixels right of its target. Piece 2 starts
        /// 4000 pixels above its target.
        /// </summary>
        private void SetupTitlePositions()
        {
            mTargetTitlePositions = new Vector2[]{new Vector2(600, 186), new Vector2(777, 246), new Vector2(836, 196)};
            mTitlePositions = new Vector2[]{new Vector2(-1400, mTargetTitlePositions[0].Y), 
            new Vector2(mTargetTitlePositions[1].X + 3000, mTargetTitlePositions[1].Y), 
            new Vector2(mTargetTitlePositions[2].X, mTargetTitlePositions[2].Y-4000)};
        }
        /// <summary>
        /// Each coordinate moves at up to 2000 pixels per second. Piece 2 has the longest path,
        /// 4000 pixels, so the intro takes about 2 seconds. The flag starts true and is ANDed with
        /// each BlendFloat result, so it stays true only when every call reports true.
        /// </summary>
        private void UpdateTitle(float dt)
        {
            if (!mIsTitleBlendingEnded)
            {
                float moveSpeed = 2000 * dt;
                mIsTitleBlendingEnded = true;
                for (int i = 0; i < mTitlePositions.Length; i++)
                {
                    mIsTitleBlendingEnded &= TBlendButtonGroup.BlendFloat(ref mTitlePositions[i].X, mTitlePositions[i].X, mTargetTitlePositions[i].X, moveSpeed);
                    mIsTitleBlendingEnded &= TBlendButtonGroup.BlendFloat(ref mTitlePositions[i].Y, mTitlePositions[i].Y, mTargetTitlePositions[i].Y, moveSpeed);
                }
            }
        }
        /// <summary>
        /// Draws only the snowball logo, in the first normal-blend pass. The other pieces are drawn
        /// in later passes so they appear above it.
        /// </summary>
        private void DrawTitles(SpriteBatch sb, float dt)
        {
            this.UpdateTitle(dt);

            int index = 0;
            sb.Draw(mLogoSkin, mTitlePositions[index], TRects.sRect[(int)TRects.TRectType.SnowballLogo],
                Color.White, 0.0f, sTitleCenters[index], 1.0f, SpriteEffects.None, 0.0f);
            ++index;
        }
        /// <summary>
        /// Draws the fight logo and the avatar wave over the additive glow. After the intro, the
        /// wave's scale pulses as 0.95 + 0.05 * sin(5t), between 0.90 and 1.00, about every 1.26
        /// seconds.
        /// </summary>
        private void DrawTitleTopping(SpriteBatch sb,float dt)
        {
            int index = 1;
            sb.Draw(mLogoSkin, mTitlePositions[index], TRects.sRect[(int)TRects.TRectType.FightLogo],
                Color.White, 0.0f, sTitleCenters[index], 1.0f, SpriteEffects.None, 0.0f);
            ++index;
            if (mIsTitleBlendingEnded)
            {
                // This is the only place the shared timer advances. DrawTitleAdditive reads it
                // earlier in the same frame.
                mTitleBlendingTimer += dt;
                float scale = 0.95f + (float)Math.Sin((double)mTitleBlendingTimer * 5) * 0.05f;
                sb.Draw(mLogoSkin, mTitlePositions[index], TRects.sRect[(int)TRects.TRectType.AvatarWave],
                    Color.White, 0.0f, sTitleCenters[index], scale, SpriteEffects.None, 0.0f);
            }
            else
            {
                sb.Draw(mLogoSkin, mTitlePositions[index], TRects.sRect[(int)TRects.TRectType.AvatarWave],
                    Color.White, 0.0f, sTitleCenters[index], 1.0f, SpriteEffects.None, 0.0f);
            }
        }
        /// <summary>
        /// Runs inside the additive-blend pass. After the intro, the glow's alpha is |sin(2t)|,
        /// which repeats about every 1.57 seconds.
        /// </summary>
        private void DrawTitleAdditive(SpriteBatch sb,float dt)
        {
            if (mIsTitleBlendingEnded)
            {
                float alpha = Math.Abs((float)Math.Sin((double)mTitleBlendingTimer * 2));
                int index = 0;
                sb.Draw(mLogoSkin, mTitlePositions[index], TRects.sRect[(int)TRects.TRectType.SnowballLight],
                    new Color(Color.White, alpha), 0.0f, sTitleCenters[index], 1.0f, SpriteEffects.None, 0.0f);
            }
        }

        /// <summary>
        /// Draws an 800 by 350 panel at leftTop. Every element inside it is placed relative to
        /// leftTop.Y, so the whole panel slides with it. The X positions of the studio logo and the
        /// right-hand column are fixed.
        /// </summary>
        private void DrawCredits(SpriteBatch sb, Vector2 leftTop)
        {
            sb.Draw(mSkin, new Rectangle((int)leftTop.X, (int)leftTop.Y, 800, 350),
                TRects.sRect[(int)TRects.TRectType.SemiWhite], Color.Black);

            sb.Draw(mLogoTexture, new Vector2(505.5f, leftTop.Y - 46), Color.White);

            Vector2 origin = Vector2.Zero;
            origin.X = leftTop.X + 10;
            origin.Y = leftTop.Y + 10;

            float fontSize = 1.0f;
            float interval = 0.7f;
            Color color = Color.White;

            {
                string text = "Jalrevel Games\nProgramming: Alex\nArtwork: Jamie" +
"\n\nWeb: studio-blog.example\nEmail: contact@studio-mail.example\n\n\nFacebook Page:";
                TGUIManager.DrawStringWithOutline(sb,
mFont, text,
ref origin, Color.White, fontSize, interval);
            }
            // The second text block sits at a fixed offset of 265 from the panel top, not below
            // the first block.
            origin.Y = leftTop.Y + 265;
            {
                string text = "www.studio-page.example/games";
                TGUIManager.DrawStringWithOutline(sb,
mFont, text,
ref origin, Color.White, fontSize, interval);
            }

            origin.X = leftTop.X + 20;
            origin.Y = leftTop.Y + 280;
            TGUIHelper.DrawButtonInstruction(sb,
    mSkin, mFont, ref origin,
    TRects.TButtonRectType.B, "Back");

            // The right-hand column is centred on x 830. Each of the box-art images below it is
            // 130 pixels apart: x 700, 830 and 960, at 80 below the panel top, with the name 112
            // pixels lower.
            origin.X = 830;
            origin.Y = leftTop.Y + 30;
            TGUIHelper.DrawTextCentered(sb, mFont, "Our Xbox Live Indie Games", origin, ref color, fontSize, 0.6f);
            origin.Y += 25;
            TGUIHelper.DrawTextCentered(sb, mFont, "Available On Marketplace", origin, ref color, fontSize, 0.6f);

            for (int i = 0; i < TTitleState.sGameNames.Length; i++)
            {
                // The box art rectangles must sit consecutively from AltarOfGems, one for each entry
                // in sGameNames.
                Rectangle r = TRects.sRect[(int)TRects.TRectType.AltarOfGems + i];
                int x = 700 + i * 130;
                int y = (int)leftTop.Y + 80;

                TGUIHelper.DrawImageCentered(sb, mSkin, x, y, ref r, ref color);
                TGUIHelper.DrawTextCentered(sb, mFont, TTitleState.sGameNames[i],
                    new Vector2(x, y + 112), ref color, fontSize, interval);
            }
        }

        #endregion

        #region Override Method
        /// <summary>
        /// The order matters: resources are reset first. The loading screen needs mTitleSkin,
        /// SetupGUI needs mSkin and mFont, and the banner width is measured with mFont, so the
        /// textures and font load before any of these run.
        /// </summary>
        public override void OnEnter(TGameStateManager gameStateManager)
        {
            base.OnEnter(gameStateManager);
            this.ResetWorldAndUnloadResources();

            TBaseGame baseGame = this.BaseGame;
            ContentManager content = baseGame.Content;
            mFont = content.Load<SpriteFont>("Arial");
            mSkin = content.Load<Texture2D>("Texture/AvatarSnowWar_GUI_export");
            mTitleSkin = content.Load<Texture2D>("Texture/ASW_GUI_titles");
            mBackground = content.Load<Texture2D>("Texture/ASW_GUI_Bkgd");
            mLogoSkin = content.Load<Texture2D>("Texture/AvatarSnowWar_logo");
            mLogoTexture = content.Load<Texture2D>("Texture/jalrevel_logo");

            // Drawn and presented at once, so an image shows while the rest of OnEnter is still
            // running.
            DrawLoadingScreen(baseGame, mTitleSkin);

            this.SetupGUI();

            mCamera = new TTargetCamera(new Vector3(24.38f, 48.0f, 21.27f), new Vector3(0, 2, 0));
            baseGame.SetCamera(mCamera);
            mCamera.PositionBlendRatio = 0.5f;
            Viewport viewport = baseGame.Viewport;
            mCamera.SetFOV((float)Math.PI / 4, viewport.AspectRatio, TStatics.sNearPlaneDistance, TStatics.sFarPlaneDistance);

            mGameWorld = new TGameWorld(baseGame);
            mGameWorld.SetupScene();
            // The background scene gets a random kind of snow each time the title is entered.
            mGameWorld.SnowEffector.SetRandomSnowType();
            mGameWorld.SnowEffector.PromptSnow();

            this.SetupDescription();
            this.SetupTitlePositions();

            mCreditsTargetLeftTops = new Vector2[] { new Vector2(240, 800), new Vector2(240, 210) };
            // The credits panel starts at its hidden position.
            mCreditsLeftTop = mCreditsTargetLeftTops[0];

            mMinRunningTextX = -mFont.MeasureString(mRunningText).X;

            // Music starts here only if save data is already loaded. Otherwise Update starts it
            // right after loading, so the music follows the saved audio settings.
            if (TSaveData.HasLoaded)
            {
                TStatics.PlayMusic((int)TStatics.TMusicType.Title, baseGame);
            }
            this.IsGameStarted = true;
        }
        public override void OnExit()
        {
            base.OnExit();
        }
        /// <summary>
        /// While input is allowed, the credits state machine takes over when the panel is shown and
        /// the menu is updated otherwise. The 3D world and the save-data loading are updated
        /// whatever CanInput returns.
        /// </summary>
        public override void Update(float dt)
        {
            base.Update(dt);

            if (this.CanInput())
            {
                if (mIsShowingCredits)
                {
                    // In a finished slide-in, B from any controller starts the slide-out. A
                    // finished slide-out hides the panel and releases the focused Credits button
                    // so it can be pressed again.
                    if (mIsBlendingEnded)
                    {
                        if (mIsBlendingForward)
                        {
                            if (this.BaseGame.InputManager.HasButtonPressedForAll(Buttons.B))
                            {
                                mIsBlendingEnded = false;
                                mIsBlendingForward = false;

                                TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Cancel);
                            }
                        }
                        else
                        {
                            mIsShowingCredits = false;
                            if (mGuiManager.GUILayout.CurrentFocusButton != null)
                            {
                                mGuiManager.GUILayout.CurrentFocusButton.IsPressed = false;
                            }
                        }
                    }
                    else
                    {
                        // Slides the panel toward entry 1 when sliding in and entry 0 when sliding
                        // out, at 800 pixels per second. The 590-pixel trip takes about 0.74
                        // seconds.
                        mIsBlendingEnded = true;
                        int index = mIsBlendingForward ? 1 : 0;
                        float moveSpeed = dt * 800;
                        mIsBlendingEnded &=
                            TBlendButtonGroup.BlendFloat(ref mCreditsLeftTop.Y,
                            mCreditsLeftTop.Y, mCreditsTargetLeftTops[index].Y, moveSpeed);
                    }
                }
                else
                {
                    UpdateGUI(dt);
                }

                // In trial mode, X on any of the four controllers opens the purchase flow for that
                // controller.
                if (Guide.IsTrialMode)
                {
                    TInputManager input = BaseGame.InputManager;
                    for (int i = 0; i < 4; i++)
                    {
                        PlayerIndex playerIndex = (PlayerIndex)i;
                        if (input.HasButtonPressed(playerIndex, Buttons.X))
                        {
                            BaseGame.Purchase(playerIndex);
                        }
                    }
                }
            }
            mGameWorld.Update(dt);

            // Tried every frame until the load succeeds. With no storage device, this asks for
            // one. With a device, it loads the data, applies the music and sound settings, then
            // starts the title music.
            if (!TSaveData.HasLoaded)
            {
                TBaseGame baseGame = this.BaseGame;
                if (baseGame.StorageDeviceManager.Device != null)
                {
                    TSaveData.Load(baseGame.StorageDeviceManager.Device);
                    baseGame.IsMusicEnabled = TSaveData.OptionData.IsMusicEnabled;
                    baseGame.SetMusicVolume(TSaveData.OptionData.MusicVolume);
                    TAudioManager.SetSoundVolume(TSaveData.OptionData.SEVolume);

                    TStatics.PlayMusic((int)TStatics.TMusicType.Title, baseGame);
                }
                else
                {
                    baseGame.StorageDeviceManager.PromptForDevice();
                }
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
            TBaseGame baseGame = this.BaseGame;
            SpriteBatch sb = baseGame.SpriteBatch;

            sb.Begin();
            this.DrawDescription(sb, dt);
            this.DrawTitles(sb, dt);

            TGUIHelper.DrawTextCentered(sb, mFont, "Copyright 2009 Jalrevel Games", 580, 1.3f, 0.8f);
            sb.Draw(mSkin, new Vector2(420, 580), TRects.sRect[(int)TRects.TRectType.CopyRight], Color.White);
            sb.End();
            sb.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            this.DrawTitleAdditive(sb, dt);
            sb.End();
            sb.Begin();
            this.DrawTitleTopping(sb, dt);
            sb.End();
            mGuiManager.Draw(dt);
            mGuiManager.DrawPopup(dt);
            sb.Begin();
            if (mIsShowingCredits)
            {
                this.DrawCredits(sb, mCreditsLeftTop);
            }

            mPauseMenu.Draw(sb, dt);

            if (Guide.IsTrialMode)
            {
                mTrialModeTimer += dt;

                // The prompt's alpha is |sin(2t)|, so it fades between invisible and opaque.
                Color color = new Color(Color.White, Math.Abs((float)Math.Sin(mTrialModeTimer * 2)));
                Vector2 leftTop = new Vector2(130, 180);
                sb.Draw(mSkin, leftTop, TRects.sButtonRect[(int)TRects.TButtonRectType.X], color);
                leftTop.X += 45;
                leftTop.Y += 20;
                TGUIManager.DrawStringWithOutline(sb, mFont, "Purchase\n(Just 240 MS Points!)", ref leftTop, color, 1.0f, 0.5f);
            }
            DateTime now = DateTime.Today;
            // The banner shows only during the calendar year named in this check.
            if (now.Year == 2009 && now.Month <= 12)
            {
                Rectangle r = new Rectangle(0, 608, 1280, 40);
                sb.Draw(mSkin, r, TRects.sRect[(int)TRects.TRectType.SemiWhite], Color.Black);
                // Scrolls left at 100 pixels per second. Once the text has fully left the screen,
                // it jumps back to x 1280.
                mRunningTextLeftTop.X -= 100 * dt;
                TGUIManager.DrawStringWithOutline(sb, mFont, mRunningText, ref mRunningTextLeftTop, Color.White);
                if (mRunningTextLeftTop.X < mMinRunningTextX)
                {
                    mRunningTextLeftTop.X = 1280.0f;
                }
            }
            sb.End();
        }




        #endregion

        #region Public/Static Method
        /// <summary>
        /// Clears the screen to black, draws the logo region of the given texture and presents the
        /// frame at once. The image therefore appears without waiting for the game's normal draw
        /// cycle.
        /// </summary>
        public static void DrawLoadingScreen(TBaseGame baseGame, Texture2D titleSkin)
        {
            baseGame.GraphicsDevice.Clear(Color.Black);
            SpriteBatch sb = baseGame.SpriteBatch;
            sb.Begin();

            {
                Rectangle r = TRects.sRect[(int)TRects.TRectType.Logo];
                TGUIHelper.DrawImageCentered(sb,
                    titleSkin, 360,
                    ref r, Color.White);
            }

            sb.End();
            baseGame.GraphicsDevice.Present();
        }
        #endregion

        private void TestFunction()
        {
            TMultiplayRecord.MultiplayRecord = TMultiplayRankingData.CreateDefaultData();
            {
                int i;
                for (i = 0; i < TMultiplayRecord.MultiplayRecord.RankingData.Length; i++)
                {
                    int matchWon = 50 - 2 * i;

                    TMultiplayRecord.MultiplayRecord.RankingData[i].Gamertag = "Original " + (i + 1);
                    TMultiplayRecord.MultiplayRecord.RankingData[i].MatchWon = matchWon;
                    TMultiplayRecord.MultiplayRecord.RankingData[i].MatchPlayed = 50;
                    TMultiplayRecord.MultiplayRecord.RankingData[i].MatchPlayed = 0;
                }
                i = 0;
                TMultiplayRecord.MultiplayRecord.RankingData[i].Gamertag = "Original " + (i + 1);
                TMultiplayRecord.MultiplayRecord.RankingData[i].MatchWon = i + 5;
                TMultiplayRecord.MultiplayRecord.RankingData[i].MatchPlayed = 50;
                i++;
                TMultiplayRecord.MultiplayRecord.RankingData[i].Gamertag = "Original " + (i + 1);
                TMultiplayRecord.MultiplayRecord.RankingData[i].MatchWon = i + 5;
                TMultiplayRecord.MultiplayRecord.RankingData[i].MatchPlayed = 50;
                i++;
                TMultiplayRecord.MultiplayRecord.RankingData[i].Gamertag = "Original " + (i + 1);
                TMultiplayRecord.MultiplayRecord.RankingData[i].MatchWon = i + 5;
                TMultiplayRecord.MultiplayRecord.RankingData[i].MatchPlayed = 50;
                i++;
            }

            {
                TRankingData[] recordData = new TRankingData[20];

                int i = 0;
                recordData[i].Gamertag = "Original " + (i + 1);
                recordData[i].MatchWon = i * 2;
                recordData[i].MatchPlayed = 30;
                i++;
                recordData[i].Gamertag = "Original " + (i + 1);
                recordData[i].MatchWon = i * 2;
                recordData[i].MatchPlayed = 52;
                i++;
                recordData[i].Gamertag = "Original " + (i + 1);
                recordData[i].MatchWon = i * 2;
                recordData[i].MatchPlayed = 80;
                i++;

                TMultiplayRecord.MultiplayRecord.CombineData(recordData);
            }

            System.Text.StringBuilder sb = new StringBuilder();

        }
    }
}
