using System;
using Microsoft.Xna.Framework;
using Burst;
using Burst.System;

namespace SnowWar.Game
{
    /// <summary>
    /// A computer player's brain: drives its character through the same actions a player's pad
    /// gives (move, make snowballs, aim and throw, dodge, fetch items). Each attribute changes how
    /// often and how well it does so.
    /// </summary>
    class TAIController
    {
        #region Fields

        TGameWorld mGameWorld;
        TAITeamController mTeamController;
        TCharacter mCharacter;

        TAIValue[] mAttributes = new TAIValue[(int)TAIAttribute.TypeCount];

        TAIControllerState mState = TAIControllerState.Idle;
        float mStateTimer;
        float mThinkTimer;
        float mThrowPower;
        Vector2 mMoveTarget;
        TItem mTargetItem;

        /// <summary>
        /// The last snowball judged for a dodge, so each snowball gets one roll of the dice.
        /// </summary>
        TBullet mJudgedBullet;

        #endregion

        #region Tables (indexed by TAIValue: Low, Medium, High)

        static float[] sShootChances = { 0.35f, 0.6f, 0.9f };
        static float[] sThinkTimes = { 1.6f, 1.0f, 0.5f };
        static float[] sDodgeChances = { 0.15f, 0.5f, 0.85f };
        static float[] sItemChances = { 0.2f, 0.5f, 0.9f };
        /// <summary>
        /// The power the throw button is held for; power rises only once the aim motion ends, and
        /// a release before that cancels the throw.
        /// </summary>
        static float[] sThrowPowers = { 0.35f, 0.65f, 0.95f };
        /// <summary>
        /// Share of the character's snowball capacity made before it stops making more.
        /// </summary>
        static float[] sSnowBallShares = { 0.34f, 0.67f, 1.0f };

        /// <summary>
        /// How far ahead an incoming snowball is watched, and the margin added to the radii.
        /// </summary>
        static float sDodgeLookAhead = 0.8f;
        static float sDodgeMargin = 0.3f;

        #endregion

        #region Constructors

        public TAIController(TGameWorld gameWorld, TAITeamController teamController, TCharacter character, TAIValue level)
        {
            mGameWorld = gameWorld;
            mTeamController = teamController;
            mCharacter = character;

            for (int i = 0; i < mAttributes.Length; i++)
            {
                mAttributes[i] = level;
            }
            mThinkTimer = GetRandom(0.2f, sThinkTimes[(int)level]);
        }

        #endregion

        #region Attributes

        public void SetAttribute(TAIAttribute attribute, TAIValue value)
        {
            mAttributes[(int)attribute] = value;
        }

        /// <summary>
        /// Moves every attribute but Smart one step up or down at random around its level, so
        /// computer players of one level differ.
        /// </summary>
        public void RandomAttributes()
        {
            for (int i = 0; i < (int)TAIAttribute.Smart; i++)
            {
                int value = (int)mAttributes[i] + THelper.sRandom.Next(-1, 2);
                mAttributes[i] = (TAIValue)MathHelper.Clamp(value, (int)TAIValue.Low, (int)TAIValue.High);
            }
        }

        int GetAttribute(TAIAttribute attribute)
        {
            return (int)mAttributes[(int)attribute];
        }

        #endregion

        #region Update

        public void Update(float dt)
        {
            TCharacterState state = mCharacter.State;
            if (state == TCharacterState.Freezed || state == TCharacterState.Win || state == TCharacterState.Lose)
            {
                mState = TAIControllerState.Idle;
                mTargetItem = null;
                return;
            }

            mStateTimer += dt;

            if (UpdateDodge())
            {
                return;
            }

            switch (mState)
            {
                case TAIControllerState.MakeSnowBall:
                    UpdateMakeSnowBall();
                    break;
                case TAIControllerState.Throw:
                    UpdateThrow();
                    break;
                case TAIControllerState.Move:
                case TAIControllerState.GetItem:
                    UpdateMove();
                    break;
                case TAIControllerState.Dodge:
                    if (state != TCharacterState.Dodge)
                    {
                        SetState(TAIControllerState.Idle);
                    }
                    break;
                default:
                    mThinkTimer -= dt;
                    if (mThinkTimer <= 0 && mCharacter.CanPerformAction())
                    {
                        Think();
                    }
                    break;
            }
        }

