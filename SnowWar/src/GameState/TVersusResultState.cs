/*
 * Shows the end-of-match results screen for a versus battle: a background with ring and snow
 * effects, a title, and a table of per-player statistics with crowns on the best values. OnEnter
 * loads the content and builds the GUI manager that Update and DrawInterface use, so it has to run
 * before either of them. Input is read only while CanInput() allows it. Pressing A on the keyboard
 * or gamepad reveals a three-button menu and B deactivates it. The buttons leave for the fight
 * preparation, versus setup or title state, but only while the menu flag is set.
 */
namespace SnowWar.GameState {
    using Burst.Game;
    using Burst.GUI;
    using Burst.System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using SnowWar.Game;

    internal class TVersusResultState : TGameState {
        /// <summary>
        /// The order matters: SetupGUI fetches the buttons by index 0, 1 and 2 and wires them to
        /// play again, team setup and title handlers in exactly this order.
        /// </summary>
        private static string[] sButtonNames = {"Play Again", "Team Setup", "Back To Title"};
        /// <summary>
        /// Longer gamer tags are cut to this many characters in the results table; for example
        /// "CPUABCDEFGHIKL" (14 characters) is drawn as "CPUABCDEF".
        /// </summary>
        private static int sDisplayGamerTagMaxLength = 9;

        private SpriteFont mFont;
        private Texture2D mSkin;
        private Texture2D mTitleSkin;
        private Texture2D mBackground;

        private TGUIManager mGuiManager;
        private TGUILayout mMainLayout;

        /// <summary>
        /// Set by A and cleared by B in the input methods; the button handlers ignore presses while
        /// it is false.
        /// </summary>
        private bool mIsShowingMenu;
        private TBlendButtonGroup mBlendButtonGroup;

        private TBattleResult mBattleResult;
        private TSnowEffector mSnowEffector;

        private TRingEffector mRingEffector;
        private TGameWorld mGameWorld;

        /// <summary>
        /// EstimateBestResults runs once here, before any DrawIcons call queries IsBestRecord or
        /// GetBestRecord.
        /// </summary>
        public TVersusResultState(TBattleResult battleResult, TGameWorld gameWorld) {
            mBattleResult = battleResult;
            mBattleResult.EstimateBestResults();
            mGameWorld = gameWorld;
        }

        public override void OnEnter(TGameStateManager gameStateManager) {
            base.OnEnter(gameStateManager);

            TBaseGame baseGame = BaseGame;
            ContentManager content = baseGame.Content;
            mFont = content.Load<SpriteFont>("Arial");
            mSkin = content.Load<Texture2D>("Texture/"+"AvatarSnowWar_GUI_export");
            mTitleSkin = content.Load<Texture2D>("Texture/"+"ASW_GUI_titles");
            mBackground = content.Load<Texture2D>("Texture/"+"ASW_GUI_Bkgd");

            // The snow effect gets a random snow type and is started immediately, so it falls from
            // the moment the screen appears.
            mSnowEffector = new TSnowEffector(baseGame);
            mSnowEffector.SetRandomSnowType();
            mSnowEffector.PromptSnow();

            mRingEffector = new TRingEffector(content.Load<Texture2D>("Texture/"+"ring"));
            SetupGUI();
        }

        public override void OnExit() {
            base.OnExit();
        }

        public override void Update(float dt) {
            base.Update(dt);

            // The GUI manager and menu input are updated only when input is allowed, while the
            // snow and ring effects keep animating every frame regardless.
            if(CanInput()) {
                mGuiManager.Update(dt);
                ProcessInput(dt);
            }

            mSnowEffector.Update(dt);

            mRingEffector.Update(dt);
        }

        public override void Draw(float dt) {
            base.Draw(dt);
        }
        
