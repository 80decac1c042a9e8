/*
 * Builds TBarButton controls and places them in a straight row or column, either all at once from
 * a list of captions or one at a time after the buttons already in the group. AddButtons steps
 * each button from the first button's rectangle by its width or height plus a margin, and passes
 * each one to AddButton. The CreateButton methods instead work out the position from mLeftTop,
 * mButtonSize, mButtonMargin and the current mButtons count, so each call lands one slot past the
 * previous button; they always use skin 0.
 */
using System;
using Microsoft.Xna.Framework;

namespace Burst.GUI
{
    public class TBarButtonGroup : TButtonGroup
    {
        public TBarButtonGroup(TGUIManager guiManager) : base (guiManager)
        {

        }

        /// <summary>
        /// One button per caption, in caption order; an empty array adds nothing. Any direction
        /// other than Horizontal stacks downward. Example: a first bound at X=10 with width 100 and
        /// margin 5 gives three buttons at X=10, 115 and 220, all with the first button's Y, size
        /// and buttonBoundName.
        /// </summary>
        public void AddButtons(Rectangle firstButtonBound, int margin, String buttonBoundName, int skinID, String[] texts, TButtonDirection buttonDirection)
        {
            if (buttonDirection == TButtonDirection.Horizontal)
            {
                int offset = firstButtonBound.Width + margin;
                for (int i = 0; i < texts.Length; ++i)
                {
                    Rectangle buttonBound = new Rectangle(firstButtonBound.X + offset * i,
                        firstButtonBound.Y, firstButtonBound.Width, firstButtonBound.Height);
                    TBarButton button = new TBarButton(GUIManager, buttonBoundName, buttonBound, skinID, texts[i]);
                    AddButton(button);
                }
            }
            else
            {
                int offset = firstButtonBound.Height + margin;
                for (int i = 0; i < texts.Length; ++i)
                {
                    Rectangle buttonBound = new Rectangle(firstButtonBound.X, firstButtonBound.Y + offset * i,
                        firstButtonBound.Width, firstButtonBound.Height);
                    TBarButton button = new TBarButton(GUIManager, buttonBoundName, buttonBound, skinID, texts[i]);
                    AddButton(button);
                }
            }
        }

        /// <summary>
        /// Any value other than Horizontal falls through to the vertical layout.
        /// </summary>
        public TBarButton CreateButton(String buttonBoundName, String text, TButtonDirection buttonDirection)
        {
            if (buttonDirection == TButtonDirection.Horizontal)
            {
                return CreateButtonHorizontal(buttonBoundName, text);
            }
            else
            {
                return CreateButtonVertical(buttonBoundName, text);
            }
        }

        public TBarButton CreateButtonVertical(String buttonBoundName, String text)
        {
            // The new button takes slot mButtons.Count, so with two buttons already there, size Y
            // 40 and margin Y 8, it starts 2 * 48 = 96 below mLeftTop.Y.
            Rectangle buttonBound = new Rectangle(mLeftTop.X, mLeftTop.Y + mButtons.Count * (mButtonSize.Y + mButtonMargin.Y), mButtonSize.X, mButtonSize.Y);
            TBarButton button = new TBarButton(mGuiManager, buttonBoundName, buttonBound, 0, text);
            mButtons.Add(button);
            return button;
        }

        public TBarButton CreateButtonHorizontal(String buttonBoundName, String text)
        {
            Rectangle buttonBound = new Rectangle(mLeftTop.X + mButtons.Count * (mButtonSize.X + mButtonMargin.X), mLeftTop.Y, mButtonSize.X, mButtonSize.Y);
            TBarButton button = new TBarButton(mGuiManager, buttonBoundName, buttonBound, 0, text);
            mButtons.Add(button);
            return button;
        }
    }
}
