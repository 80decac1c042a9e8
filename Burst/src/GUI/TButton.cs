/*
 * Holds a button's source region in a skin, its screen rectangle and its focus and press state,
 * and reports each state change through a replaceable delegate. The constructor looks up the
 * bounds registered under the button's name in the GUI manager, so that name must already be
 * registered; an unknown one makes the dictionary lookup throw. TGUIManager.ProcessInput calls
 * Press when A goes down on a focused, enabled button that is not already pressed, and calls
 * Release when A comes up. Draw uses the manager's sprite batch, so it must run between the Begin
 * and End that TGUIManager.Draw and DrawPopup place around their layouts.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace Burst.GUI
{
    /// <summary>
    /// A skinned image button. Press, release and focus changes are forwarded to replaceable
    /// callbacks, which start as empty handlers.
    /// </summary>
    public class TButton
    {
        #region Member Variables

        #region Protected
        /// <summary>
        /// Shared with every other GUI element; it supplies the sprite batch, the skins and the
        /// bound lookup, and the button does not own it.
        /// </summary>
        protected TGUIManager mGuiManager;

        /// <summary>
        /// TBarButton draws a different bound while focused or pressed but never changes this
        /// field, so the normal look is always kept.
        /// </summary>
        protected Rectangle mSrcRect;
        protected string mButtonBoundName;
        /// <summary>
        /// Index into the manager's skin list; it stays 0, the first skin added, unless a subclass
        /// such as TBarButton sets it.
        /// </summary>
        protected int mSkinID;

        protected Rectangle mDestRect;

        protected bool mIsFocused;
        /// <summary>
        /// While this is set, the manager will not press the button again.
        /// </summary>
        protected bool mIsPressed;

        protected TButtonPressEvent mPressEvent;
        protected TButtonEvent mReleaseEvent;
        protected TButtonEvent mFocusEvent;
        protected TButtonEvent mLostFocusEvent;

        protected object mTag;

        protected int mUserIndex;
        protected int mUserIndex2;
        protected int mUserIndex3;

        protected Vector2 mSize;

        protected Vector2 mCenter = Vector2.Zero;
        protected string mText = "";

        /// <summary>
        /// Press does not check this flag; only the manager's input code does, so a direct call to
        /// Press still fires on a disabled button.
        /// </summary>
        protected bool mIsEnabled = true;
        #endregion

        #endregion

        #region Public Property
        public Rectangle SrcRect
        {
            get { return mSrcRect; }
        }
        
        public string ButtonBoundName
        {
            get { return mButtonBoundName; }
        }

        public int SkinID
        {
            get { return mSkinID; }
        }

        public Rectangle DestRect
        {
            get { return mDestRect; }
            // The new rectangle is stored before the hook runs, so overrides see it. mSize is left
            // unchanged, so Width and Height keep the earlier size.
            set { mDestRect = value; OnDestRectUpdated(); }
        }

        /// <summary>
        /// Rectangle.Center uses integer halves; X 100 with width 51 gives 125.
        /// </summary>
        public Point Center
        {
            get { return mDestRect.Center; }
        }


        public string Text
        {
            get { return mText; }
            set { mText = value; }
        }

        /// <summary>
        /// Comes from mSize, not from the drawn rectangle.
        /// </summary>
        public float Width
        {
            get { return mSize.X; }
            
        }

        public float Height
        {
            get { return mSize.Y; }
            
        }

        public int Left
        {
            get { return mDestRect.X; }
        }

        public int Top
        {
            get { return mDestRect.Y; }
        }

        public bool IsEnabled
        {
            get { return mIsEnabled; }
            set { mIsEnabled = value; }
        }

        public bool IsFocused
        {
            get { return mIsFocused; }
            set { mIsFocused = value; }
        }

        public bool IsPressed
        {
            get { return mIsPressed; }
            set { mIsPressed = value; }
        }

        public TButtonPressEvent PressEvent
        {
            get { return mPressEvent; }
            set { mPressEvent = value; }
        }

        public TButtonEvent ReleaseEvent
        {
            get { return mReleaseEvent; }
            set { mReleaseEvent = value; }
        }

        public TButtonEvent FocusEvent
        {
            get { return mFocusEvent; }
            set { mFocusEvent = value; }
        }

        public TButtonEvent LostFocusEvent
        {
            get { return mLostFocusEvent; }
            set { mLostFocusEvent = value; }
        }

        public int UserIndex
        {
            get { return mUserIndex; }
            set { mUserIndex = value; }
        }

        public int UserIndex2
        {
            get { return mUserIndex2; }
            set { mUserIndex2 = value; }
        }

        public int UserIndex3
        {
            get { return mUserIndex3; }
            set { mUserIndex3 = value; }
        }

        public object Tag
        {
            get { return mTag; }
            set { mTag = value; }
        }

        #endregion

        #region Public Delegate
        public delegate void TButtonEvent( TButton button );
        /// <summary>
        /// The pad index tells a handler which player pressed.
        /// </summary>
        public delegate void TButtonPressEvent(TButton button, PlayerIndex playerIndex);
        #endregion

        #region Constructors
        public TButton(TGUIManager guiManager, string buttonBoundName, Rectangle destRect)
        {
            mGuiManager = guiManager;

            // Default callbacks are set first so the event invocations below never run against a
            // null delegate, unless a caller later sets one to null.
            SetupDefaultCallback();

            mButtonBoundName = buttonBoundName;
            // The first bounds rectangle registered under this name becomes the source region in
            // the skin texture.
            mSrcRect = mGuiManager.GetButtonBounds(buttonBoundName)[0];
            mDestRect = destRect;

            // The float size starts equal to the rectangle's size.
            mSize.X = destRect.Width;
            mSize.Y = destRect.Height;
        }


        #endregion

        #region Set Event
        /// <summary>
        /// 設定預設 事件
        /// </summary>
        private void SetupDefaultCallback()
        {
            mPressEvent = new TButtonPressEvent(OnPressed);
            mReleaseEvent = new TButtonEvent(OnRelease);
            mFocusEvent = new TButtonEvent(OnFocus);
            mLostFocusEvent = new TButtonEvent(OnLostFocus);
        }
        #endregion

        #region Draw
        public virtual void Draw( float dt )
        {
            SpriteBatch spriteBatch = mGuiManager.SpriteBatch;
            Texture2D skinTexture = mGuiManager.GetSkin(mSkinID);

            spriteBatch.Draw(skinTexture, mDestRect, mSrcRect, Color.White);
        }
        #endregion

        #region Function Method

        public virtual void Press(PlayerIndex playerIndex)
        {
            mIsPressed = true;
            // The state is set before the handler runs, so inside it IsPressed is already true.
            PressEvent(this, playerIndex);
        }

        /// <summary>
        /// A release is reported only after a press, so a stray release raises no event.
        /// </summary>
        public virtual void Release()
        {
            if (mIsPressed)
            {
                mIsPressed = false;
                // Cleared before the event, so a handler that calls Press again starts a fresh
                // press.
                ReleaseEvent(this);
            }
        }

      
        public virtual void Focus()
        {
            mIsFocused = true;
            FocusEvent(this);
        }

        /// <summary>
        /// Losing focus also cancels a pending press, so a later Release raises no event.
        /// </summary>
        public virtual void LostFocus()
        {
            mIsPressed = false;
            mIsFocused = false;
            // The event fires even when the button had no focus.
            LostFocusEvent(this);
        }

        #endregion

        #region Default Event
        /// <summary>
        /// These empty handlers let the state methods invoke the delegates without checking them
        /// first.
        /// </summary>
        private void OnPressed(TButton button, PlayerIndex playerIndex)
        {
        }

        private void OnRelease(TButton button)
        {
        }

        private void OnFocus(TButton button)
        {
        }

        private void OnLostFocus(TButton button )
        {
        }
        #endregion

        #region Update Event
        /// <summary>
        /// Called after the DestRect setter only; SetLeftTop, Move and SetSize change the rectangle
        /// without calling it.
        /// </summary>
        public virtual void OnDestRectUpdated()
        {

        }
        #endregion

        #region Position
        public void SetLeftTop(int left, int top)
        {
            // Only the position changes; width, height and mSize stay as they were.
            mDestRect.X = left;
            mDestRect.Y = top;
        }

        public void Move(int x, int y)
        {
            // The move is relative: a button at (10, 20) moved by (5, -3) ends at (15, 17).
            mDestRect.X += x;
            mDestRect.Y += y;
        }
        #endregion

        #region Size
        /// <summary>
        /// The float size is kept as given while the drawn rectangle truncates it; a width of 10.7
        /// draws 10 pixels wide but Width reports 10.7.
        /// </summary>
        public void SetSize(float width, float height)
        {
            mSize.X = width;
            mSize.Y = height;

            // The cast truncates toward zero, so -0.5 becomes 0.
            mDestRect.Width = (int)width;
            mDestRect.Height = (int)height;
        }
        #endregion
    }
}