        /// <summary>
        /// Draws in layers: the background, rings and title go in the first batch. The batch is
        /// then restarted for the results table and the button legends. Snow and the GUI manager
        /// draw after End, outside this batch, so the menu ends up on top.
        /// </summary>
        public override void DrawInterface(float dt) {
            base.DrawInterface(dt);

            TBaseGame baseGame = BaseGame;
            SpriteBatch spriteBatch = baseGame.SpriteBatch;
            spriteBatch.Begin();

            spriteBatch.Draw(mBackground, Vector2.Zero, Color.White);
            mRingEffector.Draw(spriteBatch);

            Rectangle[] rects = TRects.sRect;

            TGUIHelper.DrawImageCentered(spriteBatch, mTitleSkin, 72, ref rects[((int)TRects.TRectType.ResultTitle)], Color.White);

            spriteBatch.End();
            spriteBatch.Begin();

            DrawIcons(spriteBatch, dt);
            
            // A fixed-position B-button legend at the lower left; the A "Next" instruction follows
            // at (830, 600).
            spriteBatch.Draw(mSkin, new Vector2(128, 590), rects[((int)TRects.TRectType.BEnum)], Color.White);

            Vector2 position = Vector2.Zero;
            position.X = 830;
            position.Y = 600;

            TGUIHelper.DrawButtonInstruction(spriteBatch, mSkin, mFont, ref position, TRects.TButtonRectType.A, "Next");

            spriteBatch.End();

            mSnowEffector.Draw();
            mGuiManager.Draw(dt);
        }

        /// <summary>
        /// Builds a GUI manager with its own font and skin, registers the skin rects the button
        /// group and its background need, and creates one layout holding a single blend button
        /// group.
        /// </summary>
        private void SetupGUI() {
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

            Point groupBasePosition = new Point(479, 1000);
            TBlendButtonGroup blendButtonGroup = new TBlendButtonGroup(mGuiManager, groupBasePosition);
            mMainLayout.AddButtonGroup(blendButtonGroup);
            // The backing panel wraps the buttons with a 20-pixel left inset and 9 pixels above
            // the group base; its height grows with the button count: 3 * 38 + 18 = 132.
            Rectangle rect = new Rectangle(groupBasePosition.X - 20, groupBasePosition.Y - 9, 362, sButtonNames.Length * 38 + 18);
            blendButtonGroup.AddBackgroundImage(new TBackgroundImage(TRects.sRect[((int) TRects.TRectType.SemiWhite)], rect, new Color(Color.White, 0.5f)));

            // The group is configured to blend from its base point at y 1000 toward y 350 and from
            // alpha 0 to 1, at a position blend speed of 2000.
            blendButtonGroup.EndPoint = new Point(479, 350);
            // The source rects are given by the enum value's name string rather than by the
            // rectangle itself.
            blendButtonGroup.SetSrcRect(TRects.TRectType.LargeButton.ToString());
            blendButtonGroup.SetFocusedSrcRect(TRects.TRectType.FocusedLargeButton.ToString());
            blendButtonGroup.ButtonMargin = new Point(0, 3);
            blendButtonGroup.StartAlpha = 0;
            blendButtonGroup.EndAlpha = 1;
            blendButtonGroup.CanMoveToNextGroupByOppoDirection = false;
            blendButtonGroup.CreateButtons(sButtonNames);
            // The group is hidden until the first A press makes it visible and activates it.
            blendButtonGroup.IsVisible = false;
            blendButtonGroup.PositionBlendSpeed = 2000;

            mBlendButtonGroup = blendButtonGroup;

            int index = 0;
            TButton replayButton = blendButtonGroup.GetButton(index++);
            replayButton.PressEvent += OnPlayAgainPressed;

            TButton teamSetupButton = blendButtonGroup.GetButton(index++);
            teamSetupButton.PressEvent += OnTeamSetupPressed;

            TButton backToTitleButton = blendButtonGroup.GetButton(index++);
            backToTitleButton.PressEvent += OnBackToTitlePressed;

            // The layout has to be assigned and focused so the manager routes navigation and
            // presses to the button group.
            mGuiManager.GUILayout = mMainLayout;
            mMainLayout.Focus();
        }

        /// <summary>
        /// The mIsShowingMenu check makes a press do nothing unless the menu has been opened with A
        /// and not closed with B.
        /// </summary>
        private void OnPlayAgainPressed(TButton button, PlayerIndex playIndex) {
            if(mIsShowingMenu) {
                SetActiveGameState(new TPrepareFightState(mGameWorld));
            }
        }

