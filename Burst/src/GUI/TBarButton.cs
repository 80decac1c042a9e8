using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.GUI
{
    /// <summary>
    /// A button drawn as a bar from its skin with its text centred on it. The bounds registered
    /// under its name give the bar's look: the first normal, the second (if any) focused, the
    /// third (if any) pressed; a missing look falls back to a tint.
    /// </summary>
    public class TBarButton : TButton
    {
        private Rectangle[] mBounds;

        public TBarButton(TGUIManager guiManager, string buttonBoundName, Rectangle destRect, int skinID, string text)
            : base(guiManager, buttonBoundName, destRect)
        {
            mSkinID = skinID;
            mText = text;
            mBounds = guiManager.GetButtonBounds(buttonBoundName);
        }

        public override void Draw(float dt)
        {
            SpriteBatch spriteBatch = mGuiManager.SpriteBatch;
            Rectangle srcRect = mSrcRect;
            Color color = Color.White;

            if (!mIsEnabled)
            {
                color = Color.DarkGray;
            }
            else if (mIsPressed)
            {
                if (mBounds.Length > 2) srcRect = mBounds[2];
                else color = Color.Gray;
            }
            else if (mIsFocused)
            {
                if (mBounds.Length > 1) srcRect = mBounds[1];
                else color = Color.Yellow;
            }

            spriteBatch.Draw(mGuiManager.GetSkin(mSkinID), mDestRect, srcRect, color);

            SpriteFont font = mGuiManager.Font;
            Vector2 textSize = font.MeasureString(mText);
            Vector2 position = new Vector2(mDestRect.Center.X - textSize.X / 2, mDestRect.Center.Y - textSize.Y / 2);
            TGUIManager.DrawStringWithOutline(spriteBatch, font, mText, ref position, mIsEnabled ? Color.White : Color.DarkGray, 1.0f);
        }
    }
}
