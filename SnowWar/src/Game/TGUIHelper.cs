/*
 * Draws the game's 2D interface pieces with an XNA SpriteBatch, and builds two modal popup
 * layouts. Every shape comes from source rectangles in the TRects tables, indexed by enum value.
 * Horizontal bars and vertical menus are drawn as three slices: two fixed-size ends and a
 * stretched middle. Text, images and numbers are centred on the 1280x720 layout, whose horizontal
 * middle is 640. The static camera fields turn a 2D screen point into a world position when an
 * avatar model is drawn over the GUI.
 */
using Burst.GUI;
using Burst.System;
using Burst.Avatar;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System;

namespace SnowWar.Game
{
    public sealed class TGUIHelper
    {
        /// <summary>
        /// Place values used by DrawNumber, from hundred-millions down to tens; the final 0 marks
        /// the units digit, which is drawn from the remainder instead of by dividing.
        /// </summary>
        static int[] sValues = { 100000000, 10000000, 1000000, 100000, 10000, 1000, 100, 10, 0 };
        /// <summary>
        /// Horizontal step in pixels between the digit sprites that DrawNumber draws.
        /// </summary>
        static int sNumberWidth = 16;

        /// <summary>
        /// The camera sits 5.302 units in front of the origin on -Z and looks toward +Z at a point
        /// one unit up. DrawAvatar places avatars on the Z = 0 plane and turns them to face this
        /// position.
        /// </summary>
        public static Vector3 sCameraPosition = new Vector3(0.0f, 1.5f, -5.302f);
        public static Matrix sView = Matrix.CreateLookAt(sCameraPosition, new Vector3(0.0f, 1.0f, 0.0f), Vector3.Up);
        public static Matrix sProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), 1280.0f / 720.0f, 0.01f, 200.0f);
        /// <summary>
        /// Pixels per world unit; with it the 1280x720 screen spans 8 by 4.5 world units
        /// (sScreenWidth and sScreenHeight).
        /// </summary>
        static float sCoordinateFactor = 160.0f;
        public static float sScreenWidth = 1280.0f / sCoordinateFactor;
        public static float sScreenHeight = 720.0f / sCoordinateFactor;

        /// <summary>
        /// Registers a button hit area on the manager, keyed by the enum member's name (e.g.
        /// "MiddleButton"), with the single rectangle stored at that enum index in TRects.sRect.
        /// </summary>
        public static void AddRect(TGUIManager guiManager, TRects.TRectType rectType)
        {
            guiManager.AddButtonBound(rectType.ToString(), new Rectangle[] { TRects.sRect[(int)rectType] });
        }

        /// <summary>
        /// Draws the bar stretched over destRect: left cap, tiled middle, right cap. The right cap
        /// uses the left cap's width. With a 10 px cap and a width of 50, the caps take 10 px each
        /// and the middle fills X+10 to X+40. If the width is 20 or less there is no middle, and
        /// the two caps split the width between them.
        /// </summary>
        public static void DrawBar(SpriteBatch sb, Texture2D skin, Rectangle destRect, TRects.TRectsType rectsType)
        {
            Rectangle[] barRecs = TRects.sRects[(int)rectsType];

            int height = destRect.Height;
            int mBWidth = Math.Max(0, destRect.Width - barRecs[(int)TRects.TSubRectType.LeftRect].Width * 2);
            // If no middle fits, the left cap takes half the width, rounded down. With a width of
            // 15 it gets 7 px.
            int lBWidth = (mBWidth == 0) ? (destRect.Width / 2) : barRecs[(int)TRects.TSubRectType.LeftRect].Width;

            Rectangle destRectFragment = new Rectangle(destRect.X, destRect.Y, lBWidth, height);
            sb.Draw(skin, destRectFragment, barRecs[(int)TRects.TSubRectType.LeftRect], Color.White);

            // Draw middle bar
            if (mBWidth > 0)
            {
                destRectFragment = new Rectangle(destRect.X + lBWidth, destRect.Y, mBWidth, height);
                sb.Draw(skin, destRectFragment, barRecs[(int)TRects.TSubRectType.MiddleRect], Color.White);
            }

            // The right cap gets the rest of the width (15 - 7 = 8), so the caps meet exactly even
            // when the width is odd.
            if (mBWidth == 0)  // avoid overlapping
                lBWidth = destRect.Width - lBWidth;
            destRectFragment = new Rectangle(destRect.Right - lBWidth, destRect.Y, lBWidth, height);
            sb.Draw(skin, destRectFragment, barRecs[(int)TRects.TSubRectType.RightRect], Color.White);
        }

        /// <summary>
        /// Same three-slice layout as the Rectangle overload. Here the height is taken from the
        /// left cap's source rectangle, so the bar is never stretched vertically, and the right
        /// edge is left + width.
        /// </summary>
        public static void DrawBar(SpriteBatch sb, Texture2D skin, int left, int top, int width, TRects.TRectsType rectsType)
        {
            Rectangle[] barRecs = TRects.sRects[(int)rectsType];

            int height = barRecs[(int)TRects.TSubRectType.LeftRect].Height;
            int mBWidth = Math.Max(0, width - barRecs[(int)TRects.TSubRectType.LeftRect].Width * 2);
            int lBWidth = (mBWidth == 0) ? (width / 2) : barRecs[(int)TRects.TSubRectType.LeftRect].Width;

            Rectangle destRect = new Rectangle(left, top, lBWidth, height);
            sb.Draw(skin, destRect, barRecs[(int)TRects.TSubRectType.LeftRect], Color.White);

            // Draw middle bar
            if (mBWidth > 0)
            {
                destRect = new Rectangle(left + lBWidth, top, mBWidth, height);
                sb.Draw(skin, destRect, barRecs[(int)TRects.TSubRectType.MiddleRect], Color.White);
            }

            if (mBWidth == 0)  // avoid overlapping
                lBWidth = width - lBWidth;
            destRect = new Rectangle(left + width - lBWidth, top, lBWidth, height);
            sb.Draw(skin, destRect, barRecs[(int)TRects.TSubRectType.RightRect], Color.White);
        }

        /// <summary>
        /// Centres the image horizontally on x, with y as its top edge. rect and color are passed
        /// by ref only to avoid copying; neither is changed.
        /// </summary>
        public static void DrawImageCentered(SpriteBatch sb, Texture2D texture, int x, int y, ref Rectangle rect, ref Color color)
        {
            x = x - rect.Width / 2;
            sb.Draw(texture, new Vector2(x, y), rect, color);
        }

        /// <summary>
        /// Centres the image on the screen's horizontal middle (640 of 1280), with its top at the
        /// given height.
        /// </summary>
        public static void DrawImageCentered(SpriteBatch sb, Texture2D texture, int height, ref Rectangle rect, Color color)
        {
            int left = 640 - rect.Width / 2;
            sb.Draw(texture, new Vector2(left, height), rect, color);
        }

        public static void DrawImageCentered(SpriteBatch sb, Texture2D texture, int height, ref Rectangle rect, Color color, Vector2 offset)
        {
            int left = 640 - rect.Width / 2;
            sb.Draw(texture, new Vector2(left + offset.X, height + offset.Y), rect, color);
        }

        /// <summary>
        /// The origin is the middle of the source rectangle, so the image rotates about its own
        /// centre, and position marks that centre. Layer depth is 1.
        /// </summary>
        public static void DrawImageCentered(SpriteBatch sb, Texture2D texture, Vector2 position, ref Rectangle rect, Color color, float rotation)
        {
            // Draw the image centered at the position itself
            sb.Draw(texture, position, rect, color, rotation,
                new Vector2(rect.Width / 2, rect.Height / 2), Vector2.One, SpriteEffects.None, 1);
        }

        /// <summary>
        /// Centres the text horizontally on the screen at x = 640, with y as its top, and draws it
        /// in white with an outline.
        /// </summary>
        public static void DrawTextCentered(SpriteBatch sb, SpriteFont font, String text, int height)
        {
            Vector2 textPosition = new Vector2(640, height);
            textPosition.X -= font.MeasureString(text).X / 2;
            TGUIManager.DrawStringWithOutline(sb, font, text, ref textPosition, Color.White);
        }

        public static void DrawTextCentered(SpriteBatch sb, SpriteFont font, String text, int height, float offset, float scale)
        {
            Vector2 textPosition = new Vector2(640, height);
            // The measured width is multiplied by scale, so the text stays centred when drawn
            // larger or smaller. With scale 0.8, a 200 px string moves left by 80 px.
            textPosition.X -= font.MeasureString(text).X / 2 * scale;
            TGUIManager.DrawStringWithOutline(sb, font, text, ref textPosition, Color.White, offset, scale);
        }

        /// <summary>
        /// textPosition is passed by ref and shifted in place. After the call the caller's vector
        /// holds the text's left edge, so passing the same vector again shifts it a second time.
        /// </summary>
        public static void DrawTextCentered(SpriteBatch sb, SpriteFont font, String text, ref Vector2 textPosition, ref Color color)
        {
            textPosition.X -= font.MeasureString(text).X / 2;
            TGUIManager.DrawStringWithOutline(sb, font, text, ref textPosition, color);
        }

        /// <summary>
        /// Unlike the ref overload, this takes textPosition by value, so the caller's vector is not
        /// changed.
        /// </summary>
        public static void DrawTextCentered(SpriteBatch sb, SpriteFont font, String text, Vector2 textPosition, ref Color color, float outline, float scale)
        {
            textPosition.X -= font.MeasureString(text).X / 2 * scale;
            TGUIManager.DrawStringWithOutline(sb, font, text, ref textPosition, color, outline, scale);
        }

        /// <summary>
        /// Draws value as digit sprites from left to right, skipping leading zeros. A place is
        /// drawn only when the whole value is at least that place value. For 305: 305 / 100 gives
        /// 3, leaving 5. Then 5 / 10 gives 0, which is drawn because 305 &gt;= 10. The units slot
        /// then draws 5. A value of 0 draws a single "0", and a negative value draws nothing.
        /// </summary>
        public static void DrawNumber(SpriteBatch sb, Texture2D skin, int value, int left, int top, Color color)
        {
            int loc = 0;
            int valueTemp = value;
            for (int i = 0; i < sValues.Length; i++)
            {
                if (value >= sValues[i])
                {
                    Vector2 dest = new Vector2(left + loc * sNumberWidth, top);
                    int val = valueTemp;
                    if (sValues[i] != 0)
                        val = (int)((float)valueTemp / sValues[i]);
                    sb.Draw(skin, dest, TRects.sDigitRect[val], color);
                    loc++;
                    valueTemp -= val * sValues[i];
                }
            }
        }

        /// <summary>
        /// Moves the start left by 20 px for each whole pair of digits in GetDigitCount's result. A
        /// count of 3 gives 3 / 2 = 1, a 20 px shift; a count of 1 gives no shift.
        /// </summary>
        public static void DrawNumberCentered(SpriteBatch sb, Texture2D skin, int value, int left, int top, Color color)
        {
            int digitCount = Burst.System.THelper.GetDigitCount(value);
            DrawNumber(sb, skin, value, left - digitCount / 2 * 20, top, color);
        }

        // leftTop needs to be an integer
        public static void DrawVerticalMenu(SpriteBatch sb, Texture2D skin, Vector2 leftTop, int height, TRects.TRectsType menuType, ref Color color)
        {
            // Vertical three-slice menu: the LeftRect slice is the top cap, MiddleRect is
            // stretched and RightRect is the bottom cap. The middle rectangle is cast to int while
            // the caps use the float position, so a fractional leftTop would put the pieces out of
            // line.
            sb.Draw(skin, leftTop, TRects.sRects[(int)menuType][(int)TRects.TSubRectType.LeftRect], color);

            // The middle fills what the caps leave. With height 200, a 30 px top and a 20 px
            // bottom, it starts at Y+30 and is 150 px tall.
            Rectangle rect = new Rectangle((int)leftTop.X,
                (int)leftTop.Y + TRects.sRects[(int)menuType][(int)TRects.TSubRectType.LeftRect].Height,
                TRects.sRects[(int)menuType][(int)TRects.TSubRectType.LeftRect].Width,
                height - TRects.sRects[(int)menuType][(int)TRects.TSubRectType.LeftRect].Height - TRects.sRects[(int)menuType][(int)TRects.TSubRectType.RightRect].Height);
            sb.Draw(skin, rect, TRects.sRects[(int)menuType][(int)TRects.TSubRectType.MiddleRect], color);

            // leftTop is a copy, so moving it down to the bottom cap's top (Y+180 in the example)
            // does not affect the caller.
            leftTop.Y += height - TRects.sRects[(int)menuType][(int)TRects.TSubRectType.RightRect].Height;

            sb.Draw(skin, leftTop, TRects.sRects[(int)menuType][(int)TRects.TSubRectType.RightRect], color);
        }

        // leftTop needs to be an integer
        public static void DrawVerticalMenu(SpriteBatch sb, Texture2D skin, Vector2 leftTop, int height, TRects.TRectsType menuType, ref Color color, float scale)
        {
            sb.Draw(skin, leftTop, TRects.sRects[(int)menuType][(int)TRects.TSubRectType.LeftRect], color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);

            Rectangle rect = new Rectangle((int)leftTop.X,
                (int)(leftTop.Y + TRects.sRects[(int)menuType][(int)TRects.TSubRectType.LeftRect].Height * scale),
                TRects.sRects[(int)menuType][(int)TRects.TSubRectType.LeftRect].Width,
                height - TRects.sRects[(int)menuType][(int)TRects.TSubRectType.LeftRect].Height - TRects.sRects[(int)menuType][(int)TRects.TSubRectType.RightRect].Height);
            // The middle is sized from unscaled values and then scaled. Truncating to int can lose
            // up to a pixel in each dimension.
            rect.Width = (int)(scale * rect.Width);
            rect.Height = (int)(scale * rect.Height);
            sb.Draw(skin, rect, TRects.sRects[(int)menuType][(int)TRects.TSubRectType.MiddleRect], color);

            // The bottom cap is moved up one extra pixel, so it overlaps the middle slice by one
            // row.
            leftTop.Y += (int)(scale * (height - TRects.sRects[(int)menuType][(int)TRects.TSubRectType.RightRect].Height)) - 1.0f;
            sb.Draw(skin, leftTop, TRects.sRects[(int)menuType][(int)TRects.TSubRectType.RightRect], color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }
        /// <summary>
        /// Draws a controller button icon, then the label 5 px to its right and 13 px down, with a
        /// 1.5 outline at 0.8 scale. leftTop is passed by ref but is not changed.
        /// </summary>
        public static void DrawButtonInstruction(SpriteBatch sb, Texture2D skin, SpriteFont font, ref Vector2 leftTop, TRects.TButtonRectType buttonType, String text)
        {
            sb.Draw(skin, leftTop, TRects.sButtonRect[(int)buttonType], Color.White);
            Vector2 textPosition = Vector2.Zero;
            textPosition.X = leftTop.X + TRects.sButtonRect[(int)buttonType].Width + 5;
            textPosition.Y = leftTop.Y + 13;
            TGUIManager.DrawStringWithOutline(sb, font, text, ref textPosition, Color.White, 1.5f, 0.8f);
        }
        /// <summary>
        /// Same as the overload above, except that color tints both the icon and the label.
        /// </summary>
        public static void DrawButtonInstruction(SpriteBatch sb, Texture2D skin, SpriteFont font, ref Vector2 leftTop, TRects.TButtonRectType buttonType, String text, ref Color color)
        {
            sb.Draw(skin, leftTop, TRects.sButtonRect[(int)buttonType], color);
            Vector2 textPosition = Vector2.Zero;
            textPosition.X = leftTop.X + TRects.sButtonRect[(int)buttonType].Width + 5;
            textPosition.Y = leftTop.Y + 13;
            TGUIManager.DrawStringWithOutline(sb, font, text, ref textPosition, color, 1.5f, 0.8f);
        }


        /// <summary>
        /// Converts a screen pixel position into a point on the world's Z = 0 plane, using 160 px
        /// per unit around the screen centre. For example, (640, 360) maps to the origin and (0, 0)
        /// to (4, 2.25). Both axes are negated because the camera looks along +Z, which puts world
        /// +X on screen-left, and because screen Y grows downward.
        /// </summary>
        public static void DrawAvatar(TAvatarEntity avatarEntity, ref Vector2 position)
        {
            Vector3 avatarPosition = new Vector3(position.X / -sCoordinateFactor + sScreenWidth / 2, position.Y / -sCoordinateFactor + sScreenHeight / 2, 0.0f);
            float yaw = 0.0f;
            Vector3 direction = sCameraPosition - avatarPosition;
            // Normalize is skipped for a zero vector, leaving yaw at 0. Otherwise the avatar is
            // turned to face the camera.
            if (direction.LengthSquared() > 0)
            {
                direction.Normalize();
                yaw = THelper.GetYawFromDirection(ref direction);
            }
            Matrix world = Matrix.CreateFromYawPitchRoll(yaw, 0, 0);
            world.Translation = avatarPosition;
            // sView and sProjection are public static fields passed by ref, so the avatar draw
            // call works with the shared matrices directly.
            avatarEntity.DrawWithCustomWorld(ref world, ref sView, ref sProjection);
        }

        /// <summary>
        /// Builds a modal notice: a full-screen black background, then a 422x180 dialog centred at
        /// (640, 360). Its left edge is 429, its top is 270 and its middle is 640. It holds one OK
        /// button.
        /// </summary>
        public static TGUILayout CreatePopupLayout(TGUIManager guiManager, ref Color titleColor)
        {
            TGUILayout popupLayout = new TGUILayout(guiManager);
            popupLayout.AddBackgroundImage(new TBackgroundImage(TRects.sRect[(int)TRects.TRectType.RectBlack],
                    new Rectangle(0, 0, 1280, 720),
                    Color.Black));
            int popupWidth = 422;
            int popupHeight = 180;
            int popupLeft = (1280 - popupWidth) / 2;
            int popupTop = (720 - popupHeight) / 2;
            int popupMid = popupLeft + popupWidth / 2;

            // The three slices stack to the full 180 px height: a 45 px header, a 115 px body (180
            // - 65) and a 20 px footer starting at top + 160.
            popupLayout.AddBackgroundImage(new TBackgroundImage(TRects.sRects[(int)TRects.TRectsType.PopupDialog][(int)TRects.TSubRectType.LeftRect],
                    new Rectangle(popupLeft, popupTop, popupWidth, 45), 0));
            popupLayout.AddBackgroundImage(new TBackgroundImage(TRects.sRects[(int)TRects.TRectsType.PopupDialog][(int)TRects.TSubRectType.MiddleRect],
                    new Rectangle(popupLeft, popupTop + 45, popupWidth, popupHeight - 65), 0));
            popupLayout.AddBackgroundImage(new TBackgroundImage(TRects.sRects[(int)TRects.TRectsType.PopupDialog][(int)TRects.TSubRectType.RightRect],
                    new Rectangle(popupLeft, popupTop + popupHeight - 20, popupWidth, 20), 0));

            popupLayout.Center = new Point(1280 / 2, 720 / 2);

            string temp = "Notification";
            // The same "Notification" string is added twice: left-aligned in the body 20 px in,
            // and centred in the header in titleColor.
            popupLayout.AddText(temp, new Vector2(popupLeft + 20, popupTop + 50), Color.White, TGUILayout.TTextEffect.ThinOutline);
            popupLayout.AddText(temp, new Vector2(popupMid - guiManager.Font.MeasureString(temp).X / 2, popupTop + 3), titleColor, TGUILayout.TTextEffect.ThinOutline);

            // The button group's start point is 97 px left of the dialog's middle and 55 px above
            // its bottom (y = 395). EndPoint is then set equal to StartPoint.
            TBlendButtonGroup buttonGroup = new TBlendButtonGroup(guiManager, new Point(popupMid - 97, popupTop + popupHeight - 55));
            popupLayout.AddButtonGroup(buttonGroup);
            buttonGroup.ButtonDirection = TButtonDirection.Horizontal;
            buttonGroup.StartAlpha = 0.0f;
            buttonGroup.EndAlpha = 1.0f;
            buttonGroup.SetSrcRect(TRects.TRectType.MiddleButton.ToString());
            buttonGroup.SetFocusedSrcRect(TRects.TRectType.FocusedMiddleButton.ToString());
            buttonGroup.ButtonMargin = new Point(0, 3);
            buttonGroup.EndPoint = buttonGroup.StartPoint;
            buttonGroup.AddButton("OK");

            return popupLayout;
        }

        /// <summary>
        /// Builds the quit confirmation on the same centred 422x180 frame as CreatePopupLayout. It
        /// has a centred header and question, and a horizontal Yes/No button pair. Yes is added
        /// first, so it is button 0 and No is button 1.
        /// </summary>
        public static TGUILayout CreateConfirmExitLayout(TGUIManager guiManager, ref Color titleColor)
        {
            TGUILayout popupLayout = new TGUILayout(guiManager);
            popupLayout.AddBackgroundImage(new TBackgroundImage(TRects.sRect[(int)TRects.TRectType.RectBlack],
                    new Rectangle(0, 0, 1280, 720),
                    Color.Black));
            int popupWidth = 422;
            int popupHeight = 180;
            int popupLeft = (1280 - popupWidth) / 2;
            int popupTop = (720 - popupHeight) / 2;
            int popupMid = popupLeft + popupWidth / 2;

            popupLayout.AddBackgroundImage(new TBackgroundImage(TRects.sRects[(int)TRects.TRectsType.PopupDialog][(int)TRects.TSubRectType.LeftRect],
                    new Rectangle(popupLeft, popupTop, popupWidth, 45), 0));
            popupLayout.AddBackgroundImage(new TBackgroundImage(TRects.sRects[(int)TRects.TRectsType.PopupDialog][(int)TRects.TSubRectType.MiddleRect],
                    new Rectangle(popupLeft, popupTop + 45, popupWidth, popupHeight - 65), 0));
            popupLayout.AddBackgroundImage(new TBackgroundImage(TRects.sRects[(int)TRects.TRectsType.PopupDialog][(int)TRects.TSubRectType.RightRect],
                    new Rectangle(popupLeft, popupTop + popupHeight - 20, popupWidth, 20), 0));

            popupLayout.Center = new Point(1280 / 2, 720 / 2);

            string temp = "Notification";
            popupLayout.AddText(temp, new Vector2(popupMid - guiManager.Font.MeasureString(temp).X / 2, popupTop + 3), titleColor, TGUILayout.TTextEffect.ThinOutline);
            temp = "Do you really want to quit?";
            popupLayout.AddText(temp, new Vector2(popupMid - guiManager.Font.MeasureString(temp).X / 2, popupTop + 50), Color.White, TGUILayout.TTextEffect.ThinOutline);

            // The buttons start 90 px above the dialog's bottom (y = 360), 35 px higher than the
            // single OK button in CreatePopupLayout.
            TBlendButtonGroup buttonGroup = new TBlendButtonGroup(guiManager, new Point(popupMid - 97, popupTop + popupHeight - 90));
            popupLayout.AddButtonGroup(buttonGroup);
            buttonGroup.ButtonDirection = TButtonDirection.Horizontal;
            buttonGroup.StartAlpha = 0.0f;
            buttonGroup.EndAlpha = 1.0f;
            buttonGroup.SetSrcRect(TRects.TRectType.MiddleButton.ToString());
            buttonGroup.SetFocusedSrcRect(TRects.TRectType.FocusedMiddleButton.ToString());
            buttonGroup.ButtonMargin = new Point(0, 3);
            buttonGroup.EndPoint = buttonGroup.StartPoint;
            buttonGroup.AddButton("Yes");
            buttonGroup.AddButton("No");

            return popupLayout;
        }


    }
}
