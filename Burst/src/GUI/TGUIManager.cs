#region Using Statements
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Burst.Game;
#endregion

namespace Burst.GUI
{
    /// <summary>
    /// One per state: holds the skins, font and button bounds the GUI draws with, the current
    /// layout and a stack of popups, and turns every pad's input into focus moves, presses and
    /// per-frame action flags.
    /// </summary>
    public class TGUIManager : IDisposable
    {
        #region Static
        /// <summary>
        /// Display text for the captions the screens look up by key.
        /// </summary>
        public static Dictionary<string, string> popupText = new Dictionary<string, string>()
        {
            { "Host Gamertag", "Host Gamertag" },
            { "Win Rate", "Win Rate" },
        };

        private static readonly Vector2[] sOutlineDirections =
        {
            new Vector2(-1, -1), new Vector2(0, -1), new Vector2(1, -1), new Vector2(-1, 0),
            new Vector2(1, 0), new Vector2(-1, 1), new Vector2(0, 1), new Vector2(1, 1)
        };

        private static readonly float sStickThreshold = 0.5f;
        // A held up or down repeats after this delay, then once per interval.
        private static readonly float sRepeatDelay = 0.4f;
        private static readonly float sRepeatInterval = 0.12f;
        #endregion

        #region Member Variables
        private TBaseGame mBaseGame;
        private SpriteBatch mSpriteBatch;
        private SpriteFont mFont;
        private List<Texture2D> mSkins = new List<Texture2D>();
        private Dictionary<string, Rectangle[]> mButtonBounds = new Dictionary<string, Rectangle[]>();

        private TGUILayout mGUILayout;
        private List<TGUILayout> mPopupLayouts = new List<TGUILayout>();

        private bool mIsInExclusiveControllerMode;
        private PlayerIndex mExclusiveController;

        // Direction state of the pads that count, kept for the next frame's edges and repeats.
        private bool[] mLastHeld = new bool[4];
        private float[] mHeldTime = new float[4];
        private bool mHasMoveFocus;

        /// <summary>
        /// Up and down are set once per press and again on repeat while held; left and right stay
        /// set every frame they are held, so a value edited with them changes at a steady rate.
        /// </summary>
        public bool mHasUpAction;
        public bool mHasDownAction;
        public bool mHasLeftAction;
        public bool mHasRightAction;
        /// <summary>
        /// Set when A pressed a focused, enabled button this frame.
        /// </summary>
        public bool mHasConfirmAction;
        public bool mHasCancelAction;

        /// <summary>
        /// When set, up and down only raise their flags and leave the focus where it is.
        /// </summary>
        public bool mIsDisableVerticalFocusMove;

        public TDynamicTextLine mDTextLine = new TDynamicTextLine();
        #endregion

        #region Constructors
        public TGUIManager(TBaseGame baseGame)
        {
            mBaseGame = baseGame;
            mSpriteBatch = baseGame.SpriteBatch;
        }
        #endregion

        #region Properties
        public SpriteBatch SpriteBatch
        {
            get { return mSpriteBatch; }
        }

        public SpriteFont Font
        {
            get { return mFont; }
        }

        public TGUILayout GUILayout
        {
            get { return mGUILayout; }
            set { mGUILayout = value; }
        }

        public int PopupLayoutCount
        {
            get { return mPopupLayouts.Count; }
        }

        public bool IsInExclusiveControllerMode
        {
            get { return mIsInExclusiveControllerMode; }
            set { mIsInExclusiveControllerMode = value; }
        }

        public PlayerIndex ExclusiveController
        {
            get { return mExclusiveController; }
            set { mExclusiveController = value; }
        }
        #endregion

        #region Resources
        public void AddSkin(Texture2D skin)
        {
            mSkins.Add(skin);
        }

        public Texture2D GetSkin(int index)
        {
            return mSkins[index];
        }

        public void LoadFont(SpriteFont font)
        {
            mFont = font;
        }

        /// <summary>
        /// Registering a name again replaces its bounds.
        /// </summary>
        public void AddButtonBound(string name, Rectangle[] bounds)
        {
            mButtonBounds[name] = bounds;
        }

        public Rectangle[] GetButtonBounds(string name)
        {
            return mButtonBounds[name];
        }
        #endregion