        /// <summary>
        /// Picks the next action: snowballs first, then items for this team, then a throw at the
        /// target, more snowballs, or a new place to stand.
        /// </summary>
        void Think()
        {
            mThinkTimer = GetRandom(0.5f, 1.5f) * sThinkTimes[GetAttribute(TAIAttribute.Shoot)];

            int desiredCount = Math.Max(1, (int)Math.Round(mCharacter.MaxSnowBallCount * sSnowBallShares[GetAttribute(TAIAttribute.SnowBallCount)]));

            if (mCharacter.SnowBallCount == 0)
            {
                StartMakeSnowBall();
                return;
            }

            Vector3 position = mCharacter.WorldObject.Position;
            TItem item = mGameWorld.ItemManager.GetNearestItem(ref position, mCharacter.TeamID);
            if (item != null && !mTeamController.IsTargetedItem(item) && Roll(sItemChances[GetAttribute(TAIAttribute.Smart)]))
            {
                mTargetItem = item;
                mMoveTarget = new Vector2(item.Position.X, item.Position.Z);
                SetState(TAIControllerState.GetItem);
                return;
            }

            if (Roll(sShootChances[GetAttribute(TAIAttribute.Shoot)]))
            {
                StartThrow();
            }
            else if (mCharacter.SnowBallCount < desiredCount && Roll(0.5f))
            {
                StartMakeSnowBall();
            }
            else
            {
                StartMove();
            }
        }

        void SetState(TAIControllerState state)
        {
            mState = state;
            mStateTimer = 0;
        }

        #endregion

        #region Actions

        void StartMakeSnowBall()
        {
            mCharacter.MakeSnowBall();
            SetState(mCharacter.State == TCharacterState.MakeSnowBall ? TAIControllerState.MakeSnowBall : TAIControllerState.Idle);
        }

        void UpdateMakeSnowBall()
        {
            if (mCharacter.State != TCharacterState.MakeSnowBall)
            {
                SetState(TAIControllerState.Idle);
                return;
            }

            int desiredCount = Math.Max(1, (int)Math.Round(mCharacter.MaxSnowBallCount * sSnowBallShares[GetAttribute(TAIAttribute.SnowBallCount)]));
            if (mCharacter.SnowBallCount >= desiredCount)
            {
                mCharacter.ReleaseMakeSnowball();
            }
        }

        void StartThrow()
        {
            if (!mCharacter.CanThrow())
            {
                return;
            }

            mCharacter.ThrowPrepare();
            if (mCharacter.State != TCharacterState.ThrowPrepare)
            {
                return;
            }

            // A smart player aims at the opponent closest to freezing rather than the nearest one.
            if (GetAttribute(TAIAttribute.Smart) == (int)TAIValue.High)
            {
                TCharacter weakest = FindWeakestOpponent();
                if (weakest != null)
                {
                    mCharacter.TargetCharacter = weakest;
                }
            }

            mThrowPower = Math.Min(1.0f, sThrowPowers[GetAttribute(TAIAttribute.Power)] * GetRandom(0.8f, 1.2f));
            SetState(TAIControllerState.Throw);
        }

        void UpdateThrow()
        {
            TCharacterState state = mCharacter.State;
            if (state == TCharacterState.ThrowPrepare)
            {
                if (mCharacter.Power >= mThrowPower)
                {
                    mCharacter.ReleaseThrowButton();
                }
            }
            else if (state != TCharacterState.Throw)
            {
                SetState(TAIControllerState.Idle);
            }
        }

        void StartMove()
        {
            float halfWidth = mGameWorld.GameSceneManager.Width / 2 - TStatics.sCharacterRadius * 2;
            float halfHeight = mGameWorld.GameSceneManager.Height / 2 - TStatics.sCharacterRadius * 2;
            // Team 0 holds the +Z half of the field and team 1 the -Z half.
            float side = (mCharacter.TeamID == 0) ? 1.0f : -1.0f;
            mMoveTarget = new Vector2(THelper.GetRandomHalf() * 2 * halfWidth, side * GetRandom(1.5f, halfHeight));
            SetState(TAIControllerState.Move);
        }

