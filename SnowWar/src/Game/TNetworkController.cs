/*
 * Drives a character that another networked gamer controls, so that it follows what that gamer
 * sends. ReceiveMovement stores a target ground position pushed ahead by half the round-trip time
 * and copies HP and snowball count. Each Update then walks the character toward that target, or
 * snaps it there when it has fallen too far behind. The other Receive methods pass hurt, dodge and
 * action events straight to the character. The constructor marks the character as network
 * controlled and seeds the target with its current position, so it stays put until the first
 * movement arrives.
 */
using Burst.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using SnowWar.GameState;
using SnowWar.Game;

namespace SnowWar.Game
{
    internal class TNetworkController
    {
        /// <summary>
        /// Squared snap distance, 1.5 units squared. Comparing squared lengths avoids a square
        /// root: an offset of (1, 0, 1) gives 2 and walks, while (2, 0, 0) gives 4 and snaps.
        /// </summary>
        private static float sMaxSquaredDist = 2.25f;
        private TCharacter mCharacter = null;
        private NetworkGamer mGamer = null;
        private Vector3 mNextPosition = Vector3.Zero;
        private Vector2 mNextMoveDirection = Vector2.Zero;
        public TNetworkController(TCharacter character, NetworkGamer gamer)
        {
            this.mCharacter = character;
            this.mGamer = gamer;
            this.mCharacter.IsNetworkControlled = true;
            this.mNextPosition = this.mCharacter.WorldObject.SceneNode.Position;
        }
        public void Update(float dt)
        {
            this.UpdateMovement(dt);
        }
        private void UpdateMovement(float dt)
        {
            TCharacterState state = this.mCharacter.State;
            // Only idle or running characters are steered, so a hurt, dodge or throw that is
            // playing is not cut short by movement updates.
            if (state == TCharacterState.Idle ||
                state == TCharacterState.Run)
            {
                Vector3 pos = this.mCharacter.WorldObject.SceneNode.Position;
                Vector3 diff = this.mNextPosition - pos;
                // Height is ignored, so a vertical gap alone never triggers a snap or a step.
                diff.Y = 0f;
                float squaredDist = diff.LengthSquared();
                if (squaredDist > sMaxSquaredDist)
                {
                    // Too far to catch up smoothly, so the character is teleported onto the target
                    // and stopped.
                    this.mCharacter.WorldObject.SetPosition(ref this.mNextPosition);
                    this.mCharacter.Idle();
                }
                else
                {
                    float stepLength = this.mCharacter.MoveSpeed * dt;
                    // Squared, so it can be compared with squaredDist. With MoveSpeed 6 and dt
                    // 1/60 the step is 0.1 and its square 0.01, so a remaining distance of 0.05
                    // (square 0.0025) counts as arrived.
                    stepLength *= stepLength;
                    if (squaredDist <= stepLength)
                    {
                        this.mCharacter.Idle();
                    }
                    else
                    {
                        // The world X/Z offset becomes the 2D move direction that Move takes.
                        Vector2 moveDirection = Vector2.Zero;
                        moveDirection.X = diff.X;
                        moveDirection.Y = diff.Z;
                        // Normalize on a zero-length vector yields NaN components, so that case
                        // falls back to Idle.
                        if (moveDirection.LengthSquared() > 0)
                        {
                            moveDirection.Normalize();
                            this.mCharacter.Move(moveDirection.X, moveDirection.Y);
                        }
                        else
                        {
                            this.mCharacter.Idle();
                        }
                    }
                }
            }
        }
        public void ReceiveMovement(Vector3 position,
                                    Vector2 direction,
                                    float speed,
                                    int hp,
                                    float roundTripTime,
                                    int snowballCount)
        {
            // Assumes the message took half the round trip. With x = 10, direction (1, 0), speed 4
            // and round trip 0.2, the target X becomes 10.4.
            float oneWayDelay = roundTripTime * 0.5f;
            this.mNextMoveDirection = direction;
            // Only X and Z are written, so the target keeps the height taken in the constructor.
            this.mNextPosition.X = position.X + direction.X * speed * oneWayDelay;
            this.mNextPosition.Z = position.Z + direction.Y * speed * oneWayDelay;
            this.mCharacter.HP = hp;
            this.mCharacter.SnowBallCount = snowballCount;
        }
        public void ReceiveHurt(TCharacter attacker,
                                float damage,
                                float powerFactor,
                                Vector3 velocity)
        {
            this.mCharacter.ProcessHurt(attacker, damage, powerFactor, ref velocity);
        }
        public void ReceiveDodge(Vector3 position, Vector2 direction)
        {
            this.mCharacter.Dodge(direction.X, direction.Y);
        }
        /// <summary>
        /// Counts one more snowball locally. The next ReceiveMovement overwrites the count with the
        /// sender's value.
        /// </summary>
        public void ReceiveCreateSnowball()
        {
            this.mCharacter.SnowBallCount++;
        }
        public void ReceiveCommonAction(int stateIndex)
        {
            // The sender's state index is cast to TCharacterState. States not named below are
            // ignored.
            TCharacterState state = (TCharacterState)stateIndex;
            if (state == TCharacterState.MakeSnowBall)
            {
                this.mCharacter.MakeSnowBall();
            }
            else if (state == TCharacterState.ThrowPrepare)
            {
                this.mCharacter.ThrowPrepare();
            }
            else if (state == TCharacterState.Throw)
            {
                this.mCharacter.Throw(); 
            }
            else if (state == TCharacterState.Freezed)
            {
                this.mCharacter.Freezed();
            }
            else if (state == TCharacterState.Idle)
            {
                this.mCharacter.Idle();
            }
        }
        public TCharacter Character { get { return this.mCharacter; } }
        public int GamerID { get { return this.mGamer.Id; } }

    }
}