        #region Layouts
        /// <summary>
        /// The popup goes on top and takes the input; a layout already in the stack is not added
        /// twice.
        /// </summary>
        public void AddPopupLayout(TGUILayout layout)
        {
            if (!mPopupLayouts.Contains(layout))
            {
                mPopupLayouts.Add(layout);
            }
        }

        public void RemoveTopPopupLayout()
        {
            if (mPopupLayouts.Count > 0)
            {
                mPopupLayouts.RemoveAt(mPopupLayouts.Count - 1);
            }
        }

        public void RemoveAllPopup()
        {
            mPopupLayouts.Clear();
        }

        public void ClearLayout()
        {
            mGUILayout = null;
            mPopupLayouts.Clear();
        }
        #endregion

        #region Update & Input
        public void Update(float dt)
        {
            mDTextLine.Update(dt);

            if (mGUILayout != null)
            {
                mGUILayout.Update(dt);
            }

            for (int i = 0; i < mPopupLayouts.Count; i++)
            {
                mPopupLayouts[i].Update(dt);
            }

            ProcessInput(dt);
        }

        /// <summary>
        /// Reads the pads that count (only the exclusive controller while that mode is on) and
        /// applies them to the top popup, or to the layout when no popup is open.
        /// </summary>
        public void ProcessInput(float dt)
        {
            mHasUpAction = mHasDownAction = mHasLeftAction = mHasRightAction = false;
            mHasConfirmAction = mHasCancelAction = mHasMoveFocus = false;

            TInputManager input = mBaseGame.InputManager;
            if (input == null)
            {
                return;
            }

            // Directions in the order Up, Down, Left, Right, held by any pad that counts.
            Span<bool> held = stackalloc bool[4];
            for (int i = 0; i < 4; i++)
            {
                if (!IsCounted((PlayerIndex)i))
                {
                    continue;
                }

                GamePadState state = input.GetGamePadState(i);
                held[0] |= state.DPad.Up == ButtonState.Pressed || state.ThumbSticks.Left.Y > sStickThreshold;
                held[1] |= state.DPad.Down == ButtonState.Pressed || state.ThumbSticks.Left.Y < -sStickThreshold;
                held[2] |= state.DPad.Left == ButtonState.Pressed || state.ThumbSticks.Left.X < -sStickThreshold;
                held[3] |= state.DPad.Right == ButtonState.Pressed || state.ThumbSticks.Left.X > sStickThreshold;
            }

            Span<bool> step = stackalloc bool[4];
            for (int d = 0; d < 4; d++)
            {
                step[d] = held[d] && !mLastHeld[d];
                if (held[d] && mLastHeld[d])
                {
                    // Repeats fire each time the held time crosses delay + n * interval.
                    float before = mHeldTime[d] - sRepeatDelay;
                    mHeldTime[d] += dt;
                    float after = mHeldTime[d] - sRepeatDelay;
                    step[d] = after >= 0.0f && (before < 0.0f || (int)(after / sRepeatInterval) > (int)(before / sRepeatInterval));
                }
                else
                {
                    mHeldTime[d] = 0.0f;
                }
                mLastHeld[d] = held[d];
            }

            mHasUpAction = step[0];
            mHasDownAction = step[1];
            mHasLeftAction = held[2];
            mHasRightAction = held[3];

            TGUILayout layout = mPopupLayouts.Count > 0 ? mPopupLayouts[mPopupLayouts.Count - 1] : mGUILayout;
            if (layout == null)
            {
                mHasCancelAction = HasPressed(input, Buttons.B);
                return;
            }

            TButton focusBefore = layout.CurrentFocusButton;
            if (!mIsDisableVerticalFocusMove)
            {
                if (step[0]) layout.FocusMoveUp();
                else if (step[1]) layout.FocusMoveDown();
            }
            if (step[2]) layout.FocusMoveLeft();
            else if (step[3]) layout.FocusMoveRight();
            mHasMoveFocus = layout.CurrentFocusButton != focusBefore;

            for (int i = 0; i < 4; i++)
            {
                PlayerIndex playerIndex = (PlayerIndex)i;
                if (!IsCounted(playerIndex))
                {
                    continue;
                }

                // A button held down is not pressed again until it is released, lost focus or
                // was cleared by its owner.
                TButton button = layout.CurrentFocusButton;
                if (input.HasButtonPressed(playerIndex, Buttons.A) && button != null && button.IsEnabled && !button.IsPressed)
                {
                    mHasConfirmAction = true;
                    button.Press(playerIndex);
                }
                else if (input.HasButtonReleased(playerIndex, Buttons.A) && button != null)
                {
                    button.Release();
                }
            }

            mHasCancelAction = HasPressed(input, Buttons.B);
        }

