/*
 * Keeps the keyboard state and the states of four gamepads for the current frame and the frame
 * before, so callers can tell a press or release edge from a held key or button. Update must run
 * once per frame before any queries: it moves current to last and polls again, and every Has...
 * method compares the two snapshots. Before the first Update the last states are default values
 * with nothing down, so anything held at start reads as just pressed. Methods without a pad index
 * check all four pads and return true if any one matches; indexed methods read a single pad.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace Burst.Game
{
    public class TInputManager
    {
        private TBaseGame mBaseGame;

        private KeyboardState mCurrentKeyboardState = Keyboard.GetState();
        private KeyboardState mLastKeyboardState;

        /// <summary>
        /// Indexed by PlayerIndex cast to int, 0 to 3; the int-index methods throw for values
        /// outside that range.
        /// </summary>
        private GamePadState[] mPlayerCurrentState = new GamePadState[4];
        private GamePadState[] mPlayerLastState = new GamePadState[4];

        public TInputManager()
        {
            mCurrentKeyboardState = Keyboard.GetState();
            for (int i = 0; i < 4; ++i)
            {
                mPlayerCurrentState[i] = GamePad.GetState((PlayerIndex)i);
            }
        }

        /// <summary>
        /// Same as the parameterless constructor but keeps baseGame for the BaseGame property;
        /// without it that property returns null.
        /// </summary>
        public TInputManager(TBaseGame baseGame)
        {
            mCurrentKeyboardState = Keyboard.GetState();
            mBaseGame = baseGame;
            for (int i = 0; i < 4; ++i)
            {
                mPlayerCurrentState[i] = GamePad.GetState((PlayerIndex)i);
            }
        }

        public void Update()
        {
            // The order matters: copying before polling makes last hold the previous frame.
            // Swapped, both would hold the same state and no edge would ever be seen.
            mLastKeyboardState = mCurrentKeyboardState;
            mCurrentKeyboardState = Keyboard.GetState();
            for (int i = 0; i < 4; ++i)
            {
                mPlayerLastState[i] = mPlayerCurrentState[i];
                mPlayerCurrentState[i] = GamePad.GetState((PlayerIndex)i);
            }
        }

        public bool HasKeyPressed(Keys key)
        {
            // True only on the frame the key goes down: if it is held across two Updates, both
            // snapshots show it down and this returns false.
            return mCurrentKeyboardState.IsKeyDown(key) && mLastKeyboardState.IsKeyUp(key);
        }

        public bool HasKeyReleased(Keys key)
        {
            return mCurrentKeyboardState.IsKeyUp(key) && mLastKeyboardState.IsKeyDown(key);
        }

        public bool HasButtonPressed(Buttons button)
        {
            // Checks pad one only.
            return HasButtonPressed(PlayerIndex.One, button);
        }

        public bool HasButtonReleased(Buttons button)
        {
            return HasButtonReleased(PlayerIndex.One, button);
        }

        public bool HasButtonPressed(PlayerIndex playerIndex, Buttons button)
        {
            return mPlayerCurrentState[(int)playerIndex].IsButtonDown(button) && mPlayerLastState[(int)playerIndex].IsButtonUp(button);
        }

        public bool HasButtonReleased(PlayerIndex playerIndex, Buttons button)
        {
            return mPlayerCurrentState[(int)playerIndex].IsButtonUp(button) && mPlayerLastState[(int)playerIndex].IsButtonDown(button);
        }

        public bool HasButtonPressedForAll(Buttons button)
        {
            // Uses |= rather than returning early, so all four pads are checked; the result is
            // true if any pad pressed the button this frame.
            bool hasPressed = false;
            for (int i = 0; i < 4; ++i)
            {
                hasPressed |= HasButtonPressed((PlayerIndex)i, button);
            }
            return hasPressed;
        }

        public bool IsButtonDownForAll(Buttons button)
        {
            // True if the button is held on any pad, not on all of them.
            for (int i = 0; i < mPlayerCurrentState.Length; ++i)
            {
                if (mPlayerCurrentState[i].IsButtonDown(button))
                    return true;
            }
            return false;
        }

        public bool IsButtonDown(PlayerIndex playerIndex, Buttons button)
        {
            return mPlayerCurrentState[(int)playerIndex].IsButtonDown(button);
        }

        public int GetConnectedGamePadCount()
        {
            int count = 0;
            for (int i = 0; i < 4; ++i)
            {
                // Counts from the snapshot taken at the last Update, so a pad plugged in since
                // then is not yet counted.
                if (mPlayerCurrentState[i].IsConnected)
                    ++count;
            }
            return count;
        }

        public bool IsGamePadConnected(PlayerIndex playerIndex)
        {
            return mPlayerCurrentState[(int)playerIndex].IsConnected;
        }

        public GamePadState GetGamePadState(int index)
        {
            return mPlayerCurrentState[index];
        }

        public GamePadState GetLastGamePadState(int index)
        {
            return mPlayerLastState[index];
        }

        public bool IsLeftThumbStickXGreaterThan(int index, float value)
        {
            // Stick axes range from -1 to 1; with value 0.5 this is true once the given pad is
            // pushed more than halfway right.
            return mPlayerCurrentState[index].ThumbSticks.Left.X > value;
        }

        public bool IsLeftThumbStickXSmallerThan(int index, float value)
        {
            return mPlayerCurrentState[index].ThumbSticks.Left.X < value;
        }

        public bool IsLeftThumbStickYGreaterThan(int index, float value)
        {
            return mPlayerCurrentState[index].ThumbSticks.Left.Y > value;
        }

        public bool IsLeftThumbStickYSmallerThan(int index, float value)
        {
            return mPlayerCurrentState[index].ThumbSticks.Left.Y < value;
        }

        public bool IsLeftThumbStickXGreaterThan(float value)
        {
            // True if any of the four pads passes the threshold, for example value 0.5 with one
            // pad at 0.7 and the rest centred.
            for (int i = 0; i < mPlayerCurrentState.Length; ++i)
            {
                if (mPlayerCurrentState[i].ThumbSticks.Left.X > value)
                    return true;
            }
            return false;
        }

        public bool IsLeftThumbStickXSmallerThan(float value)
        {
            for (int i = 0; i < mPlayerCurrentState.Length; ++i)
            {
                if (mPlayerCurrentState[i].ThumbSticks.Left.X < value)
                    return true;
            }
            return false;
        }

        public bool IsRightThumbStickXGreaterThan(int index, float value)
        {
            // Same as the left-stick checks, using the right stick's X axis.
            return mPlayerCurrentState[index].ThumbSticks.Right.X > value;
        }

        public bool IsRightThumbStickXSmallerThan(int index, float value)
        {
            return mPlayerCurrentState[index].ThumbSticks.Right.X < value;
        }

        public bool IsRightThumbStickXGreaterThan(float value)
        {
            for (int i = 0; i < mPlayerCurrentState.Length; ++i)
            {
                if (mPlayerCurrentState[i].ThumbSticks.Right.X > value)
                    return true;
            }
            return false;
        }

        public bool IsRightThumbStickXSmallerThan(float value)
        {
            for (int i = 0; i < mPlayerCurrentState.Length; ++i)
            {
                if (mPlayerCurrentState[i].ThumbSticks.Right.X < value)
                    return true;
            }
            return false;
        }

        public TBaseGame BaseGame { get { return mBaseGame; } }
        public KeyboardState CurrentKeyboardState { get { return mCurrentKeyboardState; } }
        public KeyboardState LastKeyboardState { get { return mLastKeyboardState; } }
    }
}
