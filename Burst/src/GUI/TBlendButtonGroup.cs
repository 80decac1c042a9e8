/*
 * Animates a vertical stack of skinned buttons that slides between two points and fades its alpha
 * when activated or deactivated. Activate and Deactivate only set the direction and restart the
 * blend. Each Draw call then advances position and alpha by dt and shifts background images by the
 * same pixel offset. While the blend runs or the group is focused, Draw also grows or shrinks each
 * button toward the focused or normal source size and restacks the buttons. SetSrcRect, and
 * SetFocusedSrcRect for focus and press drawing, must be called before CreateButtons or AddButton,
 * because new buttons take their size and bound name from the normal source rectangle.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.GUI
{
    public class TBlendButtonGroup : TButtonGroup
    {
        private float mBlendTime = 1.0f;
        private float mCurrentBlendTime;
        /// <summary>
        /// Pixel change of mLeftTop during the latest blending step. UpdateMovement adds it to the
        /// background images so they follow the group.
        /// </summary>
        private Point mLastDisplacement;

        /// <summary>
        /// Once true, PerformBlending skips all work until Activate or Deactivate clears it again.
        /// </summary>
        private bool mIsBlendingEnded = false;
        /// <summary>
        /// True moves toward mEndPoint and mEndAlpha. False runs the same blend backwards, toward
        /// mStartPoint and mStartAlpha.
        /// </summary>
        private bool mIsBlendingForward = true;
        private bool mIsVisible = true;
        private bool mIsFocused = false;

        private Color mColor = Color.White;
        private float mAlpha = 1.0f;
        private int mSkinID = 0;

        /// <summary>
        /// Skin region for unfocused buttons. Its size is also the resting size that unfocused
        /// buttons shrink back to.
        /// </summary>
        private Rectangle mSrcRect;
        /// <summary>
        /// Skin region for focused buttons. Its size is the target that focused buttons grow
        /// toward.
        /// </summary>
        private Rectangle mFocusedSrcRect;
        private string mSrcRectBoundName;
        private string mFocusedSrcRectBoundName;

        /// <summary>
        /// The blend path runs between these two points. Both start at the initial position, so no
        /// movement happens until StartPoint or EndPoint is changed.
        /// </summary>
        private Point mStartPoint;
        private Point mEndPoint;
        private float mStartAlpha = 1.0f;
        private float mEndAlpha = 1.0f;

        private float mPositionBlendSpeed = 500.0f; // 초당 이동속도
        private float mSizeBlendSpeed = 50.0f; // 초당 사이즈 변화
        private float mAlphaBlendSpeed = 1.5f; // 초당 알파 변화

        /// <summary>
        /// Both blend endpoints are seeded from mLeftTop after LeftTop is assigned, so they equal
        /// the initial position.
        /// </summary>
        public TBlendButtonGroup(TGUIManager guiManager, Point leftTop)
            :base(guiManager)
        {
            LeftTop = leftTop;
            mStartPoint = mLeftTop;
            mEndPoint = mLeftTop;
        }

        /// <summary>
        /// An invisible group returns before PerformBlending, so its slide and fade pause while
        /// hidden and resume where they stopped.
        /// </summary>
        public override void Draw(float dt)
        {
            if(!mIsVisible)
                return;

            PerformBlending(dt);
            // After the blend finishes on an unfocused group, button sizes and positions stay
            // frozen and are only drawn.
            if(!mIsBlendingEnded || mIsFocused)
                UpdateButtons(dt);

            SpriteBatch spriteBatch = mGuiManager.SpriteBatch;
            Texture2D skinTexture = mGuiManager.GetSkin(mSkinID);
            SpriteFont font = mGuiManager.Font;

            // Draw Backgrounds
            for(int i = 0; i < mBackgroundImages.Count; ++i)
            {
                // Background images take the group's alpha each frame. For example, an alpha of
                // 0.5 gives a byte value of 127, because the cast truncates 127.5.
                mBackgroundImages[i].mColor.A = (byte)(mAlpha*255.0f);
                mBackgroundImages[i].Draw(spriteBatch, mGuiManager);
            }

            // Draw Buttons
            for(int i = 0; i < mButtons.Count; ++i)
            {
                TButton button = mButtons[i];
                Rectangle drawRect = button.DestRect;
                Point center;

                // A focused button uses the focused skin region. When pressed, it is drawn at the
                // normal size around its own center, which makes it look squeezed.
                if(button.IsFocused)
                {
                    if(button.IsPressed)
                    {
                        center = drawRect.Center;
                        // The pressed rectangle is centered on the button's center. For example, a
                        // center X of 300 with a source width of 200 puts the left edge at 200.
                        drawRect.X = center.X - mSrcRect.Width / 2;
                        drawRect.Y = center.Y - mSrcRect.Height / 2;
                        drawRect.Width = mSrcRect.Width;
                        drawRect.Height = mSrcRect.Height;

                        spriteBatch.Draw(skinTexture, 
                            drawRect, 
                            mFocusedSrcRect, 
                            new Color(Color.Gray, mColor.A));
                    }
                    else if(!button.IsEnabled)
                    {
                        // Disabled buttons are drawn in opaque DarkGray, so they do not follow the
                        // group's fade alpha.
                        spriteBatch.Draw(skinTexture,
                            drawRect,
                            mFocusedSrcRect,
                            Color.DarkGray);
                    }
                    else
                    {
                        spriteBatch.Draw(skinTexture,
                            drawRect,
                            mFocusedSrcRect,
                            mColor);
                    }
                }
                else
                {
                    if(!button.IsEnabled)
                    {
                        spriteBatch.Draw(skinTexture,
                            drawRect,
                            mSrcRect,
                            Color.DarkGray);
                    }
                    else
                    {
                        spriteBatch.Draw(skinTexture,
                            drawRect,
                            mSrcRect,
                            mColor);
                    }
                }

                // The text is centered on drawRect, so a pressed button's label stays centered on
                // the shrunken rectangle.
                Vector2 textSize = font.MeasureString(button.Text);
                Vector2 textPosition = new Vector2(
                    drawRect.Center.X - textSize.X / 2,
                    drawRect.Center.Y - textSize.Y / 2);

                if(!button.IsEnabled)
                    TGUIManager.DrawStringWithOutline(spriteBatch,
                        font,
                        button.Text,
                        ref textPosition,
                        Color.DarkGray,
                        1.0f);
                else                
                    TGUIManager.DrawStringWithOutline(spriteBatch,
                        font,
                        button.Text,
                        ref textPosition,
                        mColor,
                        1.0f);
            }
        }

        /// <summary>
        /// Does nothing. The whole animation is advanced from Draw, using the dt passed to Draw.
        /// </summary>
        public override void Update(float dt)
        {

        }

        /// <summary>
        /// Restarts a forward blend only on a change of focus. Calling it again while focused
        /// leaves the blend in progress.
        /// </summary>
        public override void Activate()
        {
            if(!mIsFocused)
            {
                mIsFocused = true;
                mIsBlendingEnded = false;
                mIsBlendingForward = true;
                mCurrentBlendTime = 0.0f;
            }
        }

        /// <summary>
        /// Reverses direction toward the start point and start alpha. The reverse blend continues
        /// from the current position, so an interrupted forward slide turns back smoothly.
        /// </summary>
        public override void Deactivate()
        { 
            if(mIsFocused)
            {
                mIsFocused = false;
                mIsBlendingEnded = false;
                mIsBlendingForward = false;
                mCurrentBlendTime = 0.0f;
            }
        }

        /// <summary>
        /// Moves value by delta toward end, clamps at end, and returns true once end is reached.
        /// Start only decides the direction, so the value moves from wherever it currently is. For
        /// example, value 0, start 0, end 1 and delta 0.3 take four calls: 0.3, 0.6, 0.9, then 1.2
        /// clamped to 1 and true.
        /// </summary>
        public static bool BlendFloat(ref float value, float start, float end, float delta)
        {
            bool blendingEnd = false;

            if(end > start)
            {
                value += delta;
                if(value > end)
                {
                    value = end;
                    blendingEnd = true;
                }
            }
            else if(start > end)
            {
                value -= delta;
                if(value < end)
                {
                    value = end;
                    blendingEnd = true;
                }
            }
            else // same
            {
                // When start equals end, the call reports finished at once and leaves value
                // unchanged.
                blendingEnd = true;
            }

            return blendingEnd;
        }

        /// <summary>
        /// Each axis moves by the full delta on its own. A diagonal step therefore covers more than
        /// delta in straight-line distance.
        /// </summary>
        public static bool BlendPosition(ref Vector2 position, 
            ref Point startPoint, 
            ref Point endPoint, 
            float delta)
        {
            bool blendingEndX = false;
            bool blendingEndY = false;
            blendingEndX = BlendFloat(ref position.X, startPoint.X, endPoint.X, delta);
            blendingEndY = BlendFloat(ref position.Y, startPoint.Y, endPoint.Y, delta);

            // Both axes have already been advanced above, so returning early here skips no
            // movement. The result is true only when both axes are done.
            if(blendingEndX)
                return blendingEndY;
            else
                return false;

        }

        /// <summary>
        /// Advances the slide and the fade by one frame. The blend counts as ended only when both
        /// have reached their targets.
        /// </summary>
        private void PerformBlending(float dt)
        {
            if(!mIsBlendingEnded)
            {
                bool posBlendingEnd = false;
                bool alphaBlendingEnd = false;

                // The integer position before the step is saved so the displacement can be taken
                // after truncation.
                mLastDisplacement.X = mLeftTop.X;
                mLastDisplacement.Y = mLeftTop.Y;

                // For example, a speed of 500 and a dt of 0.016 give 8 pixels per axis for this
                // frame.
                float distance = mPositionBlendSpeed * dt;

                if(mIsBlendingForward)
                {
                    posBlendingEnd = BlendPosition(ref mLeftTopVector,
                        ref mStartPoint,
                        ref mEndPoint,
                        distance);

                    alphaBlendingEnd = BlendFloat(ref mAlpha,
                        mStartAlpha,
                        mEndAlpha,
                        mAlphaBlendSpeed * dt);

                }
                else
                {
                    // Going backwards swaps the endpoints, so the group heads back toward
                    // mStartPoint and the alpha back toward mStartAlpha.
                    posBlendingEnd = BlendPosition(ref mLeftTopVector,
                        ref mEndPoint,
                        ref mStartPoint,
                        distance);

                    alphaBlendingEnd = BlendFloat(ref mAlpha,
                        mEndAlpha,
                        mStartAlpha,
                        mAlphaBlendSpeed * dt);
                }

                // The float position carries fractional progress between frames. mLeftTop gets the
                // truncated pixel value.
                mLeftTop.X = (int)mLeftTopVector.X;
                mLeftTop.Y = (int)mLeftTopVector.Y;

                // For example, a move from X 100 to X 108 leaves a displacement of 8.
                mLastDisplacement.X = mLeftTop.X - mLastDisplacement.X;
                mLastDisplacement.Y = mLeftTop.Y - mLastDisplacement.Y;

                // The Color property's own alpha is replaced here on every blending step.
                mColor.A = (byte)(mAlpha*255.0f);

                UpdateMovement();
                if(posBlendingEnd)
                {
                    if(alphaBlendingEnd)
                        mIsBlendingEnded = true;
                }
            }
        }

        /// <summary>
        /// Shifts the background images by the same whole-pixel offset as the group, so they stay
        /// aligned with the buttons.
        /// </summary>
        private void UpdateMovement()
        {
            for(int i = 0; i < mBackgroundImages.Count; ++i)
            {
                mBackgroundImages[i].mDestRect.X += mLastDisplacement.X;
                mBackgroundImages[i].mDestRect.Y += mLastDisplacement.Y;
            }
        }

        /// <summary>
        /// Each button steps its size by mSizeBlendSpeed*dt toward the focused or normal source
        /// size. The buttons are then restacked top-down, each centered horizontally on one column.
        /// </summary>
        private void UpdateButtons(float dt)
        {
            // The column center is half the normal width from the left edge. For example, a left
            // of 100 and a width of 200 give a center at 200, so a button 220 wide gets a left
            // edge of 90.
            int posX = mLeftTop.X + mSrcRect.Width / 2;
            int posY = mLeftTop.Y;
            for(int i = 0; i < mButtons.Count; ++i)
            {
                TButton button = mButtons[i];
                float width = button.Width;
                float height = button.Height;

                // For example, a speed of 50 and a dt of 0.016 grow a focused button by 0.8 pixels
                // per frame, capped at the focused size.
                if(button.IsFocused)
                {
                    if(width < mFocusedSrcRect.Width)
                    {
                        width += mSizeBlendSpeed * dt;
                        if(width > mFocusedSrcRect.Width)
                            width = mFocusedSrcRect.Width;
                    }
                    if(height < mFocusedSrcRect.Height)
                    {
                        height += mSizeBlendSpeed * dt;
                        if(height > mFocusedSrcRect.Height)
                            height = mFocusedSrcRect.Height;
                    }
                }
                else
                {
                    if(width > mSrcRect.Width)
                    {
                        width -= mSizeBlendSpeed * dt;
                        if(width < mSrcRect.Width)
                            width = mSrcRect.Width;
                    }
                    if(height > mSrcRect.Height)
                    {
                        height -= mSizeBlendSpeed * dt;
                        if(height < mSrcRect.Height)
                            height = mSrcRect.Height;
                    }
                }

                button.SetSize(width, height);
                button.SetLeftTop(
                    posX - (int)(width/2.0f),
                    posY
                    );

                // The next button starts below this button's truncated height plus the vertical
                // margin, so a growing button pushes the buttons below it down.
                posY = posY + (int)height + mButtonMargin.Y;
            }
        }

        /// <summary>
        /// Only the first rectangle from GetButtonBounds is used. The bound name is stored because
        /// every button created later is built from it.
        /// </summary>
        public void SetSrcRect(String buttonBoundName)
        {
            mSrcRect = mGuiManager.GetButtonBounds(buttonBoundName)[0];
            mSrcRectBoundName = buttonBoundName;
        }

        public void SetFocusedSrcRect(String buttonBoundName)
        {
            mFocusedSrcRect = mGuiManager.GetButtonBounds(buttonBoundName)[0];
            mFocusedSrcRectBoundName = buttonBoundName;
        }

        /// <summary>
        /// Places each button at its initial position. For example, a top-left of (100,50), a
        /// height of 40 and a margin of (0,10) put the third button, index 2, at Y 150.
        /// UpdateButtons later recenters the buttons horizontally.
        /// </summary>
        public void CreateButtons(String[] buttonNames)
        {
            Rectangle buttonBound = new Rectangle(0, 
                0, 
                mSrcRect.Width, 
                mSrcRect.Height);
            for(int i = 0; i < buttonNames.Length; ++i)
            {
                buttonBound.X = mLeftTop.X + i * mButtonMargin.X;
                buttonBound.Y = mLeftTop.Y + i * (buttonBound.Height + mButtonMargin.Y);

                TButton btn = new TButton(mGuiManager, mSrcRectBoundName, buttonBound);
                btn.Text = buttonNames[i];    

                AddButton(btn);
            }
        }

        /// <summary>
        /// Uses the current button count as the index, so an appended button continues the same
        /// layout that CreateButtons produces.
        /// </summary>
        public void AddButton(String buttonName)
        {
            Rectangle buttonBound = new Rectangle(0, 
                0, 
                mSrcRect.Width, 
                mSrcRect.Height);

            int i = mButtons.Count;

            buttonBound.X = mLeftTop.X + i * mButtonMargin.X;
            buttonBound.Y = mLeftTop.Y + i * (buttonBound.Height + mButtonMargin.Y);

            TButton btn = new TButton(mGuiManager, mSrcRectBoundName, buttonBound);
            btn.Text = buttonName;    

            AddButton(btn);
        }

        public int SkinID
        {
            get
            {
                return mSkinID;
            }

            set
            {
                mSkinID = value;
            }
        }

        /// <summary>
        /// The alpha byte set here is overwritten by the next blending step.
        /// </summary>
        public Color Color
        {
            get
            {
                return mColor;
            }

            set
            {
                mColor = value;
            }
        }

        /// <summary>
        /// Sets the current alpha directly. A running blend continues from this value toward its
        /// target.
        /// </summary>
        public float Alpha
        {
            get
            {
                return mAlpha;
            }

            set
            {
                mAlpha = value;
            }
        }

        public bool IsVisible
        {
            get
            {
                return mIsVisible;
            }

            set
            {
                mIsVisible = value;
            }
        }

        /// <summary>
        /// True once both the position and the alpha have reached their targets for the current
        /// direction.
        /// </summary>
        public bool IsBlendEnded
        {
            get
            {
                return mIsBlendingEnded;
            }
        }

        public bool IsBlendingForward
        {
            get
            {
                return mIsBlendingForward;
            }
        }

        public float BlendTime
        {
            get
            {
                return mBlendTime;
            }
            set
            {
                mBlendTime = value;
            }
        }

        public float CurrentBlendTime
        {
            get
            {
                return mCurrentBlendTime;
            }
        }

        /// <summary>
        /// Setting StartPoint or EndPoint does not move the group. The next blend travels from the
        /// current position toward the new target.
        /// </summary>
        public Point StartPoint
        {
            get
            {
                return mStartPoint;
            }

            set
            {
                mStartPoint = value;
            }
        }

        public Point EndPoint
        {
            get
            {
                return mEndPoint;
            }

            set
            {
                mEndPoint = value;
            }
        }

        public float StartAlpha
        {
            get
            {
                return mStartAlpha;
            }

            set
            {
                // The fade-in starts from the start alpha.
                mStartAlpha = value;
                mAlpha = value;
            }
        }

        public float EndAlpha
        {
            get
            {
                return mEndAlpha;
            }

            set
            {
                mEndAlpha = value;
            }
        }

        /// <summary>
        /// Distance in pixels per second, applied to each axis separately.
        /// </summary>
        public float PositionBlendSpeed
        {
            get
            {
                return mPositionBlendSpeed;
            }

            set
            {
                mPositionBlendSpeed = value;
            }
        }
    }
}
