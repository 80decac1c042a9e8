/*
 * Turns one player's gamepad input into actions on a TCharacter, and also drives gamepad rumble
 * and periodic network broadcasts for that character. ProcessInput reads the pad only when it is
 * connected; a direction built from the left stick plus the D-pad either moves the character or,
 * while aiming, switches target, and the X, A and B buttons drive throwing, snowball making and
 * dodging, each gated by the character's current state or Can checks. UpdateVibration starts a
 * decaying rumble when the character enters a hurt, frozen or knocked-flying state and the save
 * options allow it. UpdateNetwork sends position, direction, speed, HP and snowball count on a
 * fixed interval.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using Burst;
using Burst.Game;

namespace SnowWar.Game
{
    /// <summary>
    /// Controlling the player's character.
    /// </summary>
    class TPlayerController
    {
        TCharacter mCharacter;
        PlayerIndex mPlayerIndex;

        /// <summary>
        /// When true, both axes of the move direction are negated before use, in the keyboard and
        /// gamepad handlers alike.
        /// </summary>
        bool mIsDirectionFlipped = false;

        /// <summary>
        /// Remaining rumble strength; UpdateVibration lowers it by 1.6 per second, and 0 or below
        /// means no rumble.
        /// </summary>
        float mVibrationTimer = 0;
        /// <summary>
        /// State seen on the previous UpdateVibration call, so rumble starts only on a change into
        /// a hurt state and not on every frame the state lasts.
        /// </summary>
        TCharacterState mLastState;
        /// <summary>
        /// Cooldown between target switches while aiming; it starts full, so the first switch needs
        /// 0.3 s of aiming.
        /// </summary>
        float mSwitchTargetTimer = sMaxSwitchTargetTimer;

        /// <summary>
        /// Collects dt until it reaches sBroadcastUpdateInterval.
        /// </summary>
        float mBroadcastUpdateTimer = 0;

        public TPlayerController(TCharacter character, PlayerIndex playerIndex)
        {
            mCharacter = character;

            mPlayerIndex = playerIndex;
        }

        #region Player's input function

        /// <summary>
        /// Process player's input from the gamepad.
        /// </summary>
        /// <param name="inputManager">Burst input manager</param>
        /// <param name="dt">Delta time in seconds</param>
        public void ProcessInput(TInputManager inputManager, float dt)
        {
            if(inputManager.IsGamePadConnected(mPlayerIndex))
            {
                ProcessGamePadInput(inputManager, dt);
            }
        }

        private void ProcessKeyboardInput(TInputManager inputManager, float dt)
        {
            KeyboardState keyState = inputManager.CurrentKeyboardState;

            if (mCharacter.CanMove())
            {
                Vector2 direction = Vector2.Zero;

                // Left is tested before Right, so holding both moves left; in the same way Up wins
                // over Down.
                if (keyState.IsKeyDown(Keys.Left))
                {
                    direction.X -= 1;
                }
                else if (keyState.IsKeyDown(Keys.Right))
                {
                    direction.X += 1;
                }

                if (keyState.IsKeyDown(Keys.Up))
                {
                    direction.Y -= 1;
                }
                else if (keyState.IsKeyDown(Keys.Down))
                {
                    direction.Y += 1;
                }

                if (mIsDirectionFlipped)
                {
                    direction.X = -direction.X;
                    direction.Y = -direction.Y;
                }

                // A zero vector means no key is held: a running character goes back to Idle, and
                // other states are left alone.
                if (direction.LengthSquared() > 0)
                {
                    // Normalising keeps diagonals as fast as straight moves: (1, -1) becomes about
                    // (0.707, -0.707).
                    direction.Normalize();
                    mCharacter.Move(direction.X, direction.Y);
                }
                else
                {
                    if (mCharacter.State == TCharacterState.Run)
                    {
                        mCharacter.Idle();
                    }
                }

                if (inputManager.HasKeyPressed(Keys.F))
                {
                    mCharacter.Dodge();
                }
            }
            
            // Pressing R starts aiming and releasing it throws, matching X on the gamepad.
            if (inputManager.HasKeyPressed(Keys.R))
            {
                mCharacter.ThrowPrepare();
            }
            else if (inputManager.HasKeyReleased(Keys.R))
            {
                mCharacter.ReleaseThrowButton();
            }

            if(inputManager.HasKeyPressed(Keys.Q))
            {
                mCharacter.MakeSnowBall();
            }
            else if(inputManager.HasKeyReleased(Keys.Q))
            {
                mCharacter.Idle();
            }
        }

        private void ProcessGamePadInput(TInputManager inputManager, float dt)
        {
            GamePadState gamePadState = inputManager.GetGamePadState((int)mPlayerIndex);

            TCharacterState state = mCharacter.State;

            Vector2 direction = gamePadState.ThumbSticks.Left;
            // Stick Y is positive upwards, while Up on the D-pad and keyboard subtracts from Y, so
            // the stick value is negated to share that convention.
            direction.Y = -direction.Y;

            // D-pad input adds onto the stick, so the vector can exceed length 1 before
            // normalising; stick (0.5, 0) plus DPadRight gives (1.5, 0).
            if (gamePadState.IsButtonDown(Buttons.DPadLeft))
            {
                direction.X -= 1;
            }
            else if (gamePadState.IsButtonDown(Buttons.DPadRight))
            {
                direction.X += 1;
            }

            if (gamePadState.IsButtonDown(Buttons.DPadUp))
            {
                direction.Y -= 1;
            }
            else if (gamePadState.IsButtonDown(Buttons.DPadDown))
            {
                direction.Y += 1;
            }

            if (mIsDirectionFlipped)
            {
                direction.X = -direction.X;
                direction.Y = -direction.Y;
            }

            // While aiming, the direction steers target choice instead of movement.
            if (mCharacter.State == TCharacterState.ThrowPrepare)
            {
                // The cooldown runs down on every aiming frame, even with the stick at rest.
                mSwitchTargetTimer -= dt;

                // A squared length of 0.2 means a deflection of about 0.45, so small stick drift
                // never switches target.
                if (direction.LengthSquared() > 0.2f)
                {
                    if (mSwitchTargetTimer <= 0)
                    {
                        mSwitchTargetTimer = sMaxSwitchTargetTimer;

                        if (mCharacter.TargetCharacter != null)
                        {
                            // Picks the next target from the current one in the pushed direction;
                            // direction is passed by ref.
                            TCharacter target = mCharacter.GameWorld.FindNextTarget(mCharacter.TargetCharacter, ref direction);

                            mCharacter.TargetCharacter = target;

                            if (mCharacter.GameWorld.IsNetworkGame)
                            {
                                // In a network game the new target's gamer ID is broadcast so
                                // other machines follow the switch.
                                mCharacter.GameWorld.NetworkGameMessageHandler.BroadcastChangeTarget(mCharacter.TargetCharacter.GamerID);
                            }
                        }
                    }
                }
            }
            else
            {
                if (mCharacter.CanMove())
                {
                    if (direction.LengthSquared() > 0)
                    {
                        direction.Normalize();
                        mCharacter.Move(direction.X, direction.Y);
                    }
                    else
                    {
                        if (mCharacter.State == TCharacterState.Run)
                        {
                            mCharacter.Idle();
                        }
                    }
                }
            }

            // Re-read after the movement step, since Move or Idle may have changed it; the button
            // logic below uses this value.
            state = mCharacter.State;

            switch(state)
            {
                // In Throw, only a fresh X press starts the next aim; in other states holding X is
                // enough once CanThrow allows it.
                case TCharacterState.Throw:
                    if (inputManager.HasButtonPressed(mPlayerIndex, Buttons.X))
                    {
                        mCharacter.ThrowPrepare();
                    }
                    break;
                default:
                    if (mCharacter.CanThrow())
                    {
                        if (inputManager.IsButtonDown(mPlayerIndex, Buttons.X))
                        {
                            mCharacter.ThrowPrepare();
                        }
                    }
                    break;
            }
            

            // Tests the state read before the ThrowPrepare calls above, so a release counts only
            // if the character was already aiming at that point.
            if (state == TCharacterState.ThrowPrepare)
            {
                if (inputManager.HasButtonReleased(mPlayerIndex, Buttons.X))
                {
                    mCharacter.ReleaseThrowButton();
                }
            }
            

            // Holding A starts snowball making when an action is allowed; while making, releasing
            // A ends it through ReleaseMakeSnowball.
            if (state != TCharacterState.MakeSnowBall)
            {
                if (inputManager.IsButtonDown(mPlayerIndex, Buttons.A))
                {
                    if (mCharacter.CanPerformAction())
                    {
                        mCharacter.MakeSnowBall();
                    }
                }
            }
            else
            {
                if(inputManager.HasButtonReleased(mPlayerIndex, Buttons.A))
                {
                    mCharacter.ReleaseMakeSnowball();
                }
            }

            // A dodge uses the held direction, normalised, or falls back to the plain Dodge when
            // no direction is held.
            if (mCharacter.CanDodge())
            {
                if (inputManager.HasButtonPressed(mPlayerIndex, Buttons.B))
                {
                    if (direction.LengthSquared() > 0)
                    {
                        direction.Normalize();
                        mCharacter.Dodge(direction.X, direction.Y);
                    }
                    else
                    {
                        mCharacter.Dodge();
                    }
                }
            }
        }
        #endregion

        #region Vibration

        public void UpdateVibration(float dt)
        {
            if (mVibrationTimer > 0)
            {
                // Decay at 1.6 per second: a timer of 0.65 runs out after about 0.41 s, and 1.0
                // after 0.625 s.
                mVibrationTimer -= dt * 1.6f;

                if(mVibrationTimer <= 0)
                {
                    StopVibration();
                }
                else
                {
                    // Motor strength is 0.7 times the timer, so a hurt rumble starts below 0.455
                    // and a knock-back rumble below 0.7, both fading linearly.
                    float vibrationLocal = mVibrationTimer * 0.7f;

                    GamePad.SetVibration(mPlayerIndex, vibrationLocal, vibrationLocal);
                }
            }
            else
            {
                // With no rumble pending, zero is sent to the pad on every call.
                StopVibration();
            }

            // The option array is indexed by this controller's player index.
            if (TSaveData.OptionData.IsVibrate[(int)mPlayerIndex])
            {
                TCharacterState state = mCharacter.State;

                // The timer set here takes effect on the next call, since the output for this call
                // has already been sent.
                if (state != mLastState)
                {
                    if (state == TCharacterState.Hurt || state == TCharacterState.Freezed)
                    {
                        mVibrationTimer = 0.65f;
                    }
                    else if (state == TCharacterState.HurtFly)
                    {
                        mVibrationTimer = 1.0f;
                    }
                }

                // Updated only while vibration is enabled for this player.
                mLastState = state;
            }
        }

        public void StopVibration()
        {
            // Ensure no vibration for this player
            GamePad.SetVibration(mPlayerIndex, 0, 0);
        }
        #endregion

        #region Network functions

        public void UpdateNetwork(float dt)
        {
            mBroadcastUpdateTimer += dt;

            if(mBroadcastUpdateTimer >= sBroadcastUpdateInterval)
            {
                // Reset to 0 rather than reduced by the interval, so leftover time is dropped:
                // with dt 0.05 the counter reads 0.05 and then 0.10, so a message goes out every
                // second call, every 0.1 s.
                mBroadcastUpdateTimer = 0;

                Vector3 position = mCharacter.WorldObject.SceneNode.Position;
                // HP is cast to int, so any fraction is cut off before sending.
                mCharacter.GameWorld.NetworkGameMessageHandler.BroadcastMovement(position, mCharacter.MoveDirection, mCharacter.MoveSpeed, (int)mCharacter.HP, mCharacter.SnowBallCount);
            }
        }
        #endregion

        #region Properties

        public TCharacter Player
        {
            get { return mCharacter; }
        }

        public PlayerIndex PlayerIndex
        {
            get { return mPlayerIndex; }
        }

        public bool IsDirectionFlipped
        {
            get
            {
                return mIsDirectionFlipped;
            }
            set
            {
                mIsDirectionFlipped = value;
            }
        }
        #endregion

        /// <summary>
        /// Target switch cooldown in seconds.
        /// </summary>
        static float sMaxSwitchTargetTimer = 0.3f;

        /// <summary>
        /// Minimum seconds between movement broadcasts.
        /// </summary>
        static float sBroadcastUpdateInterval = 0.08f;
    }
}
