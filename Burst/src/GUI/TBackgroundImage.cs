using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.GUI
{
    /// <summary>
    /// A region of a skin drawn stretched over a screen rectangle. Colour and destination are
    /// public fields so groups can fade and slide their images in place.
    /// </summary>
    public class TBackgroundImage
    {
        public Rectangle mSrcRect;
        public Rectangle mDestRect;
        public Color mColor = Color.White;
        public int mSkinIndex;

        /// <summary>
        /// Tinted region of the first skin.
        /// </summary>
        public TBackgroundImage(Rectangle srcRect, Rectangle destRect, Color color)
        {
            mSrcRect = srcRect;
            mDestRect = destRect;
            mColor = color;
        }

        /// <summary>
        /// Untinted region of the given skin.
        /// </summary>
        public TBackgroundImage(Rectangle srcRect, Rectangle destRect, int skinIndex)
        {
            mSrcRect = srcRect;
            mDestRect = destRect;
            mSkinIndex = skinIndex;
        }

        public void Draw(SpriteBatch spriteBatch, TGUIManager guiManager)
        {
            spriteBatch.Draw(guiManager.GetSkin(mSkinIndex), mDestRect, mSrcRect, mColor);
        }
    }
}
