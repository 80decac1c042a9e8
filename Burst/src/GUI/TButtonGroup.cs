/*
 * Keeps an ordered list of buttons and moves keyboard-style focus through them one step at a time,
 * tracking the focused button both by index and by reference. Draw forwards to every button in
 * list order. Update, Activate and Deactivate are empty hooks for subclasses, and Focus() calls
 * Activate after focusing the first button. At either end of the list, a circular group wraps
 * around. A non-circular group instead hands the ReachBoundEvent callback the direction of travel,
 * taken from ButtonDirection, so the owner can pass focus on to another group.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Burst.GUI
{
    public class TButtonGroup
    {
        #region Delegates and Events (1) 

        // Delegates (1) 

        public delegate void TReachBoundEvent(TDirection direction);

        #endregion Delegates and Events 
        #region Fields (17) 

        protected bool mCanFocus = true;
        /// <summary>
        /// Index of the focused button within mButtons. FocusNext and FocusPrevious step it and
        /// index mButtons with it directly, so it must stay in range. The public setter changes it
        /// without touching mFocusButton.
        /// </summary>
        protected int mCurrentFocusIndex;

        // backgournd images
        protected List<TBackgroundImage> mBackgroundImages = new List<TBackgroundImage>();
        protected List<TButton> mButtons = new List<TButton>();
        /// <summary>
        /// When true, stepping past either end wraps to the other end instead of raising
        /// mReachBoundEvent.
        /// </summary>
        protected bool mIsCircular = true;

        protected bool mCanMoveToNextGroupByOppoDirection = true;


        protected TGUIManager mGuiManager;
        protected TButton mFocusButton;
        protected TButtonDirection mButtonDirection;

        protected Point mLeftTop = Point.Zero;
        protected Vector2 mLeftTopVector = Vector2.Zero;
        protected Point mButtonSize = Point.Zero;
        protected Point mButtonMargin = Point.Zero;


        /// <summary>
        /// Called by FocusNext and FocusPrevious only when the group is not circular and focus is
        /// already at an end. It may be null, in which case nothing happens.
        /// </summary>
        protected TReachBoundEvent mReachBoundEvent;

        #endregion Fields 

        #region Constructors (1) 

        public TButtonGroup(TGUIManager guiManager)
        {
            mGuiManager = guiManager;
        }
        #endregion Constructors 


        #region Methods (12) 

        // Public Methods (10) 

        public virtual void Draw(float dt)
        {
            for (int i = 0; i < mButtons.Count; ++i)
            {
                mButtons[i].Draw(dt);
            }
        }

        public virtual void Update(float dt)
        {

        }

        public void AddBackgroundImage(TBackgroundImage image)
        {
            mBackgroundImages.Add(image);
        }

        public void AddButton(TButton button)
        {
            mButtons.Add(button);
        }

        public void AddButton(int index, TButton button)
        {
            // Index may range from 0 to ButtonCount inclusive; any other value makes List.Insert
            // throw.
            mButtons.Insert(index, button);
            
        }

        /// <summary>
        /// Clearing mFocusButton first stops Focus() from calling LostFocus on the removed button.
        /// Focus() then moves focus to whatever is now first, leaves it null if the group is empty,
        /// and calls Activate.
        /// </summary>
        public void RemoveButton(TButton button)
        {
            // reset focus if remove focus button
            if (mFocusButton == button)
                mFocusButton = null;

            mButtons.Remove(button);

            // incase focus button is deleted
            Focus();
        }

        public void RemoveAllButtons()
        {
            // Only the focus reference is dropped before the list empties; mCurrentFocusIndex
            // keeps its old value.
            LostFocus();
            mButtons.Clear();
        }

        public TButton GetButton(int index)
        {
            return mButtons[index];
        }

        public virtual void Activate()
        {

        }

        public virtual void Deactivate()
        {

        }

        // Focus the first button
        public void Focus()
        {
            if (mButtons.Count > 0)
            {
                // The previously focused button is told it lost focus before the first one is
                // focused, so the old and new buttons are not both left focused.
                if (mFocusButton != null)
                    mFocusButton.LostFocus();

                mCurrentFocusIndex = 0;
                mFocusButton = mButtons[0];
                mFocusButton.Focus();
            }

            // Activate runs even when the group has no buttons.
            Activate();
        }

        // Focus button at the position
        public void Focus(int index)
        {
            if (mButtons.Count > 0)
            {
                // An index at or past the end clamps to the last button, e.g. Focus(7) with 3
                // buttons selects index 2. Only the group's record of the focus changes here.
                if (mButtons.Count <= index)
                {
                    mCurrentFocusIndex = mButtons.Count - 1;
                    mFocusButton = mButtons[mButtons.Count - 1];
                }
                else
                {
                    mCurrentFocusIndex = index;
                    mFocusButton = mButtons[index];
                }
            }
        }

        // Focus previous button
        public void FocusPrevious()
        {
            if (mButtons.Count < 1)
                return;

            // The old button is released before the index moves.
            if (mFocusButton != null)
                mFocusButton.Release();

            if (mCurrentFocusIndex > 0)
            {
                mCurrentFocusIndex--;
                mFocusButton = mButtons[mCurrentFocusIndex];
            }
            else
            {
                // With 3 buttons and focus at 0, a circular group moves to index 2. A non-circular
                // group keeps focus at 0 and reports Left if horizontal, or Up if vertical.
                if (mIsCircular)
                {
                    mCurrentFocusIndex = mButtons.Count - 1;
                    mFocusButton = mButtons[mCurrentFocusIndex];
                }
                else if(mReachBoundEvent != null)
                {
                    mReachBoundEvent(mButtonDirection == TButtonDirection.Horizontal ? TDirection.Left : TDirection.Up);
                }
            }
        }

        // Focus Next button
        public void FocusNext()
        {
            if (mButtons.Count < 1)
                return;

            if (mFocusButton != null)
                mFocusButton.Release();

            if (mCurrentFocusIndex < (mButtons.Count - 1))
            {
                mCurrentFocusIndex++;
                mFocusButton = mButtons[mCurrentFocusIndex];
            }
            else
            {
                // Mirror of FocusPrevious: with 3 buttons at index 2, wrapping goes to 0.
                // Otherwise Right or Down is reported and the index stays at 2.
                if (mIsCircular)
                {
                    mCurrentFocusIndex = 0;
                    mFocusButton = mButtons[0];
                }
                else if (mReachBoundEvent != null)
                {
                    mReachBoundEvent(mButtonDirection == TButtonDirection.Horizontal ? TDirection.Right : TDirection.Down);
                }
            }
        }

        // Clear the focus button
        public void LostFocus()
        {
            mFocusButton = null;
        }


        // Getters and setters (23) 

        public TGUIManager GUIManager
        {
            get { return mGuiManager; }
        }

        public List<TButton> Buttons
        {
            // Returns the live list, so changes made through it bypass the focus bookkeeping in
            // AddButton and RemoveButton.
            get { return mButtons; }
        }

        public TButton FocusButton
        {
            get { return mFocusButton; }
        }

        public TButtonDirection ButtonDirection
        {
            get { return mButtonDirection; }
            set { mButtonDirection = value; }
        }

        public int CurrentFocusIndex
        {
            get { return mCurrentFocusIndex; }
            set { mCurrentFocusIndex = value; }
        }

        public bool IsCircular
        {
            get { return mIsCircular; }
            set { mIsCircular = value; }
        }

        public bool CanMoveToNextGroupByOppoDirection
        {
            get { return mCanMoveToNextGroupByOppoDirection; }
            set { mCanMoveToNextGroupByOppoDirection = value; }
        }

        public int ButtonCount
        {
            get { return mButtons.Count; }
        }

        public bool CanFocus
        {
            get { return mCanFocus; }
            set { mCanFocus = value; }
        }

        public Point LeftTop
        {
            get { return mLeftTop; }
            set 
            { 
                // mLeftTopVector is kept equal to LeftTop converted to floats on every set.
                mLeftTop = value;
                mLeftTopVector.X = mLeftTop.X;
                mLeftTopVector.Y = mLeftTop.Y;
            }
        }

        public Point ButtonSize
        {
            get { return mButtonSize; }
            set { mButtonSize = value; }
        }

        public Point ButtonMargin
        {
            get { return mButtonMargin; }
            set { mButtonMargin = value; }
        }

        public TReachBoundEvent ReachBoundEvent
        {
            get { return mReachBoundEvent; }
            set { mReachBoundEvent = value; }
        }
        #endregion Methods 




    } 
}
