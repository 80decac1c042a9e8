/*
 * Draw walks both teams and hands each character, with a computed left edge and the fixed top, to
 * DrawCharacter, which lays out every element at fixed pixel offsets from that corner using the
 * three skin textures given at construction. Per-character values come from the character itself
 * (state, blended heat, snowball count and score, throw power, skill item, event messages), while
 * gamer pictures, player colours and win counts are looked up by the character's player index in
 * static tables. IsDrawWin is the only setting that changes after construction. The caller must
 * have begun the SpriteBatch, since no Begin or End is issued here.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Burst.GUI;

namespace SnowWar.Game
{
    /// <summary>
    /// The match HUD: one panel per character along the top of the screen, team A from the left
    /// and team B from the right, with the gamertag, heat bar, snowballs, throw power, score,
    /// skill item, short event messages and, in versus, the win count.
    /// </summary>
    class TCharacterInfoRenderer
    {
        #region Fields

        TGameWorld mGameWorld;
        SpriteFont mFont;
        Texture2D mSkin;
        Texture2D mInGameSkin;
        Texture2D mItemSkin;

        bool mIsDrawWin;

        /// <summary>
        /// Applied to the skin source rectangles for the bars, snowball icons and event messages; a
        /// 200-pixel frame is drawn 150 pixels wide.
        /// </summary>
        static int sPanelWidth = 300;
        static int sPanelTop = 20;
        static float sScale = 0.75f;

        #endregion

        #region Constructors

        public TCharacterInfoRenderer(TGameWorld gameWorld, SpriteFont font, Texture2D skin, Texture2D inGameSkin, Texture2D itemSkin)
        {
            mGameWorld = gameWorld;
            mFont = font;
            mSkin = skin;
            mInGameSkin = inGameSkin;
            mItemSkin = itemSkin;
        }

        #endregion

        #region Draw

        public void Draw(SpriteBatch sb, float dt)
        {
            for (int team = 0; team < 2; team++)
            {
                // With 300-pixel panels, the second character of team A starts at 30 + 300 = 330
                // and the second of team B at 1250 - 600 = 650, so each team's panels grow toward
                // the middle.
                for (int i = 0; i < mGameWorld.GetCharacterCount(team); i++)
                {
                    // Team A fills from the left edge, team B from the right edge.
                    int left = (team == 0) ? 30 + i * sPanelWidth : 1250 - (i + 1) * sPanelWidth;
                    DrawCharacter(sb, mGameWorld.GetCharacter(team, i), left, sPanelTop);
                }
            }
        }

        void DrawCharacter(SpriteBatch sb, TCharacter character, int left, int top)
        {
            bool isFreezed = character.State == TCharacterState.Freezed;
            Color tint = isFreezed ? Color.Gray : Color.White;
            int playerIndex = character.PlayerIndex;
            // An index outside the colour table, including a negative one, falls back to white.
            Color playerColor = (playerIndex >= 0 && playerIndex < TStatics.sPlayerColors.Length) ? TStatics.sPlayerColors[playerIndex] : Color.White;

            // Gamer picture, or the player's colour when there is none.
            Rectangle picture = new Rectangle(left + 1, top + 1, 64, 64);
            Texture2D gamerPicture = null;
            // Stays null unless the index is in range and a profile is stored; a profile without a
            // picture also leaves it null, so the coloured square is drawn instead.
            if (playerIndex >= 0 && playerIndex < TStatics.sGamerProfiles.Length && TStatics.sGamerProfiles[playerIndex] != null)
            {
                gamerPicture = TStatics.sGamerProfiles[playerIndex].GamerPicture;
            }
            if (gamerPicture != null)
            {
                sb.Draw(gamerPicture, picture, tint);
            }
            else
            {
                // The white skin cell is stretched over the 64-pixel square and tinted with the
                // player's colour, or grey once frozen.
                sb.Draw(mSkin, picture, TRects.sRect[(int)TRects.TRectType.White], isFreezed ? Color.Gray : playerColor);
            }
            // Drawn after the picture so the overlay frame sits on top, at its native size from
            // the panel's corner.
            sb.Draw(mInGameSkin, new Vector2(left, top), TRects.sRect[(int)TRects.TRectType.GamerPictureOverlay], tint);

            int x = left + 72;
            Vector2 position = new Vector2(x, top - 4);
            // A null name is drawn as an empty string.
            TGUIManager.DrawStringWithOutline(sb, mFont, character.Name ?? "", ref position, isFreezed ? Color.Gray : Color.White, 1.0f, 0.7f);

            // Heat bar: the frame, then its fill cut to the blended heat left.
            Rectangle frame = TRects.sRect[(int)TRects.TRectType.ThermometerFrame];
            int barWidth = (int)(frame.Width * sScale);
            int barHeight = (int)(frame.Height * sScale);
            int barTop = top + 22;
            sb.Draw(mInGameSkin, new Rectangle(x, barTop, barWidth, barHeight), frame, tint);
            Rectangle head = TRects.sRect[(int)TRects.TRectType.ThermoHead];
            int headWidth = (int)(head.Width * sScale);
            // The thermometer head stays red even when the rest of the panel is greyed.
            sb.Draw(mInGameSkin, new Rectangle(x, barTop, headWidth, barHeight), head, Color.Red);
            // Room after the head and a 6-pixel inset, times the ratio clamped to 0..1; a 150-wide
            // bar with a 30-wide head at ratio 0.5 gives (150 - 30 - 6) * 0.5 = 57 pixels,
            // coloured from deep sky blue toward red as the ratio rises.
            int fillWidth = (int)((barWidth - headWidth - 6) * MathHelper.Clamp(character.BlendHPRatio, 0, 1));
            sb.Draw(mInGameSkin, new Rectangle(x + headWidth, barTop + barHeight / 3, fillWidth, barHeight / 3),
                TRects.sRect[(int)TRects.TRectType.ThermoTail], Color.Lerp(Color.DeepSkyBlue, Color.Red, character.BlendHPRatio));

            // One icon per snowball held.
            Rectangle snowBall = TRects.sRect[(int)TRects.TRectType.SnowBall];
            // The blended count is rounded, so 2.6 shows three icons, each 18 pixels right of the
            // one before.
            int count = (int)Math.Round(character.BlendSnowBallCount);
            for (int i = 0; i < count; i++)
            {
                sb.Draw(mInGameSkin, new Vector2(x + i * 18, top + 54), snowBall, tint, 0, Vector2.Zero, sScale, SpriteEffects.None, 0);
            }

            // Throw power, filling the vertical frame from the bottom while aiming.
            Rectangle powerFrame = TRects.sRect[(int)TRects.TRectType.PowerbarFrame];
            int powerLeft = x + barWidth + 8;
            int powerHeight = (int)(powerFrame.Height * sScale);
            sb.Draw(mInGameSkin, new Rectangle(powerLeft, top, (int)(powerFrame.Width * sScale), powerHeight), powerFrame, tint);
            // The fill is drawn only while the throw is being prepared; otherwise just the empty
            // frame shows.
            if (character.State == TCharacterState.ThrowPrepare)
            {
                // The fill grows upward from the frame's bottom: with a height of 100 and power
                // 0.4 it is 40 pixels tall starting at top + 60.
                int fill = (int)(powerHeight * MathHelper.Clamp(character.Power, 0, 1));
                sb.Draw(mInGameSkin, new Rectangle(powerLeft + 2, top + powerHeight - fill, (int)(powerFrame.Width * sScale) - 4, fill),
                    TRects.sRect[(int)TRects.TRectType.Powerbar], Color.Orange);
            }

            // Score, and the skill item held, if any.
            position = new Vector2(x + 110, top + 52);
            // The cast drops the fraction of the blended score, so 12.9 shows as 12.
            TGUIManager.DrawStringWithOutline(sb, mFont, ((int)character.BlendScore).ToString() + " pts", ref position, tint, 1.0f, 0.6f);
            TItem skillItem = character.SkillItem;
            if (skillItem != null)
            {
                // The 32-pixel icon sits over the lower right of the gamer picture, which spans
                // left + 1 to left + 65.
                sb.Draw(mItemSkin, new Rectangle(left + 40, top + 40, 32, 32),
                    TItemManager.GetItemSrcRect(skillItem.ItemType, skillItem.SubType, mItemSkin.Width, mItemSkin.Height), Color.White);
            }

            // The win line appears only when IsDrawWin is set and the player index falls inside
            // the win table.
            if (mIsDrawWin && playerIndex >= 0 && playerIndex < TStatics.sWinCount.Length)
            {
                position = new Vector2(left, top + 70);
                TGUIManager.DrawStringWithOutline(sb, mFont, "Win " + TStatics.sWinCount[playerIndex], ref position, Color.Gold, 1.0f, 0.6f);
            }

            // Short event messages fade out over their life, newest below.
            for (int i = 0; i < character.EventMessageCount; i++)
            {
                TEventMessage message = character.GetEventMessage(i);
                // Opacity follows the remaining life, so a message at half its maximum life is
                // drawn half transparent.
                float alpha = MathHelper.Clamp(message.Life / TCharacter.sMaxEventMessageLife, 0, 1);
                // Messages stack 30 pixels apart, the first at top + 76.
                Vector2 messagePosition = new Vector2(x, top + 76 + i * 30);
                sb.Draw(mSkin, messagePosition, TRects.sEventMessageRects[(int)message.MessageType], new Color(Color.White, alpha),
                    0, Vector2.Zero, sScale, SpriteEffects.None, 0);
                // A count suffix is added only for values above 1, placed 4 pixels right of the
                // scaled message image.
                if (message.Value > 1)
                {
                    messagePosition.X += TRects.sEventMessageRects[(int)message.MessageType].Width * sScale + 4;
                    TGUIManager.DrawStringWithOutline(sb, mFont, "x" + message.Value, ref messagePosition, new Color(Color.Yellow, alpha), 1.0f, 0.6f);
                }
            }
        }

        #endregion

        #region Properties

        public bool IsDrawWin
        {
            get { return mIsDrawWin; }
            set { mIsDrawWin = value; }
        }

        #endregion
    }
}