        void UpdateMove()
        {
            if (mState == TAIControllerState.GetItem)
            {
                if (mTargetItem == null || mTargetItem.IsConsumed)
                {
                    StopMove();
                    return;
                }
                mMoveTarget = new Vector2(mTargetItem.Position.X, mTargetItem.Position.Z);
            }

            Vector3 position = mCharacter.WorldObject.Position;
            Vector2 direction = new Vector2(mMoveTarget.X - position.X, mMoveTarget.Y - position.Z);

            // Gives up after a few seconds, e.g. when the middle wall stands in the way.
            if (direction.LengthSquared() < 0.04f || mStateTimer > 4.0f || !mCharacter.CanMove())
            {
                StopMove();
                return;
            }

            direction.Normalize();
            mCharacter.Move(direction.X, direction.Y);
        }

        void StopMove()
        {
            mTargetItem = null;
            if (mCharacter.State == TCharacterState.Run)
            {
                mCharacter.Idle();
            }
            SetState(TAIControllerState.Idle);
        }

        /// <summary>
        /// Looks for an opponent's snowball that will pass through this character soon; with the
        /// Dodge attribute's chance, steps aside across its path.
        /// </summary>
        bool UpdateDodge()
        {
            TBullet bullet = FindIncomingBullet();
            if (bullet == null || bullet == mJudgedBullet || !mCharacter.CanDodge())
            {
                return false;
            }
            mJudgedBullet = bullet;

            if (!Roll(sDodgeChances[GetAttribute(TAIAttribute.Dodge)]))
            {
                return false;
            }

            Vector3 position = mCharacter.WorldObject.Position;
            Vector2 velocity = new Vector2(bullet.Velocity.X, bullet.Velocity.Z);
            Vector2 side = new Vector2(-velocity.Y, velocity.X);
            side.Normalize();
            // Steps to the side of the path the character already stands on.
            Vector2 offset = new Vector2(position.X - bullet.Position.X, position.Z - bullet.Position.Z);
            if (Vector2.Dot(offset, side) < 0)
            {
                side = -side;
            }

            mTargetItem = null;
            mCharacter.Dodge(side.X, side.Y);
            SetState(TAIControllerState.Dodge);
            return true;
        }

        TBullet FindIncomingBullet()
        {
            Vector3 position = mCharacter.WorldObject.Position;
            TBulletManager bulletManager = mGameWorld.BulletManager;

            for (int i = 0; i < bulletManager.BulletCount; i++)
            {
                TBullet bullet = bulletManager.GetBullet(i);
                if (bullet.IsDestroyed || bullet.Owner == null || bullet.Owner.TeamID == mCharacter.TeamID)
                {
                    continue;
                }

                Vector2 offset = new Vector2(position.X - bullet.Position.X, position.Z - bullet.Position.Z);
                Vector2 velocity = new Vector2(bullet.Velocity.X, bullet.Velocity.Z);
                float speed2 = velocity.LengthSquared();
                if (speed2 <= 0.0f)
                {
                    continue;
                }

                // Time of closest approach on the ground plane, and the distance then.
                float time = Vector2.Dot(offset, velocity) / speed2;
                if (time < 0 || time > sDodgeLookAhead)
                {
                    continue;
                }

                float reach = bullet.Radius + TStatics.sCharacterRadius + sDodgeMargin;
                if ((offset - velocity * time).LengthSquared() < reach * reach)
                {
                    return bullet;
                }
            }
            return null;
        }

        TCharacter FindWeakestOpponent()
        {
            int opponentTeam = (mCharacter.TeamID == 0) ? 1 : 0;
            TCharacter weakest = null;
            for (int i = 0; i < mGameWorld.GetCharacterCount(opponentTeam); i++)
            {
                TCharacter character = mGameWorld.GetCharacter(opponentTeam, i);
                if (character.State != TCharacterState.Freezed && (weakest == null || character.HP < weakest.HP))
                {
                    weakest = character;
                }
            }
            return weakest;
        }

        #endregion

        #region Helpers

        static bool Roll(float chance)
        {
            return THelper.sRandom.NextDouble() < chance;
        }

        static float GetRandom(float min, float max)
        {
            return min + (float)THelper.sRandom.NextDouble() * (max - min);
        }

        #endregion

        #region Properties

        public TCharacter Character
        {
            get { return mCharacter; }
        }

        public TItem TargetItem
        {
            get { return mTargetItem; }
        }

        #endregion
    }
}
