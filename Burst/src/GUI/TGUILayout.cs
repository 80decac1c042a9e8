/*
 * Keeps one screen's button groups, background and top images and text captions, draws them in
 * layers and moves keyboard or gamepad focus between buttons. Three fields hold the focus state:
 * the focused group, its index in the group list and the focused button. The focus methods all
 * read and write these fields. FocusMoveDown, FocusMoveUp, FocusMoveLeft and FocusMoveRight either
 * step inside the focused group or call FocusNextGroup or FocusPreviousGroup. Those two call
 * FocusGroup(int, TDirection) to skip groups that cannot take focus, and at the ends of the list
 * they wrap or raise FocusReachBoundEvent. Draw reads its sprite batch and font from the GUI
 * manager, so that manager must be set before the first Draw.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace Burst.GUI
{
    /// <summary>
    /// Holds button groups, images and captions for one screen, and moves a single focused button
    /// between groups in response to directional input.
    /// </summary>
    public class TGUILayout
    {
        #region Public Enum
        /// <summary>
        /// Chooses how Draw renders a caption: None draws it plainly, BlackOutline outlines it by
        /// OutlineOffset, ThinOutline outlines it by a fixed 1.0, and Shadowed puts a black copy
        /// behind it.
        /// </summary>
        public enum TTextEffect
        {
            None,
            BlackOutline,
            Shadowed,
            ThinOutline
        }

        /// <summary>
        /// Receives the direction in which focus ran off the group list: FocusNextGroup passes Down
        /// past the last group and FocusPreviousGroup passes Up before the first.
        /// </summary>
        public delegate void TLayoutEvent( TDirection direction );
        #endregion

        #region Private Member Variables
        /// <summary>
        /// Draw reads SpriteBatch and Font from this without a null check.
        /// </summary>
        private TGUIManager mGuiManager;

        /// <summary>
        /// The focused group, its index in mButtonGroups and the focused button are meant to
        /// describe one focus target. After Focus finds no focusable group, the index equals the
        /// group count. FocusGroup(TButtonGroup, bool) sets the index with IndexOf, which gives -1
        /// for a group not in the list.
        /// </summary>
        private TButtonGroup mFocusButtonGroup;
        private int mCurrentGroupIndex;
        private TButton mFocusButton;

        /// <summary>
        /// Raised only while IsCircular is false and focus tries to leave the first or last group;
        /// while null, such a move does nothing.
        /// </summary>
        private TLayoutEvent mFocusReachBoundEvent;

        private Point mCenter;
        /// <summary>
        /// Background images are drawn before the buttons, and top images after the captions.
        /// </summary>
        private List<TBackgroundImage> mBackgroundImages = new List<TBackgroundImage>();
        private List<TBackgroundImage> mTopImages = new List<TBackgroundImage>();

        /// <summary>
        /// List order is navigation order: the next group is the one at the next higher index.
        /// </summary>
        private List<TButtonGroup> mButtonGroups = new List<TButtonGroup>();
        /// <summary>
        /// While true, moving past the last group wraps to group 0 and moving before group 0 wraps
        /// to the last group, instead of raising FocusReachBoundEvent.
        /// </summary>
        private bool mIsCircular = true;
        /// <summary>
        /// Only Draw checks this; Update keeps updating the groups while the layout is hidden.
        /// </summary>
        private bool mIsVisible = true;

        /// <summary>
        /// These four lists are parallel: one entry in each per caption, kept in step by AddText
        /// and RemoveText, and indexed together in Draw.
        /// </summary>
        private List<String> mTexts = new List<string>();
        private List<Vector2> mTextPositions = new List<Vector2>();
        private List<Color> mTextColors = new List<Color>();
        private List<TTextEffect> mTextEffects = new List<TTextEffect>();

        /// <summary>
        /// Used only by BlackOutline captions; ThinOutline always uses 1.0.
        /// </summary>
        private float mOutlineOffset = 2.0f;

        #endregion

        #region Public Properties
        /// <summary>
        /// Returns the live list, so adding or removing through it skips the focus handling in
        /// RemoveButtonGroup and ClearButtonGroups.
        /// </summary>
        public List<TButtonGroup> ButtonGroups
        {
            get { return mButtonGroups; }
        }

        public int ButtonGroupCount
        {
            get { return mButtonGroups.Count; }
        }

        public TButtonGroup CurrentFocusButtonGroup
        {
            get { return mFocusButtonGroup; }
        }

        /// <summary>
        /// Null when nothing is focused, for example after LostFocus, after ClearButtonGroups or
        /// when Focus finds no focusable group.
        /// </summary>
        public TButton CurrentFocusButton
        {
            get { return mFocusButton; }
        }


        public TGUIManager GuiManager
        {
            get { return mGuiManager; }
            set { mGuiManager = value; }
        }

        public bool IsVisible
        {
            get { return mIsVisible; }
            set { mIsVisible = value; }
        }

        public bool IsCircular
        {
            get { return mIsCircular; }
            set { mIsCircular = value; }
        }

        public TLayoutEvent FocusReachBoundEvent
        {
            get { return mFocusReachBoundEvent; }
            set { mFocusReachBoundEvent = value; }
        }

        public float OutlineOffset
        {
            get { return mOutlineOffset; }
            set { mOutlineOffset = value; }
        }


        /// <summary>
        /// Valid caption indices for SetText and RemoveText run from 0 to TextCount - 1.
        /// </summary>
        public int TextCount
        {
            get { return mTexts.Count; }
        }

        public Point Center
        {
            get { return mCenter; }
            set { mCenter = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Focuses nothing. A group gets focus through Focus, FocusGroup, FocusButton or the first
        /// directional move.
        /// </summary>
        public TGUILayout(TGUIManager guiManager)
        {
            mGuiManager = guiManager;
        }
        #endregion

        #region Update & Draw
        public void Draw( float dt )
        {
            if (!mIsVisible)
            {
                return;
            }

            // Draw order sets layering: background images, then buttons, then captions, then top
            // images over everything.
            SpriteBatch spriteBatch = mGuiManager.SpriteBatch;

            // draw background images
            for (int i = 0; i < mBackgroundImages.Count; i++)
            {
                mBackgroundImages[i].Draw(spriteBatch, mGuiManager);
            }

            // draw buttons
            for (int i = 0; i < mButtonGroups.Count; i++)
            {
                // Each group draws itself and gets the same frame time.
                mButtonGroups[i].Draw(dt);
            }


            // draw texts
            SpriteFont spriteFont = mGuiManager.Font;
            // The same index i is used in all four caption lists, so they must stay the same
            // length.
            for (int i = 0; i < mTexts.Count; i++)
            {
                Vector2 position = mTextPositions[i];

                // The outline width comes from OutlineOffset, which is 2 by default.
                if (mTextEffects[i] == TTextEffect.BlackOutline)
                {
                    TGUIManager.DrawStringWithOutline(spriteBatch, spriteFont, mTexts[i], ref position, mTextColors[i], mOutlineOffset);
                }
                else if (mTextEffects[i] == TTextEffect.ThinOutline)
                {
                    TGUIManager.DrawStringWithOutline(spriteBatch, spriteFont, mTexts[i], ref position, mTextColors[i], 1.0f);
                }
                else if (mTextEffects[i] == TTextEffect.Shadowed)
                {
                    // A black copy 2 pixels down and right, with the caption's alpha.
                    spriteBatch.DrawString(spriteFont, mTexts[i], position + new Vector2(2.0f, 2.0f), new Color((byte)0, (byte)0, (byte)0, mTextColors[i].A));
                    // Drawn after the shadow so the coloured text is on top of it.
                    spriteBatch.DrawString(spriteFont, mTexts[i], position, mTextColors[i]);
                }
                else
                {
                    spriteBatch.DrawString(spriteFont, mTexts[i], position, mTextColors[i]);
                }
            }

            // Drawn last so these images cover buttons and captions.
            for (int i = 0; i < mTopImages.Count; i++)
            {
                mTopImages[i].Draw( spriteBatch, mGuiManager );
            }
        }

        public void Update(float dt)
        {
            for (int i = 0; i < mButtonGroups.Count; i++)
            {
                // Every group is updated, whether or not it has focus.
                mButtonGroups[i].Update(dt);
            }
        }
        #endregion

        #region Functions Method
        public void AddButtonGroup(TButtonGroup buttonGroup)
        {
            // Appends without focusing and without a duplicate check. A group added twice appears
            // twice, and RemoveButtonGroup(TButtonGroup) removes only its first occurrence.
            mButtonGroups.Add(buttonGroup);
        }

        /// <summary>
        /// Focus is cleared before removal so the removed group cannot stay focused, then given
        /// back to the first focusable group that remains.
        /// </summary>
        public void RemoveButtonGroup(TButtonGroup buttonGroup)
        {
            LostFocus();
            mButtonGroups.Remove(buttonGroup);
            // Focus searches again from index 0, so focus goes to the first focusable group, not
            // to a neighbour of the removed one. If no groups remain, all focus fields stay
            // cleared.
            Focus();
        }

        public void RemoveButtonGroup(int index)
        {
            // The index must be within the list, or the List indexer throws
            // ArgumentOutOfRangeException.
            RemoveButtonGroup(mButtonGroups[index]);
        }

        /// <summary>
        /// Focus is dropped first so no button of a cleared group keeps its focused state; unlike
        /// RemoveButtonGroup, no group is focused afterwards.
        /// </summary>
        public void ClearButtonGroups()
        {
            LostFocus();

            foreach (var item in mButtonGroups)
            {
                // Each group is emptied as well as removed, so code still holding a group sees it
                // without buttons.
                item.RemoveAllButtons();
            }

            mButtonGroups.Clear();
        }


        public TButtonGroup GetButtonGroup(int index)
        {
            return mButtonGroups[index];
        }

        public void AddBackgroundImage(TBackgroundImage image)
        {
            mBackgroundImages.Add(image);
        }

        public void RemoveBackgroundImage(int index)
        {
            // Shifts later background images down one index; the index must be within range.
            mBackgroundImages.RemoveAt(index);
        }

        public void AddTopImage(TBackgroundImage image)
        {
            mTopImages.Add(image);
        }

        /// <summary>
        /// The previous button is told it lost focus before the new one is focused; passing null
        /// just clears focus.
        /// </summary>
        public void SetFocus(TButton button)
        {
            if (mFocusButton != null)
            {
                mFocusButton.LostFocus();
            }

            // Only the button changes. The focused group and its index are left as they were.
            mFocusButton = button;

            if (mFocusButton != null)
            {
                mFocusButton.Focus();
            }
        }
        

        /// <summary>
        /// Focuses the first group whose CanFocus is true; if none can, the current group index
        /// ends equal to the group count.
        /// </summary>
        public void Focus()
        {
            // With no groups nothing happens, and the current focus fields keep their values.
            if (mButtonGroups.Count > 0)
            {
                // The search always restarts at 0. For groups [A cannot focus, B can], index 0 is
                // skipped and B at index 1 is focused.
                mCurrentGroupIndex = 0;
                while (mCurrentGroupIndex < mButtonGroups.Count)
                {
                    if (mButtonGroups[mCurrentGroupIndex].CanFocus)
                    {
                        if (mFocusButtonGroup != null)
                        {
                            // The old group is deactivated only when a focusable replacement is
                            // found.
                            mFocusButtonGroup.Deactivate();
                        }

                        mFocusButtonGroup = mButtonGroups[mCurrentGroupIndex];
                        mFocusButtonGroup.Focus();
                        // The button is read from the group after its Focus call, and is assigned
                        // directly instead of through SetFocus.
                        mFocusButton = mFocusButtonGroup.FocusButton;
                        break;
                    }

                    mCurrentGroupIndex++;
                }
            }
        }

        /// <summary>
        /// Only the button is notified; the group is dropped without being deactivated.
        /// </summary>
        public void LostFocus()
        {
            if (mFocusButton != null)
            {
                mFocusButton.LostFocus();
            }

            // Clearing the group makes the next directional move call Focus and start again from
            // the first group.
            mFocusButtonGroup = null;
            mFocusButton = null;
            mCurrentGroupIndex = 0;
        }

        /// <summary>
        /// Does not check CanFocus. With deactivatePreviousGroup false, the previous group is not
        /// deactivated. The button is assigned directly, so the previous button gets no LostFocus
        /// call.
        /// </summary>
        public void FocusGroup(TButtonGroup buttonGroup, bool deactivatePreviousGroup)
        {
            if (deactivatePreviousGroup && mFocusButtonGroup != null)
            {
                mFocusButtonGroup.Deactivate();
            }

            mCurrentGroupIndex = mButtonGroups.IndexOf(buttonGroup);
            mFocusButtonGroup = buttonGroup;
            mFocusButtonGroup.Focus();

            mFocusButton = mFocusButtonGroup.FocusButton;
        }

        /// <summary>
        /// An index past the end falls back to the last group, and only when it has buttons.
        /// </summary>
        public void FocusGroup(int index, TDirection direction)
        {
            if (mButtonGroups.Count > 0)
            {
                // This path checks only that the last group has buttons, not its CanFocus. With 3
                // groups, index 5 focuses group 2 when it has buttons and otherwise changes
                // nothing.
                if (mButtonGroups.Count <= index)
                {
                    if (mButtonGroups[mButtonGroups.Count - 1].ButtonCount > 0)
                    {
                        if (mFocusButtonGroup != null)
                        {
                            mFocusButtonGroup.Deactivate();
                        }

                        mCurrentGroupIndex = mButtonGroups.Count - 1;
                        mFocusButtonGroup = mButtonGroups[mButtonGroups.Count - 1];
                        mFocusButtonGroup.Focus();
                        // SetFocus tells the previous button it lost focus before the new one is
                        // focused.
                        SetFocus(mFocusButtonGroup.FocusButton);
                    }
                }
                else
                {
                    if (mButtonGroups[index].CanFocus)
                    {
                        if (mFocusButtonGroup != null)
                        {
                            mFocusButtonGroup.Deactivate();
                        }

                        mCurrentGroupIndex = index;
                        mFocusButtonGroup = mButtonGroups[mCurrentGroupIndex];
                        mFocusButtonGroup.Focus();
                        SetFocus(mFocusButtonGroup.FocusButton);
                    }
                    else
                    {
                        // A group that cannot take focus is skipped by stepping further in the
                        // given direction; moving left stops at index 0 and moving right falls
                        // back to the last group.
                        if (direction == TDirection.Right)
                        {
                            // The next index may pass the end. With 4 groups, index 2 unfocusable
                            // and index 3 unfocusable, the call becomes FocusGroup(4), which falls
                            // back to group 3 when it has buttons.
                            FocusGroup(index + 1, direction);
                        }
                        else if (direction == TDirection.Left && index > 0)
                        {
                            // At index 0 an unfocusable group ends the search, and focus stays
                            // where it was.
                            FocusGroup(index - 1, direction);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Focus is cleared first, so the group check that follows never finds a previous group to
        /// deactivate.
        /// </summary>
        public void FocusButton(int groupIndex, int buttonIndex)
        {
            LostFocus();

            if (mButtonGroups.Count > 0)
            {
                // A group index past the end selects the last group. How buttonIndex is handled
                // depends on the group's Focus(int).
                if (mButtonGroups.Count <= groupIndex)
                {
                    if (mFocusButtonGroup != null)
                    {
                        mFocusButtonGroup.Deactivate();
                    }

                    mCurrentGroupIndex = mButtonGroups.Count - 1;
                    mFocusButtonGroup = mButtonGroups[mButtonGroups.Count - 1];
                    mFocusButtonGroup.Focus(buttonIndex);
                    // mFocusButton is already null here, so SetFocus only focuses the new button.
                    SetFocus(mFocusButtonGroup.FocusButton);
                }
                else
                {
                    if (mFocusButtonGroup != null)
                    {
                        mFocusButtonGroup.Deactivate();
                    }

                    mCurrentGroupIndex = groupIndex;
                    mFocusButtonGroup = mButtonGroups[mCurrentGroupIndex];
                    mFocusButtonGroup.Focus( buttonIndex );
                    SetFocus(mFocusButtonGroup.FocusButton);
                }
            }
        }

        #region Horizontal Move (RIGHT/LEFT)
        /// <summary>
        /// Squared distance avoids a square root while keeping the same ordering; for centres (0,0)
        /// and (3,4) it returns 25.
        /// </summary>
        private int GetButtonSquaredDist(ref Point center1, ref Point center2)
        {
            int x = center2.X - center1.X;
            int y = center2.Y - center1.Y;

            return x * x + y * y;
        }

        #endregion

        #region FocusNextGroup
        public void FocusNextGroup()
        {
             // move to next button group
            if (mCurrentGroupIndex < mButtonGroups.Count - 1) 
            {
                if (mButtonGroups[mCurrentGroupIndex + 1].CanFocus &&
                    mButtonGroups[mCurrentGroupIndex + 1].ButtonCount > 0)
                {
                    // 需先 focus 才能知道 下個 button group 的 focus button
                    mButtonGroups[mCurrentGroupIndex + 1].Focus(mButtonGroups[mCurrentGroupIndex].CurrentFocusIndex);

                    // If the target group ends up with no focus button, nothing changes and focus
                    // stays on the current group.
                    if (mButtonGroups[mCurrentGroupIndex + 1].FocusButton != null)
                    {
                        // The index moves only after the target group has a focus button.
                        mCurrentGroupIndex++;

                        TButtonGroup buttonGroup = mButtonGroups[mCurrentGroupIndex];
                        // Picks the button in the new group whose centre is nearest to the button
                        // leaving focus; ties keep the lower index.
                        if (mFocusButtonGroup.FocusButton != null && buttonGroup.ButtonCount > 1)
                        {
                            // mFocusButtonGroup still refers to the group being left, because it
                            // is reassigned only after the search. Example: leaving centre
                            // (100,50), candidates (90,120) and (200,60) give 5000 and 10100, so
                            // index 0 is chosen.
                            Point center1 = mFocusButtonGroup.FocusButton.Center;
                            Point center2 = buttonGroup.GetButton(0).Center;

                            int currentIndex = 0;
                            int minDist = GetButtonSquaredDist(ref center1, ref center2);

                            for (int i = 1; i < buttonGroup.ButtonCount; i++)
                            {
                                center2 = buttonGroup.GetButton(i).Center;

                                int dist = GetButtonSquaredDist(ref center1, ref center2);

                                if (dist < minDist)
                                {
                                    currentIndex = i;
                                    minDist = dist;
                                }
                            }

                            // Replaces the position-matched button chosen by the earlier Focus
                            // call with the nearest one.
                            buttonGroup.Focus(currentIndex);
                        }
                      
                        mFocusButtonGroup = buttonGroup;
                        SetFocus(mFocusButtonGroup.FocusButton);
                    }
                }
                else
                {
                   // The group right after the current one is unusable, so the search for a
                   // focusable group starts two places ahead.
                   FocusGroup(mCurrentGroupIndex + 2, TDirection.Right);
                }
            }
            else
            {
                // is circular, return to first group
                if (mIsCircular)
                {
                    // Wrapping keeps the same button index in group 0, with no nearest-centre
                    // search, unlike a move to the next group.
                    if (mButtonGroups[0].CanFocus)
                    {
                        mButtonGroups[0].Focus(mButtonGroups[mCurrentGroupIndex].CurrentFocusIndex);

                        if (mButtonGroups[0].FocusButton != null)
                        {
                            mCurrentGroupIndex = 0;

                            mFocusButtonGroup = mButtonGroups[mCurrentGroupIndex];
                            SetFocus(mFocusButtonGroup.FocusButton);
                        }
                    }
                    else
                    {
                        // Group 0 cannot take focus, so the rightward search starts at group 1.
                        FocusGroup(1, TDirection.Right);
                    }
                }
                else
                {
                    if (mFocusReachBoundEvent != null)
                    {
                        // Down tells the handler that focus ran off past the last group.
                        mFocusReachBoundEvent( TDirection.Down );
                    }
                }
            }
        }
        #endregion

        #region FocusPreviousGroup
        public void FocusPreviousGroup()
        {
            // move to previous group
            if (mCurrentGroupIndex > 0) 
            {
                if (mButtonGroups[mCurrentGroupIndex - 1].CanFocus &&
                    mButtonGroups[mCurrentGroupIndex - 1].ButtonCount > 0)
                {
                    // 需先FOCUS 才知道下YU RIGT群組位於第幾個index 上
                    mButtonGroups[mCurrentGroupIndex - 1].Focus(mButtonGroups[mCurrentGroupIndex].CurrentFocusIndex);

                    // As in FocusNextGroup, a target group with no focus button leaves focus
                    // unchanged.
                    if (mButtonGroups[mCurrentGroupIndex - 1].FocusButton != null)
                    {
                        mCurrentGroupIndex--;

                        TButtonGroup buttonGroup = mButtonGroups[mCurrentGroupIndex];
                        // The nearest-centre search below matches the one in FocusNextGroup and is
                        // measured from the button being left.
                        if (mFocusButtonGroup.FocusButton != null && buttonGroup.ButtonCount > 1)
                        {
                            Point center1 = mFocusButtonGroup.FocusButton.Center;
                            Point center2 = buttonGroup.GetButton(0).Center;

                            int currentIndex = 0;
                            int minDist = GetButtonSquaredDist(ref center1, ref center2);

                            for (int i = 1; i < buttonGroup.ButtonCount; i++)
                            {
                                center2 = buttonGroup.GetButton(i).Center;

                                int dist = GetButtonSquaredDist(ref center1, ref center2);

                                if (dist < minDist)
                                {
                                    currentIndex = i;
                                    minDist = dist;
                                }
                            }

                            buttonGroup.Focus(currentIndex);
                        }

                        mFocusButtonGroup = buttonGroup;
                        SetFocus(mFocusButtonGroup.FocusButton);
                    }
                }
                else
                {
                    // Here the search starts at the unusable group itself; FocusGroup then moves
                    // left past it because it cannot take focus.
                    FocusGroup(mCurrentGroupIndex - 1, TDirection.Left);
                }
            }
            else
            {
                // is circular, return to last group
                if (mIsCircular)
                {
                    if (mButtonGroups[mButtonGroups.Count - 1].CanFocus)
                    {
                        // Wrapping keeps the same button index in the last group, with no
                        // nearest-centre search.
                        mButtonGroups[mButtonGroups.Count - 1].Focus(mButtonGroups[mCurrentGroupIndex].CurrentFocusIndex);

                        if (mButtonGroups[mButtonGroups.Count - 1].FocusButton != null)
                        {
                            mCurrentGroupIndex = mButtonGroups.Count - 1;

                            mFocusButtonGroup = mButtonGroups[mCurrentGroupIndex];
                            SetFocus(mFocusButtonGroup.FocusButton);
                        }
                    }
                    else
                    {
                        // The last group cannot take focus, so the leftward search starts at the
                        // second-to-last group.
                        FocusGroup(mButtonGroups.Count - 2, TDirection.Left);
                    }
                }
                else
                {
                    if (mFocusReachBoundEvent != null)
                    {
                        // Up tells the handler that focus ran off before the first group.
                        mFocusReachBoundEvent( TDirection.Up);
                    }
                }
            }
        }
        #endregion
        #endregion

        #region Focus Method
        public void FocusMoveDown()
        {
            // With nothing focused, any move just focuses the first focusable group.
            if (mFocusButtonGroup == null)
            {
                Focus();
                return;
            }


            // In a vertical group, down moves between its buttons. In a horizontal group it always
            // leaves the group.
            if (mFocusButtonGroup.ButtonDirection == TButtonDirection.Vertical)
            {

                // 到達搖桿的末端  
                if (mFocusButtonGroup.CurrentFocusIndex == mFocusButtonGroup.ButtonCount - 1 && !mFocusButtonGroup.IsCircular)
                {
                    // The group's own bound handler takes priority, and focus does not leave the
                    // group while it is set.
                    if (mFocusButtonGroup.ReachBoundEvent != null)
                    {
                        mFocusButtonGroup.ReachBoundEvent( TDirection.Down );
                    }
                    else
                    {
                        FocusNextGroup();
                    }
                }
                else
                {
                    // focus 往下個按鈕
                    mFocusButtonGroup.FocusNext();
                    // SetFocus sends LostFocus to the previous button and Focus to the new one. In
                    // a circular group, down never reaches the boundary branch and always calls
                    // FocusNext.
                    SetFocus(mFocusButtonGroup.FocusButton);
                }
            }
            else
            {
                // only one button follow vertically
                FocusNextGroup();
            }
        }

        public void FocusMoveUp()
        {
            if (mFocusButtonGroup == null)
            {
                Focus();
                return;
            }

            if (mFocusButtonGroup.ButtonDirection == TButtonDirection.Vertical)
            {
                // At the first button of a non-circular vertical group, the group's own bound
                // handler takes priority over moving to the previous group.
                if (mFocusButtonGroup.CurrentFocusIndex == 0 && !mFocusButtonGroup.IsCircular)
                {
                    // Up at the first button calls the group handler with Up; without a handler,
                    // focus moves to the previous group.
                    if (mFocusButtonGroup.ReachBoundEvent != null)
                    {
                        mFocusButtonGroup.ReachBoundEvent(TDirection.Up);
                    }
                    else
                    {
                        FocusPreviousGroup();
                    }
                }
                else
                {
                    // Also reached when a circular vertical group is at index 0. How it wraps
                    // depends on the group's FocusPrevious.
                    mFocusButtonGroup.FocusPrevious();
                    SetFocus(mFocusButtonGroup.FocusButton);
                }
            }
            else
            {
                // only one button follow vertically
                FocusPreviousGroup();
            }
        }

        public void FocusMoveLeft()
        {
            if (mFocusButtonGroup == null)
            {
                Focus();
                return;
            }

            // 往左移動 
            if (mFocusButtonGroup.ButtonDirection == TButtonDirection.Horizontal) // 橫向會按到此鈕 (搖桿)
            {
                // Has no boundary check. At the first button, the result depends on FocusPrevious,
                // and left never changes group or raises an event.
                mFocusButtonGroup.FocusPrevious();
                SetFocus(mFocusButtonGroup.FocusButton);
            }
            else
            {
                // In a vertical group, left and right change groups only when the group allows it;
                // otherwise the input does nothing.
                if (mFocusButtonGroup.CanMoveToNextGroupByOppoDirection)
                {
                    FocusPreviousGroup();
                }
            }
        }

        public void FocusMoveRight()
        {
            if (mFocusButtonGroup == null)
            {
                Focus();
                return;
            }

            // 往右移動
            if (mFocusButtonGroup.ButtonDirection == TButtonDirection.Horizontal)
            {
                // Has no boundary check, as in FocusMoveLeft: right in a horizontal group never
                // leaves the group.
                mFocusButtonGroup.FocusNext();
                SetFocus(mFocusButtonGroup.FocusButton);
            }
            else
            {
                // Unlike FocusMoveLeft, this goes forward through the group list.
                if (mFocusButtonGroup.CanMoveToNextGroupByOppoDirection)
                {
                    FocusNextGroup();
                }
            }
        }

        #endregion

        #region Shared Text Functions
        public void AddText(string text, Vector2 position, Color color)
        {
            mTexts.Add(text);
            mTextPositions.Add(position);
            mTextColors.Add(color);
            // The new caption has no effect. Its index is TextCount - 1 after the call, and it
            // draws over earlier captions.
            mTextEffects.Add(TTextEffect.None);
        }

        public void AddText(string text, Vector2 position, Color color, TTextEffect textEffect)
        {
            mTexts.Add(text);
            mTextPositions.Add(position);
            mTextColors.Add(color);
            mTextEffects.Add(textEffect);
        }

        public void RemoveText(int index)
        {
            mTexts.RemoveAt(index);
            mTextPositions.RemoveAt(index);
            mTextColors.RemoveAt(index);
            // Later captions move down one index, so stored caption indices above the removed one
            // must be reduced by one.
            mTextEffects.RemoveAt(index);
        }
        

        public void SetText(int index, string text)
        {
            // Position, colour and effect stay as they were.
            mTexts[index] = text;
        }

        public void SetText(int index, string text, ref Vector2 position)
        {
            mTexts[index] = text;
            // The position is passed by reference but only read.
            mTextPositions[index] = position;
        }

        /// <summary>
        /// Only the X coordinate changes; the caption keeps its Y position.
        /// </summary>
        public void SetText(int index, string text, float xPosition)
        {
            mTexts[index] = text;

            // Vector2 is a struct, so the list returns a copy. It must be changed and written
            // back, since setting X on the indexer result directly does not compile.
            Vector2 v2 = mTextPositions[index];
            v2.X = xPosition;

            mTextPositions[index] = v2;
        }
        #endregion

    }
}
