/*
 * Runs the lobby screen where up to four gamepads join a versus match. Each frame, Update reads
 * every pad. A joins with the signed-in profile, or opens the sign-in guide and flags the pad so
 * UpdateParticipation can finish the join once a gamer appears. X and Y join with a random male or
 * female name. B returns to the title, and Start goes to versus setup. Joins are stored in shared
 * static arrays on TStatics. Once any entry is a Player, a ten-second countdown starts. It moves
 * to versus setup when it expires, or as soon as the count of Player entries equals the count of
 * connected pads. DrawInterface draws four panels around the screen centre, a countdown circle,
 * and an additive rim that animates each second.
 */
using System;
using System.Globalization;

using Burst.Game;
using Burst.GUI;
using Burst.System;
using Burst.Graphics;

using SnowWar.Game;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace SnowWar.GameState
{
    public class TSelectGamepadState : TGameState
    {
        #region Fields

        private SpriteFont mFont;

        /// <summary>
        /// Texture atlases; regions are picked with the rectangles in TRects.
        /// </summary>
        private Texture2D mSkin, mTitleSkin, mInGameSkin;

        private Texture2D mBackground;

        private float mTimer;

        /// <summary>
        /// Set to |cos(mTimer)| each update, so join text pulses between 0 and 1 with a period of
        /// pi seconds.
        /// </summary>
        private float mAlpha;

        /// <summary>
        /// Becomes true once any pad has joined and is never reset to false in this class.
        /// </summary>
        private bool mIsCounting;

        private float mCountDownTimer = 10.0f;

        /// <summary>
        /// One flag per pad, set when A opened the sign-in guide for that pad.
        /// </summary>
        private bool[] mHasTrySignInJoin;

        private static Vector2 sCenter = new Vector2(640, 360);

        private static float sWidth = 422;

        private static float sHeight = 168;

        private static float sCircleRadius = 30;

        /// <summary>
        /// Panel left-tops in pad order: top-left, top-right, bottom-left, bottom-right. Each panel
        /// is 422 by 168 and sits 45 pixels (1.5 times the radius) from the centre on both axes,
        /// leaving room for the countdown circle. Pad 0 gets (640 - 422 - 45, 360 - 168 - 45) =
        /// (173, 147).
        /// </summary>
        private static Vector2[] sLeftTops =
        {
            new Vector2(sCenter.X - sWidth - sCircleRadius * 1.5f, sCenter.Y - sHeight - sCircleRadius * 1.5f),

            new Vector2(sCenter.X + sCircleRadius * 1.5f, sCenter.Y - sHeight - sCircleRadius * 1.5f),

            new Vector2(sCenter.X - sWidth - sCircleRadius * 1.5f, sCenter.Y + sCircleRadius * 1.5f),

            new Vector2(sCenter.X + sCircleRadius * 1.5f, sCenter.Y + sCircleRadius * 1.5f),
        };

        /// <summary>
        /// Quarter-turn rotations, one per rim corner, matched by index with sRimPositions.
        /// </summary>
        private static float[] sRotations =
        {
            0, (float)Math.PI / 2.0f, (float)Math.PI, (float)Math.PI * 3.0f / 2.0f
        };

        private static float sHalfRimHalfWidth = 15;

        /// <summary>
        /// Thresholds on the fractional part of the countdown that decide which rim corner is
        /// fading, one quarter second each.
        /// </summary>
        private static float[] sTimeOffsets =
        {
            1.0f, 0.75f , 0.50f, 0.25f
        };

        /// <summary>
        /// Rim corner positions 15 pixels from the centre, in order: top-right, bottom-right,
        /// bottom-left, top-left. Each piece is rotated about sRimCenter, so the same rim image
        /// faces outward at each corner.
        /// </summary>
        private static Vector2[] sRimPositions =
        {
            new Vector2(sCenter.X + sHalfRimHalfWidth, sCenter.Y - sHalfRimHalfWidth),

            new Vector2(sCenter.X + sHalfRimHalfWidth, sCenter.Y + sHalfRimHalfWidth),

            new Vector2(sCenter.X - sHalfRimHalfWidth, sCenter.Y + sHalfRimHalfWidth),

            new Vector2(sCenter.X - sHalfRimHalfWidth, sCenter.Y - sHalfRimHalfWidth),
        };

        private static Vector2 sRimCenter = new Vector2(15, 15);

        #endregion

        #region Constructors

        public TSelectGamepadState()
        {
            // One slot per pad, matching PlayerIndex One to Four.
            mHasTrySignInJoin = new bool[4] { false, false, false, false };
        }

        #endregion

        #region State Methods

        public override void OnEnter(TGameStateManager gameStateManager)
        {
            base.OnEnter(gameStateManager);

            ContentManager lContentManager = this.BaseGame.Content;

            mFont = lContentManager.Load<SpriteFont>("GUI");

            mSkin = lContentManager.Load<Texture2D>("Texture/AvatarSnowWar_GUI_export");

            mTitleSkin = lContentManager.Load<Texture2D>("Texture/ASW_GUI_titles");

            mInGameSkin = lContentManager.Load<Texture2D>("Texture/AvatarSnowWar_inGame_export");

            mBackground = lContentManager.Load<Texture2D>("Texture/ASW_GUI_Bkgd");

            TStatics.ClearCachedData();
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // While the guide is shown, the state does nothing: the pulse timer stops, input is
            // ignored and the countdown pauses.
            if (Guide.IsVisible)
            {
                return;
            }

            mTimer += dt;

            mAlpha = (float)Math.Abs(Math.Cos(mTimer));

            if (CanInput() == false)
            {
                return;
            }
            
            UpdateInput(dt);
                
            UpdateParticipation(dt);

            // If a state change is already under way after input handling, the countdown is
            // skipped so it does not request another one.
            if (IsGameExiting || IsGameExited)
            {
                return;
            }

            UpdateCountDown(dt);          
        }

        public override void Draw(float dt)
        {
            base.Draw(dt);

            
        }

        public override void DrawInterface(float dt)
        {
            base.DrawInterface(dt);

            SpriteBatch lSpriteBatch = this.BaseGame.SpriteBatch;

            lSpriteBatch.Begin();

             // Draw Background.
             
            lSpriteBatch.Draw(mBackground, Vector2.Zero, Color.White);

            // Draw Icons

            DrawIcons(lSpriteBatch, dt);

            // Draw Count Down

            DrawCountDown(lSpriteBatch);

            #region DrawTitle & Control Instruction
             
            TGUIHelper.DrawImageCentered(lSpriteBatch, mTitleSkin, 72, ref  TRects.sRect[(int)TRects.TRectType.Versus], Color.White);
                     
            // Button hints share the row at y = 330: Start at x = 795 and B at x = 295.
            Vector2 lLeftTop = new Vector2(795, 330);

            // Draw start button instruction.

            TGUIHelper.DrawButtonInstruction(lSpriteBatch, mSkin, mFont, ref lLeftTop,
                 TRects.TButtonRectType.Start, "Start Game");

            // Draw cancel button instruction.

            lLeftTop.X = 295;
            TGUIHelper.DrawButtonInstruction(lSpriteBatch, mSkin, mFont, ref lLeftTop,
                 TRects.TButtonRectType.B, "Back To Title");             
            
            #endregion

            lSpriteBatch.End();

            // Count additive.

            if (mIsCounting)
            {
                // The rim needs a separate batch because the blend state is fixed per Begin/End
                // pair. Additive blending makes it glow over the circle.
                lSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                DrawCountDownAdditive(lSpriteBatch);
                lSpriteBatch.End();

            }
            
        }

        private void DrawIcons(SpriteBatch sb, float dt)
        {
             TInputManager lInputManager = this.BaseGame.InputManager;

            // Draw icons.

            for (int iPlayer = 0; iPlayer < 4; iPlayer++)
            {
                DrawPlayerInfo(sb, (PlayerIndex)iPlayer, lInputManager);
            }            

        }

        private void DrawPlayerInfo(SpriteBatch sb, PlayerIndex playerIndex,
            TInputManager inputManager)
        {

            Vector2 lLeftTop = sLeftTops[(int)playerIndex];

            Color lColor = Color.White;

            // Sprite group 2 holds the panel frame as three vertical pieces: top, a stretchable
            // middle and bottom.
            int lIconRectIndex = 2;

            // Draw icon part 0.

            sb.Draw(mSkin, lLeftTop, TRects.sRects[lIconRectIndex][0], lColor);

            // Draw icon part 1.

            lLeftTop.Y += TRects.sRects[lIconRectIndex][0].Height;

            // The middle piece is stretched so the three pieces total sHeight: 168 minus the top
            // and bottom heights.
            Rectangle lRect = new Rectangle((int)lLeftTop.X, (int)lLeftTop.Y,
                TRects.sRects[lIconRectIndex][1].Width,
                (int)(sHeight - TRects.sRects[lIconRectIndex][0].Height - TRects.sRects[lIconRectIndex][2].Height));

            sb.Draw(mSkin, lRect, TRects.sRects[lIconRectIndex][1], lColor);

            // Draw icon part 2.

            lLeftTop.Y += lRect.Height;

            sb.Draw(mSkin, lLeftTop, TRects.sRects[lIconRectIndex][2], lColor);

            // Draw Number

            String lText;

            Vector2 lTextSize;

            // Joined pads get a "1P" to "4P" label, centred on the panel and 5 pixels below its
            // top.
            if (TStatics.sParticipationTypes[(int)playerIndex] == TParticipationType.Player)
            {
                lLeftTop = sLeftTops[(int)playerIndex];

                lLeftTop.X += sWidth / 2;

                lLeftTop.Y += 5;

                lText = (1 + (int)playerIndex).ToString(CultureInfo.InvariantCulture.NumberFormat) + 'P';

                lTextSize = mFont.MeasureString(lText);

                lLeftTop.X -= lTextSize.X / 2;

                TGUIManager.DrawStringWithOutline(sb, mFont, lText, ref lLeftTop, Color.Orange);                
            }           

            // Draw user pic.

            lLeftTop = sLeftTops[(int)playerIndex];

            lLeftTop.X += 20;

            lLeftTop.Y += 50;

            Texture2D lPlayerPic = mSkin;

            bool lIsCustomDefinedPlayerPic = false;

            // A pad with a gamer profile shows its gamer picture. Otherwise the question-mark
            // region of the skin is shown.
            if (TStatics.sGamerProfiles[(int)playerIndex] != null)
            {
                lPlayerPic = TStatics.sGamerProfiles[(int)playerIndex].GamerPicture;

                lIsCustomDefinedPlayerPic = true;
            }
            
            if (lIsCustomDefinedPlayerPic)
            {
                // A null source rectangle draws the whole gamer picture.
                sb.Draw(lPlayerPic, lLeftTop, null, lColor);
            }
            else
            {            
                 sb.Draw(lPlayerPic, lLeftTop, TRects.sRect[(int)TRects.TRectType.QuestionMark], lColor);                
            }

            // Draw generic user pic rim.

            sb.Draw(mInGameSkin, lLeftTop, TRects.sRect[(int)TRects.TRectType.GamerPictureOverlay],  lColor);
            
            // Draw player name.

            if (TStatics.sParticipationTypes[(int)playerIndex] == TParticipationType.Player
                && TStatics.sGamerTags[(int)playerIndex] != null)
            {
                // The name is placed 100 pixels right of and 45 pixels below the picture's
                // left-top.
                lLeftTop.X += 100;
                
                lLeftTop.Y += 45;

                TGUIManager.DrawStringWithOutline(sb, mFont, TStatics.sGamerTags[(int)playerIndex],
                    ref lLeftTop, Color.White, 1.0f, 0.9f);
            }

            // Draw Join instruction.

              lLeftTop.X = sLeftTops[(int)playerIndex].X + 20 + sWidth / 2;

            // Anchors the status text near the middle of the panel's right part: 20 + width / 2
            // across and 50 + height / 4 down from the panel's left-top.
            lLeftTop.Y = sLeftTops[(int)playerIndex].Y + 50 + sHeight / 4;

            // The status text and button icons pulse with mAlpha.
            lColor = new Color(Color.White, mAlpha);

            if (inputManager.IsGamePadConnected(playerIndex) == false)
            {
                lText = "Gamepad Disconnected";

                lTextSize = mFont.MeasureString(lText);

                lLeftTop.X -= lTextSize.X / 2;

                TGUIManager.DrawStringWithOutline(sb, mFont, lText, ref lLeftTop, lColor);
            }
            else
            {
                // Join choices are shown only while the pad is still in the None state. After
                // joining, the panel shows just the name.
                if (TStatics.sParticipationTypes[(int)playerIndex] == TParticipationType.None)
                {
                    // The blank lines space the three options so the button icons drawn 40 pixels
                    // apart line up with them.
                    lText = "Join with Profile " + '\n' + '\n' +
                            "Join with Random Male Avatar " + '\n' + '\n' +
                            "Join with Random Female Avatar";

                    lTextSize = mFont.MeasureString(lText);

                     lLeftTop.X -= 75;

                    lLeftTop.Y -= 50;

                    TGUIManager.DrawStringWithOutline(sb, mFont, lText, ref lLeftTop,
                           lColor, 1.0f, 0.7f);

                    // Icons sit 50 pixels left of and 17 pixels above the text start, then step
                    // down 40 pixels each for A, X and Y, matching the option order.
                    lLeftTop.X -= 50;

                    lLeftTop.Y -= 17;
                     
                    sb.Draw(mSkin, lLeftTop, TRects.sButtonRect[(int)TRects.TButtonRectType.A], lColor);                             

                    lLeftTop.Y += 40;

                    sb.Draw(mSkin, lLeftTop, TRects.sButtonRect[(int)TRects.TButtonRectType.X], lColor);

                    lLeftTop.Y += 40;

                    sb.Draw(mSkin, lLeftTop, TRects.sButtonRect[(int)TRects.TButtonRectType.Y], lColor);
                }
            } 
        }

        private void DrawCountDown(SpriteBatch sb)
        {
            // Draw background.

            Vector2 lLeftTop = sCenter;

            // The circle is drawn with its left-top 32 pixels up and left of the screen centre.
            lLeftTop.X -= 32;
            lLeftTop.Y -= 32;

            sb.Draw(mSkin, lLeftTop, TRects.sRect[(int)TRects.TRectType.BlackCircle], Color.White);

            if (mIsCounting)
            {
                // Truncates, so 9.4 seconds shows "9".
                String lText = ((int)mCountDownTimer).ToString(CultureInfo.InvariantCulture.NumberFormat);

                Vector2 lTextSize = mFont.MeasureString(lText);

                lLeftTop.X = sCenter.X - lTextSize.X / 2;

                lLeftTop.Y = sCenter.Y - lTextSize.Y / 2;

                Color lColor = Color.White;

                // During the first second the digit fades with the timer. At 9.5 the "9" is drawn
                // at alpha 0.5. From 9.0 down, digits are fully opaque.
                if (mCountDownTimer > 9.0f)
                {
                    lColor = new Color(lColor, mCountDownTimer - 9.0f);
                }

                sb.DrawString(mFont, lText, lLeftTop, lColor);
             
            }
        }

        private void DrawCountDownAdditive(SpriteBatch sb)
        {            
            // Draw rim.

            float lDecimalPart = mCountDownTimer - (int)mCountDownTimer;

            float lAlpha = 1.0f;

            int lCornerIndex = 0;

            // Searching from index 3 down picks the smallest threshold above the fraction.
            // Example: a fraction of 0.6 skips 0.25 and 0.5 and stops at 0.75, so corner 1 fades
            // with alpha (0.6 - 0.75 + 0.25) * 4 = 0.4. As the fraction falls from 1 to 0 each
            // second, the fading corner moves from 0 to 3 and its alpha drops from 1 to 0 within
            // each quarter.
            for (int itr = 3; itr >= 0; itr--)
            {
                if (lDecimalPart < sTimeOffsets[itr])
                {
                    lCornerIndex = itr;

                    lAlpha = (lDecimalPart - sTimeOffsets[itr] + 0.25f) * 4;

                    break;
                }                
            }

            // All other corners are drawn fully opaque.
            for (int corner = 0; corner < 4; corner++)
            {
                Color color = Color.Aquamarine;

                if (corner == lCornerIndex)
                {
                    color = new Color(color, lAlpha);
                }

                sb.Draw(mSkin, sRimPositions[corner], TRects.sRect[(int)TRects.TRectType.WhiteRim],
                   color, sRotations[corner], sRimCenter, 1, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// For each pad the buttons are tested in the order A, X, Y, B with else-if, so at most one
        /// of them acts per pad per frame. A join overwrites whatever that pad had before, and
        /// pressing again re-joins.
        /// </summary>
        private void UpdateInput(float dt)
        {
            TInputManager lInputManager = this.BaseGame.InputManager;

            for (int iitr = 0; iitr < 4; iitr++)
            {
                PlayerIndex playerIndex = (PlayerIndex)iitr;

                // Check start input.

                if (lInputManager.HasButtonPressed(playerIndex, Buttons.A))
                {
                    // Add player. Check device sign in.

                    if (THelper.IsControllerSignedIn(playerIndex))
                    {
                        // A pad reported as signed in can still yield no gamer. Both that case and
                        // the not-signed-in case open the sign-in guide.
                        SignedInGamer lSignedInGamer = THelper.GetSignedInGamer(playerIndex);

                        if (lSignedInGamer != null)
                        {
                            TStatics.sParticipationTypes[iitr] = TParticipationType.Player;

                            TStatics.sGamerTags[iitr] = lSignedInGamer.Gamertag;

                            // Read profile directly

                            TStatics.UpdateGamerProfile(iitr, lSignedInGamer);
                        }
                        else
                        {
                            if (Guide.IsVisible == false)
                            {
                                // Opens the guide with four panes, allowing local profiles, unless
                                // it is already visible. The pad is then flagged for
                                // UpdateParticipation.
                                Guide.ShowSignIn(4, false);

                                mHasTrySignInJoin[iitr] = true;
                            }
                        }
                    }
                    else
                    {
                        if (Guide.IsVisible == false)
                        {
                            Guide.ShowSignIn(4, false);

                            mHasTrySignInJoin[iitr] = true;
                        }
                    }
                }
                else if (lInputManager.HasButtonPressed(playerIndex, Buttons.X))
                {
                    // Add random male player.

                    TStatics.sRandomBodyType[iitr] = AvatarBodyType.Male;

                    TStatics.sParticipationTypes[iitr] = TParticipationType.Player;

                    TStatics.sGamerTags[iitr] = TStatics.GetRandomName(AvatarBodyType.Male);

                    // Clearing the profile makes the panel show the question-mark picture, and
                    // sIsRandomBody marks the pad for a random body of the chosen type.
                    TStatics.sGamerProfiles[iitr] = null;

                    TStatics.sIsRandomBody[iitr] = true;
                }
                else if (lInputManager.HasButtonPressed(playerIndex, Buttons.Y))
                {
                    // Add random female player.

                    TStatics.sRandomBodyType[iitr] = AvatarBodyType.Female;

                    TStatics.sParticipationTypes[iitr] = TParticipationType.Player;

                    TStatics.sGamerTags[iitr] = TStatics.GetRandomName(AvatarBodyType.Female);

                    TStatics.sGamerProfiles[iitr] = null;

                    TStatics.sIsRandomBody[iitr] = true;
                }
                else if (lInputManager.HasButtonPressed(playerIndex, Buttons.B))
                {
                    // Back to title.

                    SetActiveGameState(new TTitleState());
                }
            }

            // Check start button pressed.

            if (lInputManager.HasButtonPressedForAll(Buttons.Start))
            {
                // Start leaves the lobby at once, without waiting for the countdown.
                SetActiveGameState(new TVersusSetupState());
            }            
        }

        /// <summary>
        /// Polls every flagged pad each frame. Once GetSignedInGamer returns a gamer, the pad joins
        /// with that profile and its flag clears. If sign-in never succeeds, the flag stays set, so
        /// a later sign-in on that pad still joins it.
        /// </summary>
        private void UpdateParticipation(float dt)
        {
            for (int iParticipant = 0; iParticipant < mHasTrySignInJoin.Length; iParticipant++)
            {
                if (mHasTrySignInJoin[iParticipant])
                {
                    SignedInGamer lSignedInGamer = THelper.GetSignedInGamer((PlayerIndex)iParticipant);

                    if (lSignedInGamer != null)
                    {
                        mHasTrySignInJoin[iParticipant] = false;

                        TStatics.sParticipationTypes[iParticipant] = TParticipationType.Player;

                        TStatics.sGamerTags[iParticipant] = lSignedInGamer.Gamertag;

                        // Read profile directly

                        TStatics.UpdateGamerProfile(iParticipant, lSignedInGamer);
                    }
                }
            }
        }

        private void UpdateCountDown(float dt)
        {
            if (mIsCounting)
            {
                bool lIsCountDownDone = false;

                // Counts down only while counting. Time spent with the guide visible is not
                // included because Update returns earlier.
                mCountDownTimer -= dt;

                // Clamped to zero so the last drawn digit and rim fraction stay at 0 rather than
                // going negative.
                if (mCountDownTimer <= 0.0f)
                {
                    lIsCountDownDone = true;

                    mCountDownTimer = 0.0f;
                }

                if (lIsCountDownDone == false)
                {
                    // check all gamepad is plugging in

                    TInputManager lInputManager = this.BaseGame.InputManager;

                    // Early finish: with 2 pads connected and both entries set to Player, the
                    // state switches on the next update without waiting for the timer.
                    int lConnectedGamepadCount = lInputManager.GetConnectedGamePadCount();

                    int lSubmittedGamepadCount = 0;

                    for (int itr = 0; itr < TStatics.sParticipationTypes.Length; itr++)
                    {
                        if (TStatics.sParticipationTypes[itr] == TParticipationType.Player)
                        {
                            lSubmittedGamepadCount++;
                        }
                    }

                    lIsCountDownDone = (lSubmittedGamepadCount == lConnectedGamepadCount);
                }

                if (lIsCountDownDone)
                {
                    SetActiveGameState(new TVersusSetupState());
                }
            }
            else
            {
                // Check player presence.

                for (int itr = 0; itr < TStatics.sParticipationTypes.Length; itr++)
                {
                    // Counting starts when the first Player entry is found and restarts from 10
                    // seconds.
                    if (TStatics.sParticipationTypes[itr] == TParticipationType.Player)
                    {
                        mIsCounting = true;

                        mCountDownTimer = 10.0f;

                        break;
                    }
                }
            }
        }

        #endregion
    }
}
