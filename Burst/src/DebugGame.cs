using System;
using System.Collections;
using System.Reflection;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Burst
{
    /// <summary>
    /// Shown in a release build when the game throws: the exception's type, message and stack
    /// trace stay on screen until the window is closed or Escape / Back is pressed.
    /// </summary>
    public class DebugGame : Microsoft.Xna.Framework.Game
    {
        #region Fields

        private GraphicsDeviceManager mGraphics;

        private Exception mException;

        private SpriteBatch mSpriteBatch;

        private SpriteFont mFont;

        private string mText;

        #endregion

        #region Constructors

        public DebugGame(Exception exception)
        {
            mException = exception;
            // MonoGame deletes the crashed game's GL contexts when the next device is created,
            // which crashes the process; they go with the process anyway, so they are let be.
            ((IList)typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            mGraphics = new GraphicsDeviceManager(this);
            mGraphics.PreferredBackBufferWidth = 1280;
            mGraphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
            Window.Title = exception.GetType().Name;
            Console.Error.WriteLine(exception);
        }

        #endregion

        #region Game Methods

        protected override void LoadContent()
        {
            mSpriteBatch = new SpriteBatch(GraphicsDevice);
            mFont = Content.Load<SpriteFont>("Arial");
            mText = Wrap(mException.GetType().FullName + ": " + mException.Message + "\n\n" + mException.StackTrace, 1220.0f);
        }

        protected override void Update(GameTime gameTime)
        {
            if (Keyboard.GetState().IsKeyDown(Keys.Escape) || GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.Back))
            {
                Exit();
            }
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.DarkBlue);
            mSpriteBatch.Begin();
            mSpriteBatch.DrawString(mFont, mText, new Vector2(30, 30), Color.White);
            mSpriteBatch.End();
            base.Draw(gameTime);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Breaks each line where it would pass the given width, so long stack frames stay readable.
        /// </summary>
        private string Wrap(string text, float width)
        {
            StringBuilder lResult = new StringBuilder();
            foreach (string lLine in text.Replace("\r", "").Split('\n'))
            {
                string lCurrent = "";
                foreach (char c in lLine)
                {
                    if (mFont.MeasureString(lCurrent + c).X > width)
                    {
                        lResult.Append(lCurrent).Append('\n');
                        lCurrent = "";
                    }
                    lCurrent += mFont.Characters.Contains(c) ? c : '?';
                }
                lResult.Append(lCurrent).Append('\n');
            }
            return lResult.ToString();
        }

        #endregion
    }
}
