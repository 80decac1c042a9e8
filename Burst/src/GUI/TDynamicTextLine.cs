using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.GUI
{
    /// <summary>
    /// Text lines that loop like a ticker in the space of the text itself: each line shows its
    /// text whole for a while, then rotates it one character at a time through a short gap until
    /// it reads whole again. Each index keeps its own clock, started on its first draw.
    /// </summary>
    public class TDynamicTextLine
    {
        private static readonly float sHoldTime = 2.0f;
        private static readonly float sCharsPerSecond = 6.0f;
        private static readonly string sGap = "   ";

        private List<float> mTimes = new List<float>();

        public void Update(float dt)
        {
            for (int i = 0; i < mTimes.Count; i++)
            {
                mTimes[i] += dt;
            }
        }

        /// <summary>
        /// Draws line index at (left, top) with a black outline of the given width and the given
        /// scale.
        /// </summary>
        public void DrawLoop(int index, SpriteBatch spriteBatch, SpriteFont font, string text, float left, float top, Color color, float outline, float scale)
        {
            while (mTimes.Count <= index)
            {
                mTimes.Add(0.0f);
            }

            string loopText = text + sGap;
            float cycle = sHoldTime + loopText.Length / sCharsPerSecond;
            float time = mTimes[index] % cycle;
            int shift = time < sHoldTime ? 0 : (int)((time - sHoldTime) * sCharsPerSecond) % loopText.Length;

            string shown = shift == 0 ? text : (loopText.Substring(shift) + loopText.Substring(0, shift)).Substring(0, text.Length);
            Vector2 position = new Vector2(left, top);
            TGUIManager.DrawStringWithOutline(spriteBatch, font, shown, ref position, color, outline, scale);
        }
    }
}
