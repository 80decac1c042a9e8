/*
 * Runs the arcade route screen shown between fights: a map of eight stops on which the player's
 * picture slides from the previous stop toward stop mLevel. OnEnter loads textures, starts the
 * snow and ring effects, fetches the gamer profile if none is cached and builds the GUI with a
 * purchase menu. Update blends the marker and handles input only while the purchase menu is
 * closed. The first confirm press skips the slide; a later one starts TArcadePrepareFightState for
 * mLevel, or opens the purchase menu in trial mode from level 5 on. DrawInterface draws the map,
 * marks and marker in one sprite batch, then the snow and, when open, the menu popup.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

using Burst.Game;
using Burst.GUI;
using Burst.System;
using SnowWar.Game;

namespace SnowWar.GameState
{
    class TArcadeRoadState : TGameState
    {
        SpriteFont              mFont;
        Texture2D               mSkin;
        Texture2D               mInGameSkin;
        Texture2D               mTitleSkin;
        Texture2D               mBackground;
        Texture2D               mPathBackground;

        /// <summary>
        /// Index of the stop being travelled to; the slide starts at sPathPoints[mLevel - 1], and
        /// stops below mLevel are drawn as cleared. Update reads sPathPoints[mLevel], so the value
        /// must stay between 1 and sPathPoints.Length - 1.
        /// </summary>
        int                     mLevel;
        /// <summary>
        /// Marker position in route-image coordinates, before sPathOffset is added.
        /// </summary>
        Vector2                 mCurrentPoint;
        /// <summary>
        /// Set from the blend results on each Update; switches the confirm button between skipping
        /// the slide and continuing.
        /// </summary>
        bool                    mIsBlendingEnded;

        TSnowEffector           mSnowEffector;
        TRingEffector           mRingEffector;

        /// <summary>
        /// Seconds accumulated in Update; drives the pulsing scale of the flag and of the
        /// you-are-here label.
        /// </summary>
        float                   mTimer;

        TGUIManager             mGuiManager;
        TPurchaseMenu           mPurchaseMenu;

        /// <summary>
        /// Screen position of the route image; every path point is relative to it.
        /// </summary>
        static Vector2 sPathOffset = new Vector2(155.0f, 144.0f);
        /// <summary>
        /// Stop positions inside the route image; index 0 is the start and is labelled S.
        /// </summary>
        static Vector2[] sPathPoints = new Vector2[] 
        {
            new Vector2(15.0f, 78.0f),
            new Vector2(115.0f, 127.0f),
            new Vector2(202.0f, 214.0f),
            new Vector2(322.0f, 252.0f),
            new Vector2(442.0f, 257.0f),
            new Vector2(577.0f, 255.0f),
            new Vector2(718.0f, 306.0f),
            new Vector2(834.0f, 392.0f),
        };
        /// <summary>
        /// Origin for the player picture and its frame, so both are centred on the marker point.
        /// </summary>
        static Vector2 sPictureCenter = new Vector2(32, 32);
        static Color sClearedColor = new Color(255, 200, 100);
        static Color sNotClearedColor = Color.SkyBlue;
        /// <summary>
        /// Shift from a stop point to its mark's top-left: stop 0 lands at (155 + 15 - 22, 144 + 78
        /// - 22) = (148, 200).
        /// </summary>
        static int sLevelMarkOffset = 22;

        //--------------------------------------------------------------
        public TArcadeRoadState(int level)
            : base()
        {
            mLevel = level;
            // Start the marker at the previous stop; level 1 starts at the S point.
            mCurrentPoint = sPathPoints[mLevel - 1];
        }

        //--------------------------------------------------------------
        public override void OnEnter(TGameStateManager gameStateManager)
        {
            base.OnEnter(gameStateManager);
            
            // Runs before the loads below, so this state's content is loaded after the reset.
            ResetWorldAndUnloadResources();

            TBaseGame game = BaseGame;
            ContentManager content = game.Content;

            mFont = content.Load<SpriteFont>("Arial");
            mSkin = content.Load<Texture2D>("Texture/AvatarSnowWar_GUI_export");
            mInGameSkin = content.Load<Texture2D>("Texture/AvatarSnowWar_inGame_export");
            mTitleSkin = content.Load<Texture2D>("Texture/ASW_GUI_titles");
            mBackground = content.Load<Texture2D>("Texture/ASW_GUI_Bkgd");
            mPathBackground = content.Load<Texture2D>("Texture/ASW_arcade_route");

            mSnowEffector = new TSnowEffector(game);
            mSnowEffector.SetRandomSnowType();
            mSnowEffector.PromptSnow();

            mRingEffector = new TRingEffector(content.Load<Texture2D>("Texture/ring"));

            // Fetch the profile only when none is cached. If no signed-in gamer is found, it stays
            // null and DrawGamerPicture falls back to the built-in avatar.
            if (TStatics.sGamerProfiles[(int)TStatics.sPlayerIndex] == null)
            {
                SignedInGamer gamer =
                    THelper.GetSignedInGamer(TStatics.sPlayerIndex);
                if (gamer != null)
                {
                    TStatics.UpdateGamerProfile(
                        (int)TStatics.sPlayerIndex, gamer);
                }
            }
            // Needs mSkin to be loaded above, and must run before Update reads mPurchaseMenu.
            SetupGUI();
        }

        //--------------------------------------------------------------
        public override void OnExit()
        {
            base.OnExit();
        }

        //--------------------------------------------------------------
        bool IsTrialModeEnd()
        {
            // True only in trial mode from level 5 upward; confirming then opens the purchase menu
            // instead of the fight.
            return (Guide.IsTrialMode && (mLevel >= 5)) ? true : false;
        }

        //--------------------------------------------------------------
        public override void Update(float dt)
        {
            base.Update(dt);

            mTimer += dt;

            if (CanInput())
            {
                // While the menu is open, the marker does not move and route input is ignored;
                // only the GUI manager is updated.
                if (mPurchaseMenu.IsActive == true)
                {
                    if (IsTrialModeEnd() == true)
                    {
                        mGuiManager.Update(dt);
                    }
                    else
                    {
                        // The trial limit no longer applies, so the menu is closed and route input
                        // resumes on the next frame.
                        mPurchaseMenu.Deactivate();
                    }
                }
                else
                {
                    // Step passed to BlendFloat, 100 per second: at dt 0.016 it is 1.6.
                    float speed = dt * 100.0f;
                    bool isPositionEnded;
                    // Each axis blends separately toward the target stop. The results are ANDed,
                    // so the slide counts as ended only when both calls report done.
                    isPositionEnded = TBlendButtonGroup.BlendFloat(ref mCurrentPoint.X, mCurrentPoint.X, sPathPoints[mLevel].X, speed);
                    isPositionEnded &= TBlendButtonGroup.BlendFloat(ref mCurrentPoint.Y, mCurrentPoint.Y, sPathPoints[mLevel].Y, speed);
                    mIsBlendingEnded = isPositionEnded;

                    // Runs after the blend, so a skip puts the marker on the target and the next
                    // Update reports the slide ended.
                    ProcessInput(dt);
                }
            }

            // Effects keep animating even while the menu is open or input is blocked.
            mSnowEffector.Update(dt);
            mRingEffector.Update(dt);
        }
  
        //--------------------------------------------------------------
        public override void Draw(float dt)
        {
            base.Draw(dt);
        }

        //--------------------------------------------------------------
        public override void DrawInterface(float dt)
        {
            base.DrawInterface(dt);

            TBaseGame game = BaseGame;
            SpriteBatch sb = game.SpriteBatch;

            // Draw order sets the layering: background, ring effect, route image, marks and player
            // picture, title, button hint, logo.
            sb.Begin();
            
            sb.Draw(mBackground, Vector2.Zero, Color.White);

            mRingEffector.Draw(sb);

            sb.Draw(mPathBackground, sPathOffset, Color.White);

            DrawGamerPicture(sb);

            TGUIHelper.DrawImageCentered(sb, mTitleSkin, 72, ref TRects.sRect[(int)TRects.TRectType.Arcade], Color.White);

            Vector2 pos = new Vector2(800, 600);
            // The hint reads Skip until the slide ends, then Continue.
            TGUIHelper.DrawButtonInstruction(sb, mSkin, mFont, ref pos, TRects.TButtonRectType.A, (mIsBlendingEnded == true) ? "Continue" : "Skip");
            sb.Draw(mSkin, new Vector2(128, 590), TRects.sRect[(int)TRects.TRectType.Logo], Color.White);

            sb.End();

            // Snow is drawn after End, outside this batch, over everything above.
            mSnowEffector.Draw();

            if (mPurchaseMenu.IsActive == true)
            {
                // The popup comes last so it sits above the route and the snow.
                mGuiManager.DrawPopup(dt);
            }
        }

        //--------------------------------------------------------------
        void SetupGUI()
        {
            TBaseGame game = BaseGame;

            // Builds a GUI manager for this state from mSkin and a set of button and panel rects
            // from TRects; the purchase menu is created on top of it.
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

            mPurchaseMenu = new TPurchaseMenu(mGuiManager, this);
        }

        //--------------------------------------------------------------
        void ProcessInput(float dt)
        {
            TInputManager inputManager = BaseGame.InputManager;

            ProcessKeyboardInput(inputManager, dt);
            ProcessGamepadInput(inputManager, dt);
        }

        //--------------------------------------------------------------
        void ProcessKeyboardInput(TInputManager inputManager, float dt)
        {
            // Keypad plus moves to the next stop and wraps to the first level after the last.
            if (inputManager.HasKeyPressed(Keys.Add))
            {
                // mCurrentPoint is left unchanged, so the marker slides from where it is toward
                // the new stop. With eight stops, 7 steps to 8, which wraps to 1.
                mLevel++;
                if (mLevel >= sPathPoints.Length)
                {
                   mLevel = 1;
                }
            }

            if (inputManager.HasKeyPressed(Keys.Enter))
            {
                // Enter mirrors the A button without the sound: the first press skips the slide,
                // then it continues or, at the trial limit, opens the purchase menu.
                if (mIsBlendingEnded == true)
                {
                    if (IsTrialModeEnd() == true)
                    {
                        mPurchaseMenu.Activate();
                    }
                    else
                    {
                        SetActiveGameState(new TArcadePrepareFightState(mLevel));
                    }
                }
                else
                {
                    // Jump straight to the target; the next Update's blend then reports the slide
                    // ended.
                    mCurrentPoint = sPathPoints[mLevel];
                }
            }
        }

        //--------------------------------------------------------------
        void ProcessGamepadInput(TInputManager inputManager, float dt)
        {
            if (inputManager.HasButtonPressedForAll(Buttons.A))
            {
                // The cue plays on every A press, whether it skips or continues.
                TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Change);

                if (mIsBlendingEnded == true)
                {
                    if (IsTrialModeEnd() == true)
                    {
                        if (mPurchaseMenu.IsActive == false)
                        {
                            mPurchaseMenu.Activate();
                        }
                    }
                    else
                    {
                        SetActiveGameState(new TArcadePrepareFightState(mLevel));
                    }
                }
                else
                {
                    mCurrentPoint = sPathPoints[mLevel];
                }
            }
        }

        //--------------------------------------------------------------
        void UpdateGUI(float dt)
        {

        }

        //--------------------------------------------------------------
        void DrawTopIcons(SpriteBatch sb)
        {

        }

        //--------------------------------------------------------------
        void DrawGamerPicture(SpriteBatch sb)
        {
            Vector2 pos = Vector2.Zero;

            Vector2 shadowPos = Vector2.Zero;

            // Cleared stops: every index below mLevel, including the one the marker is leaving.
            for (int i = 0; i < mLevel; i++)
            {
                // The overlay is drawn in the cleared colour at the shifted point, and the plain
                // mark 3 pixels up and left on top of it, so the tinted overlay shows below and to
                // the right.
                pos.X = sPathOffset.X + sPathPoints[i].X - sLevelMarkOffset;
                pos.Y = sPathOffset.Y + sPathPoints[i].Y - sLevelMarkOffset;
                sb.Draw(mSkin, 
                    pos, 
                    TRects.sRect[(int)TRects.TRectType.LevelMarkOverlay], 
                    sClearedColor);

                pos.X -= 3;
                pos.Y -= 3;
                sb.Draw(mSkin,
                    pos,
                    TRects.sRect[(int)TRects.TRectType.LevelMark],
                    Color.White);


                // The label sits 16 pixels right and 5 down from the mark: 22 / 2 is 11 in integer
                // division, plus 5.
                shadowPos.X = pos.X + sLevelMarkOffset/2 + 5;
                shadowPos.Y = pos.Y + 5;

                string levelString = i.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                // Stop 0 is the start and shows S rather than 0.
                if (i == 0)
                {
                    levelString = "S";
                }

                TGUIManager.DrawStringWithOutline(sb, mFont,
                            levelString, ref shadowPos, Color.White);
            
                // Flag on the stop just left, skipped when that stop is the start. Its scale
                // pulses between 0.9 and 1.0 and repeats every pi/4 seconds, about 0.79.
                if ((i == mLevel - 1) && (i != 0))
                {
                        sb.Draw(mSkin, new Vector2(pos.X + 25, pos.Y + 75),
                            TRects.sRect[(int)TRects.TRectType.Flag],
                            Color.White,
                            0,
                            new Vector2(45, 22),
                            0.9f + Math.Abs((float)Math.Sin(mTimer * 4)) * 0.1f,
                            SpriteEffects.None, 0);
                }
            }

            // Stops from mLevel on, including the target, are drawn in the not-cleared colour with
            // plain numeric labels.
            for (int i = mLevel; i < sPathPoints.Length; i++)
            {
                pos.X = sPathOffset.X + sPathPoints[i].X - sLevelMarkOffset;
                pos.Y = sPathOffset.Y + sPathPoints[i].Y - sLevelMarkOffset;
                sb.Draw(mSkin, 
                    pos, 
                    TRects.sRect[(int)TRects.TRectType.LevelMarkOverlay], 
                    sNotClearedColor);

                pos.X -= 3;
                pos.Y -= 3;
                sb.Draw(mSkin,
                    pos,
                    TRects.sRect[(int)TRects.TRectType.LevelMark],
                    Color.White);


                shadowPos.X = pos.X + sLevelMarkOffset/2 + 5;
                shadowPos.Y = pos.Y + 5;
                TGUIManager.DrawStringWithOutline(sb, mFont,
                            i.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat), ref shadowPos, Color.White);
            }

            Vector2 playerPos = Vector2.Zero;
            // Marker converted to screen space and truncated to whole pixels.
            playerPos.X = (int)(mCurrentPoint.X + sPathOffset.X);
            playerPos.Y = (int)(mCurrentPoint.Y + sPathOffset.Y);

            // Uses the gamer picture when a profile was cached in OnEnter, otherwise the
            // Avatar_man rect from the in-game sheet.
            if (TStatics.sGamerProfiles[(int)TStatics.sPlayerIndex] != null)
            {
                sb.Draw(TStatics.sGamerProfiles[(int)TStatics.sPlayerIndex].GamerPicture,
                    playerPos,
                    null,
                    Color.White,
                    0,
                    sPictureCenter,
                    1.0f,
                    SpriteEffects.None,
                    1.0f);
            }
            else
            {
                sb.Draw(mInGameSkin, playerPos,
                        TRects.sRect[(int)TRects.TRectType.Avatar_man],
                        Color.White,
                        0,
                        sPictureCenter,
                        1.0f,
                        SpriteEffects.None,
                        1.0f);
            }


            // Circle frame drawn one pixel up and left of the picture, with the same origin.
            playerPos.X -= 1;
            playerPos.Y -= 1;
            sb.Draw(mInGameSkin, playerPos,
                    TRects.sRect[(int)TRects.TRectType.Circle],
                    Color.White,
                    0,
                    sPictureCenter,
                    1.0f,
                    SpriteEffects.None,
                    1.0f);

            // You-are-here label 20 pixels left of and 65 below the marker. It pulses faster than
            // the flag, repeating every pi/6 seconds, about 0.52.
            playerPos.X -= 20;
            playerPos.Y += 65;
            sb.Draw(mSkin, playerPos,
                TRects.sRect[(int)TRects.TRectType.YouAreHere],
                Color.White,
                0,
                new Vector2(45, 22),
                0.9f + Math.Abs((float)Math.Sin(mTimer * 6)) * 0.1f,
                SpriteEffects.None, 0);
        }
    }
}