        private void OnTeamSetupPressed(TButton button, PlayerIndex playIndex) {
            if(mIsShowingMenu) {
                SetActiveGameState(new TVersusSetupState());
            }
        }

        private void OnBackToTitlePressed(TButton button, PlayerIndex playIndex) {
            if(mIsShowingMenu) {
                SetActiveGameState(new TTitleState());
            }
        }

        private void ProcessInput(float dt) {
            TInputManager inputManager = BaseGame.InputManager;
            ProcessKeyboardInput(inputManager, dt);
            ProcessGamepadInput(inputManager, dt);
        }

        /// <summary>
        /// Both checks run in the same call, so if A and B are both pressed in one frame the menu
        /// opens and is immediately deactivated. Closing calls Deactivate but leaves IsVisible as
        /// it is.
        /// </summary>
        private void ProcessKeyboardInput(TInputManager inputManager, float dt) {
            if(mIsShowingMenu == false) {
                if(inputManager.HasKeyPressed(Keys.A)) {
                    mIsShowingMenu = true;
                    mBlendButtonGroup.Activate();
                    mBlendButtonGroup.IsVisible = true;
                }
            }
            if(mIsShowingMenu) {
                if(inputManager.HasKeyPressed(Keys.B)) {
                    mIsShowingMenu = false;
                    mBlendButtonGroup.Deactivate();
                }
            }
        }

        /// <summary>
        /// Same open and close logic as the keyboard path, using the gamepad query
        /// HasButtonPressedForAll.
        /// </summary>
        private void ProcessGamepadInput(TInputManager inputManager, float dt) {
            if(mIsShowingMenu == false) {
                if(inputManager.HasButtonPressedForAll(Buttons.A)) {
                    mIsShowingMenu = true;
                    mBlendButtonGroup.Activate();
                    mBlendButtonGroup.IsVisible = true;
                }
            }
            if(mIsShowingMenu) {
                if(inputManager.HasButtonPressedForAll(Buttons.B)) {
                    mIsShowingMenu = false;
                    mBlendButtonGroup.Deactivate();
                }
            }
        }

        private void UpdateGUI(float dt) {
            
        }