        /// <summary>
        /// True when focus moved because of this frame's input.
        /// </summary>
        public bool HasMoveFocus()
        {
            return mHasMoveFocus;
        }

        private bool IsCounted(PlayerIndex playerIndex)
        {
            return !mIsInExclusiveControllerMode || playerIndex == mExclusiveController;
        }

        private bool HasPressed(TInputManager input, Buttons button)
        {
            for (int i = 0; i < 4; i++)
            {
                if (IsCounted((PlayerIndex)i) && input.HasButtonPressed((PlayerIndex)i, button))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Draw
        /// <summary>
        /// Draws the layout in its own batch; colours are taken as straight (not premultiplied)
        /// alpha, so a fading white stays white.
        /// </summary>
        public void Draw(float dt)
        {
            if (mGUILayout == null)
            {
                return;
            }

            mSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            mGUILayout.Draw(dt);
            mSpriteBatch.End();
        }

        /// <summary>
        /// Draws every open popup, the lowest first.
        /// </summary>
        public void DrawPopup(float dt)
        {
            if (mPopupLayouts.Count == 0)
            {
                return;
            }

            mSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            for (int i = 0; i < mPopupLayouts.Count; i++)
            {
                mPopupLayouts[i].Draw(dt);
            }
            mSpriteBatch.End();
        }

        public static void DrawStringWithOutline(SpriteBatch spriteBatch, SpriteFont font, string text, ref Vector2 position, Color color)
        {
            DrawStringWithOutline(spriteBatch, font, text, ref position, color, 2.0f, 1.0f);
        }

        public static void DrawStringWithOutline(SpriteBatch spriteBatch, SpriteFont font, string text, ref Vector2 position, Color color, float outline)
        {
            DrawStringWithOutline(spriteBatch, font, text, ref position, color, outline, 1.0f);
        }

        /// <summary>
        /// Draws the text eight times in black, offset by the outline width around it, then once in
        /// the colour; the black keeps the colour's alpha.
        /// </summary>
        public static void DrawStringWithOutline(SpriteBatch spriteBatch, SpriteFont font, string text, ref Vector2 position, Color color, float outline, float scale)
        {
            if (text == null)
            {
                return;
            }

            Color outlineColor = new Color((byte)0, (byte)0, (byte)0, color.A);
            for (int i = 0; i < sOutlineDirections.Length; i++)
            {
                spriteBatch.DrawString(font, text, position + sOutlineDirections[i] * outline, outlineColor, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
            }
            spriteBatch.DrawString(font, text, position, color, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
        }

        public static void DrawNinePartsImage(SpriteBatch spriteBatch, Texture2D texture, Rectangle[] parts, ref Rectangle destRect)
        {
            DrawNinePartsImage(spriteBatch, texture, parts, ref destRect, Color.White);
        }

        /// <summary>
        /// Parts are the nine source cells, row by row; corners keep their size, edges stretch
        /// along one axis and the centre fills the rest.
        /// </summary>
        public static void DrawNinePartsImage(SpriteBatch spriteBatch, Texture2D texture, Rectangle[] parts, ref Rectangle destRect, Color color)
        {
            int left = parts[0].Width;
            int right = parts[2].Width;
            int top = parts[0].Height;
            int bottom = parts[6].Height;

            int[] xs = { destRect.X, destRect.X + left, destRect.Right - right };
            int[] ws = { left, Math.Max(0, destRect.Width - left - right), right };
            int[] ys = { destRect.Y, destRect.Y + top, destRect.Bottom - bottom };
            int[] hs = { top, Math.Max(0, destRect.Height - top - bottom), bottom };

            for (int row = 0; row < 3; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    spriteBatch.Draw(texture, new Rectangle(xs[column], ys[row], ws[column], hs[row]), parts[row * 3 + column], color);
                }
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// The sprite batch is the game's; only the layouts are let go.
        /// </summary>
        public void Dispose()
        {
            ClearLayout();
        }
        #endregion
    }
}