        /// <summary>
        /// Draws the results panel: a nine-part frame at (200, 150) of 880x455, one grey row bar
        /// per result type with its label, then one column per battle record with player index
        /// name, truncated gamer tag and values.
        /// </summary>
        private void DrawIcons(SpriteBatch sb, float dt) {
            Rectangle[] rects = TRects.sRect;

            Rectangle targetRect = new Rectangle(200, 150, 880, 455);
            TGUIManager.DrawNinePartsImage(sb, mSkin, TRects.sMenuBackground, ref targetRect);
            // Row i starts at y 215 + i * 49 (34-pixel bar plus 15-pixel margin), so row 0 is at
            // 215 and row 1 at 264. Bars are inset by 2 pixels on each side, which gives x 202 and
            // width 876.
            int x = targetRect.X + 18;
            int y = targetRect.Y + 65;
            int yMargin = 15;
            int xSpace = 2;
            targetRect.X += xSpace;
            targetRect.Width -= xSpace*2;
            targetRect.Height = 34;
            Vector2 drawPos = new Vector2(x, 0);
            for(int i=0;i<TStatics.sResultType.Length;i++) {
                targetRect.Y = y + i * (targetRect.Height + yMargin);
                sb.Draw(mSkin, targetRect, rects[((int) TRects.TRectType.White)], Color.Gray);
                drawPos.Y = targetRect.Y + 3;
                TGUIManager.DrawStringWithOutline(sb, mFont, TStatics.sResultType[i], ref drawPos, Color.White, 1.0f, 0.7f);
            }

            x = 435;
            int width = 650;
            // The 650 pixels from x 435 are split evenly among records. With 4 records recWidth is
            // 162, so column 1 is centred at 435 + 162 + 81 = 678.
            int recWidth = width / mBattleResult.RecordCount;
            Color recordColor = Color.White;
            Color bestColor = Color.Orange;
            for(int i = 0; i < mBattleResult.RecordCount; i++) {
                drawPos.X = x + (i)*recWidth + recWidth/2;
                int playerIndex = mBattleResult.GetRecord(i).PlayerIndex;
                // The player index name is drawn at y 157 and the gamer tag at y 180, above the
                // first statistic row. The name uses that player's colour.
                drawPos.Y = y - 58;
                
                TGUIHelper.DrawTextCentered(sb, mFont, TStatics.sPlayerIndexName[playerIndex], drawPos, ref TStatics.sPlayerColors[playerIndex], 0.8f, 0.6f);

                drawPos.Y = y - 35;

                string gamerTag = mBattleResult.GetRecord(i).PlayerName;
                if(gamerTag.Length > sDisplayGamerTagMaxLength) {
                    gamerTag = gamerTag.Substring(0, sDisplayGamerTagMaxLength);
                }

                TGUIHelper.DrawTextCentered(sb, mFont, gamerTag, drawPos, ref recordColor, 1.0f, 0.75f);

                // A crown is drawn beside the gamer tag when the whole record is marked best.
                if(mBattleResult.IsBestRecord(i)) {
                    sb.Draw(mSkin, new Vector2(drawPos.X - 40, drawPos.Y - 25), rects[((int) TRects.TRectType.Crown)], recordColor, 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f);
                }

				// One builder per column is cleared and refilled for each value, so each number is
				// not built as a fresh concatenated string.
				System.Text.StringBuilder sb2=new System.Text.StringBuilder();
                for(int j=0;j<TStatics.sResultType.Length;j++) {
                    drawPos.Y = y + j * (targetRect.Height + yMargin) + 2;
                    // The statistic is truncated to an int before display and before the
                    // comparison with the best value below.
                    int val = (int) mBattleResult.GetRecord(i).GetRecord(j);
                    THelper.ClearStringBuilder(sb2);
					sb2.Append(val);
                    // The sixth result type (j == 5) is shown with a percent sign.
                    if(j == 5) {
						sb2.Append("%");
                    }

                    // Every record equal to the best value is highlighted in orange with a smaller
                    // crown, so ties all get crowns. A best value of 0 is never highlighted.
                    if(val == mBattleResult.GetBestRecord(j) && val != 0) {
                        TGUIHelper.DrawTextCentered(sb, mFont, sb2.ToString(), drawPos, ref bestColor, 1.0f, 0.75f);
                        sb.Draw(mSkin, new Vector2(drawPos.X-60, drawPos.Y-5), rects[((int) TRects.TRectType.Crown)], recordColor, 0, Vector2.Zero, 0.6f, SpriteEffects.None, 0.0f);
                    }
                    else {
                        TGUIHelper.DrawTextCentered(sb, mFont, sb2.ToString(), drawPos, ref recordColor, 1.0f, 0.75f);
                    }
                }
            }
        }
        
        private void DrawTopIcons(SpriteBatch sb) {
        }

        /// <summary>
        /// Builds four records with random statistics for player indices 0 to 3, all named
        /// "CPUABCDEFGHIKL". SnowballThrown is drawn from 1 to 99, max combo from 0 to 19, and the
        /// other values from 0 to 99.
        /// </summary>
        private void TestBattleResult() {
            mBattleResult = new TBattleResult();

            for(int i = 0; i < 4; i++) {
                TBattleRecord record = new TBattleRecord();
                record.SetRecord(TBattleResultType.HeatLowered, THelper.sRandom.Next(0, 100));
                record.SetRecord(TBattleResultType.HeatLoss, THelper.sRandom.Next(0, 100));
                record.SetRecord(TBattleResultType.PointGained, THelper.sRandom.Next(0, 100));
                record.SetRecord(TBattleResultType.SnowballThrown, THelper.sRandom.Next(1, 100));
                record.SetRecord(TBattleResultType.SnowballHit, THelper.sRandom.Next(0, 100));
                record.SetRecord(TBattleResultType.MaxCombo, THelper.sRandom.Next(0, 20));
                string[] names = { "CPUABCDEFGHIKL" };
                record.PlayerName = names[0];
                record.PlayerIndex = i;

                mBattleResult.AddBattleRecord(record);
            }
        }
    }
}
