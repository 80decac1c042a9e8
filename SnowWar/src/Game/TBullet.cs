/*
 * Simulates one thrown snowball frame by frame, including its flight, special behaviour,
 * collisions, trail and shadow. Each Update advances the elapsed time and runs the handler picked
 * from mUpdateFunctions by mType. It then applies gravity and velocity, destroys the ball when it
 * drops to the ground, and checks hits against the opposing team before checking the arena bounds.
 * Last, it emits trail particles along the distance moved and fades fake balls that have touched a
 * character. The split handlers spawn child balls through the bullet manager, and a shadow
 * billboard follows the ball until Destroy removes it.
 */
namespace SnowWar.Game
{
    using System;
    using Burst.Graphics;
    using Burst.Scene;
    using Burst.System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    class TBullet
    {
        /// <summary>
        /// Signature shared by the per-type handlers, which receive the frame time in seconds.
        /// </summary>
        private delegate void TUpdateFunction(float dt);
        private TBulletManager mBulletManager;
        private TCharacter mOwner;
        private TSceneNode mSceneNode;
        private Vector3 mPosition;
        /// <summary>
        /// Position before the most recent integration step; Update samples trail particles between
        /// this and mPosition.
        /// </summary>
        private Vector3 mLastPosition;
        private Vector3 mVelocity;
        /// <summary>
        /// Unshaken X/Z path that ShakingUpdate advances and offsets from.
        /// </summary>
        private Vector3 mOriginalPosition;
        /// <summary>
        /// Despite its name this is a sideways displacement, not a velocity: ShakingUpdate
        /// multiplies it by a sine to offset the ball from its path.
        /// </summary>
        private Vector3 mRightVelocity;
        private TBulletType mType;
        private int mSubType;
        private TUpdateFunction[] mUpdateFunctions;
        private bool mIsDestroyed = false;
        /// <summary>
        /// While true, UpdatePosition neither moves the ball nor applies gravity; only
        /// ChangeSpeedUpdate sets it.
        /// </summary>
        private bool mIsFreezed = false;
        /// <summary>
        /// Fake balls leave no trail and never hurt anyone; touching an enemy only sets
        /// mIsFakeDestroyed, which starts a fade-out.
        /// </summary>
        private bool mIsFake = false;
        private bool mIsFakeDestroyed = false;
        /// <summary>
        /// Seconds since the first Update; it drives enlarging, shaking and the delay before bound
        /// checks.
        /// </summary>
        private float mDuration;
        private float mPowerFactor;
        /// <summary>
        /// One-shot latch so the split, freeze and shake set-up each runs once per ball.
        /// </summary>
        private bool mHasChangeState;
        /// <summary>
        /// Seconds spent frozen by ChangeSpeedUpdate.
        /// </summary>
        private float mStateFactor;
        private TMaterial mMaterial;
        private TBillboard mShadow;
        /// <summary>
        /// Base shadow size, also passed by ref when the shadow billboard is created.
        /// </summary>
        private static Vector2 sShadowSize = new Vector2(0.8f);
        /// <summary>
        /// Yaw offset in radians between split children: 0.25 rad is about 14.3 degrees, so
        /// FakeSplit's outer pair sits about 28.6 degrees off the parent's heading.
        /// </summary>
        private static float sSplitYaw = 0.25f;

        public TBullet(TBulletManager bulletManager, TCharacter owner, TSceneNode sceneNode,
            ref Vector3 startPosition, ref Vector3 velocity, float powerFactor)
        {
            mBulletManager = bulletManager;
            mOwner = owner;
            mSceneNode = sceneNode;

            mSceneNode.Position = startPosition;

            mPosition = startPosition;
            mLastPosition = mPosition;
            mVelocity = velocity;
            mPowerFactor = powerFactor;

            // Requires the node's first entity to be a TMeshEntity, since the result of the
            // as-cast is dereferenced directly. The material's alpha is the value the Disappear
            // and fake fades change.
            mMaterial = (sceneNode.Entities[0] as TMeshEntity).GetMaterial(0);

            // The shadow starts at the throw position; from then on UpdateShadow repositions and
            // resizes it every frame.
            mShadow = bulletManager.GameWorld.ParticleEffectManager.GetBillboardSystem(TBillboardType.Shadow).AddBillboard(ref mPosition, ref sShadowSize);
            mShadow.mNormalAndRotation.Y = 1;

            // The array is indexed by the TBulletType value; adding a type means registering its
            // handler.
            mUpdateFunctions = new TUpdateFunction[(int)TBulletType.TypeCount];
            mUpdateFunctions[(int)TBulletType.Normal] = NormalUpdate;
            mUpdateFunctions[(int)TBulletType.Shaking] = ShakingUpdate;
            mUpdateFunctions[(int)TBulletType.Split] = SplitUpdate;
            mUpdateFunctions[(int)TBulletType.Enlarge] = EnlargeUpdate;
            mUpdateFunctions[(int)TBulletType.ChangeSpeed] = ChangeSpeedUpdate;
            mUpdateFunctions[(int)TBulletType.Disappear] = DisappearUpdate;
            mUpdateFunctions[(int)TBulletType.FakeSplit] = FakeSplitUpdate;
        }

        public TSceneNode SceneNode
        {
            get { return mSceneNode; }
        }

        public TCharacter Owner
        {
            get { return mOwner; }
        }

        public Vector3 Position
        {
            get { return mPosition; }
        }

        public Vector3 Velocity
        {
            get { return mVelocity; }
        }

        public bool IsDestroyed
        {
            get { return mIsDestroyed; }
        }

        public bool IsFake
        {
            get { return mIsFake; }
        }

        public bool IsFakeDestroyed
        {
            get { return mIsFakeDestroyed; }
        }

        private float mRadius = 0.2f;

        public float Radius
        {
            get { return mRadius; }
            set { mRadius = value; }
        }

        public TBulletType Type
        {
            get { return mType; }
            set { mType = value; }
        }

        public int SubType
        {
            get { return mSubType; }
            set { mSubType = value; }
        }

        public float PowerFactor
        {
            get { return mPowerFactor; }
        }

        /// <summary>
        /// Order matters: the type handler may change velocity, position or freezing before
        /// integration, and collisions are tested at the new position. Once the ball is destroyed,
        /// every later call does nothing.
        /// </summary>
        public void Update(float dt)
        {
            if (!mIsDestroyed)
            {
                mDuration += dt;
                mUpdateFunctions[(int)mType](dt);
                UpdatePosition(dt);
                // The ball counts as landed when its centre is within one radius of height zero.
                if (mPosition.Y <= mRadius)
                {
                    Destroy();
                    TAudioHelper.PlayCue3D(TAudioHelper.TCue3DType.SnowballHit, ref mPosition);
                    mBulletManager.GameWorld.ParticleEffectManager.AddMakeSnowEffect(ref mPosition);
                }
                CheckCollision();

                bool needAddTrail = true;
                // A Disappear ball stops leaving a trail once fully transparent, so it becomes
                // completely invisible.
                if (mType == TBulletType.Disappear && mMaterial.Alpha <= 0)
                {
                    needAddTrail = false;
                }

                if (needAddTrail && !mIsFake)
                {
                    Vector3 vecMove = mPosition - mLastPosition;
                    if (vecMove.LengthSquared() > 0)
                    {
                        float dist = vecMove.Length();
                        float step = 0.05f;
                        // Trail particles are spaced 0.05 apart. For example, a move of 0.23 gives
                        // 4 steps, with particles at 0, 0.05, 0.10 and 0.15 along the move plus
                        // one at the current position.
                        int stepCount = (int)(dist / step);
                        if (stepCount > 0)
                        {
                            Vector3 pos = Vector3.Zero;
                            // Turns vecMove into a unit direction so that step * i is a distance
                            // along the move.
                            vecMove.X /= dist;
                            vecMove.Y /= dist;
                            vecMove.Z /= dist;
                            for (int i = 0; i < stepCount; ++i)
                            {
                                pos.X = mLastPosition.X + vecMove.X * step * i;
                                pos.Y = mLastPosition.Y + vecMove.Y * step * i;
                                pos.Z = mLastPosition.Z + vecMove.Z * step * i;
                                mBulletManager.GameWorld.ParticleEffectManager.AddBallTrailEffect(ref pos, mOwner.CharacterIndex);
                            }
                        }

                        mBulletManager.GameWorld.ParticleEffectManager.AddBallTrailEffect(ref mPosition, mOwner.CharacterIndex);
                    }
                    else
                    {
                        mBulletManager.GameWorld.ParticleEffectManager.AddBallTrailEffect(ref mPosition, mOwner.CharacterIndex);
                    }
                }

                // A fake ball that touched an enemy loses 2 alpha per second, so from SetFake's
                // 0.7 it disappears after about 0.35 s and is then destroyed.
                if (mIsFakeDestroyed)
                {
                    float alpha = mMaterial.Alpha;
                    alpha -= dt * 2.0f;
                    if (alpha < 0)
                    {
                        Destroy();
                        return;
                    }
                    else
                    {
                        mMaterial.Alpha = alpha;
                    }
                }
            }
        }

        /// <summary>
        /// Velocity takes gravity first and position then uses the new velocity. A frozen ball
        /// keeps both unchanged, but its shadow is still refreshed.
        /// </summary>
        private void UpdatePosition(float dt)
        {
            if (!mIsFreezed)
            {
                mLastPosition = mPosition;
                mVelocity.Y += TStatics.sGravity * dt;
                mPosition.X += mVelocity.X * dt;
                mPosition.Y += mVelocity.Y * dt;
                mPosition.Z += mVelocity.Z * dt;
                mSceneNode.Position = mPosition;
            }

            UpdateShadow();
        }

        /// <summary>
        /// The shadow stays at a fixed height under the ball and shrinks and fades as the ball
        /// rises. For example, at Y = 0.5 the factor is 0.75 and the size is 0.6, while at Y = 2 or
        /// higher both size and alpha are zero.
        /// </summary>
        private void UpdateShadow()
        {
            mShadow.mPosition.X = mPosition.X;
            mShadow.mPosition.Z = mPosition.Z;
            mShadow.mPosition.Y = TStatics.sShadowHeight;

            float heightFactor = System.Math.Min(mPosition.Y / 2.0f, 1.0f);
            float factor = 1 - heightFactor;
            mShadow.mColor.W = factor * TStatics.sShadowAlphaFactor;
            if (mType == TBulletType.Enlarge)
            {
                // Enlarge balls scale their shadow by their radius relative to the default 0.2.
                factor *= mRadius / 0.2f;
            }
            mShadow.mSize.X = sShadowSize.X * factor;
            mShadow.mSize.Y = sShadowSize.Y * factor;
        }

        /// <summary>
        /// Repeated calls are harmless because the flag guards them: the shadow is released once
        /// and nulled, and only one explode effect is spawned.
        /// </summary>
        public void Destroy()
        {
            if (!mIsDestroyed)
            {
                mIsDestroyed = true;
                if (mShadow != null)
                {
                    mBulletManager.GameWorld.ParticleEffectManager.GetBillboardSystem(TBillboardType.Shadow).RemoveBillboard(mShadow);
                    mShadow = null;
                }
                mBulletManager.GameWorld.ParticleEffectManager.AddSnowballExplodeEffect(ref mPosition);
            }
        }

        private void CheckCollision()
        {
            CheckCollisionWithTargetPlayers();
            // Skipping the scene check after a player hit keeps a destroyed ball from also playing
            // the bound sound.
            if (!mIsDestroyed)
            {
                CheckCollisionWithStaticScene();
            }
        }

        private void CheckCollisionWithTargetPlayers()
        {
            if (mIsFakeDestroyed)
            {
                return;
            }
            // Teams are 0 and 1; any owner team other than 0 targets team 0.
            int targetTeamID = mOwner.TeamID == 0 ? 1 : 0;
            TGameWorld gameWorld = mBulletManager.GameWorld;
            int characterCount = gameWorld.GetCharacterCount(targetTeamID);
            // The hit volume is a vertical cylinder: horizontal distance up to the sum of both
            // radii, and ball height below the character's height plus the ball radius.
            float distRadiusSquared = mRadius + TStatics.sCharacterRadius;
            distRadiusSquared *= distRadiusSquared;
            for (int i = 0; i < characterCount; ++i)
            {
                TCharacter character = gameWorld.GetCharacter(targetTeamID, i);
                Vector3 characterPosition = character.WorldObject.Position;
                Vector3 dir = characterPosition - mPosition;
                dir.Y = 0;
                if (dir.LengthSquared() <= distRadiusSquared && mPosition.Y < character.Height + mRadius)
                {
                    // A fake ball only starts its fade here and deals no damage; the early return
                    // at the top skips it on later frames.
                    if (mIsFake)
                    {
                        mIsFakeDestroyed = true;
                        return;
                    }

                    if (character.CanHurt())
                    {
                        //hurt
                        float factor = mOwner.Damage;
                        // Heavy throws deal double the owner's damage.
                        if (mPowerFactor >= TCharacter.sHeavyPowerFactor)
                        {
                            factor *= 2;
                        }
                        character.Hurt(mOwner, factor, mPowerFactor, ref mVelocity);
                        Destroy();
                        // hit 

                        Vector3 hitPosition = Vector3.Zero;
                        // dir is not normalized here, so the offset toward the character is the
                        // horizontal separation scaled by the ball radius.
                        hitPosition.X = mPosition.X + dir.X * mRadius;
                        hitPosition.Y = mPosition.Y;
                        hitPosition.Z = mPosition.Z + dir.Z * mRadius;
                        TAudioHelper.PlayCue3D(TAudioHelper.TCue3DType.SnowballHit, ref hitPosition);

                        // The explode effect size is chosen by the throw's power tier, from heavy
                        // through medium to small.
                        if (mPowerFactor >= TCharacter.sHeavyPowerFactor)
                        {
                            gameWorld.ParticleEffectManager.AddSnowballLargeExplodeEffect(ref hitPosition);
                        }
                        else if (mPowerFactor >= TCharacter.sMediumPowerFactor)
                        {
                            gameWorld.ParticleEffectManager.AddSnowballMediumExplodeEffect(ref hitPosition);
                        }
                        else
                        {
                            gameWorld.ParticleEffectManager.AddSnowballSmallExplodeEffect(ref hitPosition);
                        }
                        return;
                    }
                    else
                    {
                        // invincible
                        break;
                    }
                }
            }
        }

        private void CheckCollisionWithStaticScene()
        {
            // Bounds are ignored for the first second of flight. After that, the arena is a
            // rectangle centred on the origin, widened by the ball radius; for a width of 20 and
            // radius 0.2, reaching |X| >= 10.2 destroys the ball.
            if (mDuration > 1)
            {
                float width = mBulletManager.GameWorld.GameSceneManager.Width / 2.0f + mRadius;
                float height = mBulletManager.GameWorld.GameSceneManager.Height / 2.0f + mRadius;
                if (mPosition.X >= width || mPosition.X <= -width || mPosition.Z >= height || mPosition.Z <= -height)
                {
                    Destroy();
                    TAudioHelper.PlayCue3D(TAudioHelper.TCue3DType.SnowballHitBound, ref mPosition);
                }
            }
        }

        private bool IsNearCenterLine()
        {
            // The centre strip is |Z| < 1, a band 2 units wide that the split, freeze and
            // fake-split behaviours wait for.
            return System.Math.Abs(mPosition.Z) < 1;
        }

        private void NormalUpdate(float dt) { }

        /// <summary>
        /// On first reaching the centre strip the ball hangs in place for just over 2 s. It then
        /// aims its horizontal velocity at the nearest enemy, keeping its vertical velocity. The
        /// new horizontal speed is 1.1 times the full speed: a velocity of (3, 4, 0) with length 5
        /// gives 5.5 toward the target.
        /// </summary>
        private void ChangeSpeedUpdate(float dt)
        {
            if (!mHasChangeState && this.IsNearCenterLine())
            {
                mHasChangeState = true;
                mIsFreezed = true;
            }
            if (mHasChangeState && mIsFreezed)
            {
                mStateFactor += dt;
                if (mStateFactor > 2)
                {
                    // Clearing the freeze here keeps this block from running again, because
                    // mHasChangeState stays true.
                    mIsFreezed = false;
                    TGameWorld gameWorld = mBulletManager.GameWorld;
                    TCharacter nearestCharacter = gameWorld.FindNearestCharacter(ref mPosition, mOwner.TeamID == 0 ? 1 : 0);
                    if (nearestCharacter != null)
                    {
                        Vector3 dir = nearestCharacter.WorldObject.Position - mPosition;
                        dir.Y = 0;
                        if (dir.LengthSquared() > 0 && mVelocity.LengthSquared() > 0)
                        {
                            dir.Normalize();
                            float factor = mVelocity.Length() * 1.1f;
                            mVelocity.X = dir.X * factor;
                            mVelocity.Z = dir.Z * factor;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Alpha falls by 5 per second and is clamped at 0, so an alpha of 1 is gone after 0.2 s.
        /// </summary>
        private void DisappearUpdate(float dt)
        {
            if (mMaterial != null)
            {
                float alpha = mMaterial.Alpha;
                if (alpha > 0)
                {
                    alpha -= dt * 5.0f;
                    if (alpha < 0)
                    {
                        alpha = 0;
                    }
                    mMaterial.Alpha = alpha;
                }
            }
        }

        /// <summary>
        /// When the ball first reaches the centre strip it spawns two children angled sSplitYaw to
        /// either side and keeps flying itself, giving three balls. The children move at the
        /// parent's full speed, vertical part included, but horizontally.
        /// </summary>
        private void SplitUpdate(float dt)
        {
            if (!mHasChangeState && this.IsNearCenterLine())
            {
                mHasChangeState = true;
                Vector3 position = mPosition;
                Vector3 dir = mVelocity;
                if (dir.LengthSquared() > 0)
                {
                    float len = dir.Length();
                    dir.X /= len;
                    dir.Y /= len;
                    dir.Z /= len;
                    float yaw = THelper.GetYawFromDirection(ref dir);

                    CreateBullet(ref position, ref dir, yaw + sSplitYaw, len);
                    CreateBullet(ref position, ref dir, yaw - sSplitYaw, len);
                }
            }
        }

        private void FakeSplitUpdate(float dt)
        {
            if (!mHasChangeState && this.IsNearCenterLine())
            {
                mHasChangeState = true;
                Vector3 position = mPosition;
                Vector3 dir = mVelocity;
                if (dir.LengthSquared() > 0)
                {
                    float len = dir.Length();
                    dir.X /= len;
                    dir.Y /= len;
                    dir.Z /= len;
                    // SubType 0 makes the inner pair (±sSplitYaw) fake; any other value makes the
                    // outer pair (±2·sSplitYaw) fake. Either way, each side gets one real and one
                    // fake ball.
                    bool fake = mSubType == 0;
                    float yaw = THelper.GetYawFromDirection(ref dir);

                    TBullet bullet;
                    bullet = CreateBullet(ref position, ref dir, yaw + sSplitYaw, len);
                    if (fake)
                    {
                        bullet.SetFake();
                    }
                    bullet = CreateBullet(ref position, ref dir, yaw + sSplitYaw * 2, len);
                    if (!fake)
                    {
                        bullet.SetFake();
                    }

                    bullet = CreateBullet(ref position, ref dir, yaw - sSplitYaw, len);
                    if (fake)
                    {
                        bullet.SetFake();
                    }
                    bullet = CreateBullet(ref position, ref dir, yaw - sSplitYaw * 2, len);
                    if (!fake)
                    {
                        bullet.SetFake();
                    }
                }
            }
        }

        private void SetFake()
        {
            mIsFake = true;
            // The 0.7 alpha marks the ball as fake and is also the starting point of its fade
            // after a touch.
            mMaterial.Alpha = 0.7f;
        }

        /// <summary>
        /// The incoming direction value is ignored and the caller's variable is overwritten. Each
        /// call resets it to Vector3.Forward first, so successive calls do not affect one another.
        /// The result has zero Y, so children start with no vertical velocity before gravity acts.
        /// </summary>
        private TBullet CreateBullet(ref Vector3 position, ref Vector3 direction, float yaw, float speed)
        {
            direction = Vector3.Forward;
            Matrix matRotation = Matrix.CreateFromYawPitchRoll(yaw, 0, 0);
            Vector3.TransformNormal(ref direction, ref matRotation, out direction);
            direction.X *= speed;
            direction.Y *= speed;
            direction.Z *= speed;
            return mBulletManager.CreateBullet(this, ref position, ref direction);
        }

        /// <summary>
        /// On first call this builds a sideways vector: velocity divided by 0.7 times its length,
        /// crossed with the up vector. Each frame the ball is then set beside its unshaken path by
        /// that vector times sin(8t), a swing of about 0.785 s per cycle. Only X and Z are
        /// affected.
        /// </summary>
        private void ShakingUpdate(float dt)
        {
            if (!mHasChangeState)
            {
                mHasChangeState = true;
                mRightVelocity = mVelocity;
                if (mRightVelocity.LengthSquared() > 0)
                {
                    float len = mRightVelocity.Length() * 0.7f;
                    mRightVelocity.X /= len;
                    mRightVelocity.Y /= len;
                    mRightVelocity.Z /= len;
                    Vector3.Cross(ref mRightVelocity, ref TStatics.sUpVector, out mRightVelocity);
                }
                mOriginalPosition = mPosition;
            }

            mOriginalPosition.X += mVelocity.X * dt;
            mOriginalPosition.Z += mVelocity.Z * dt;
            float factor = (float)System.Math.Sin(mDuration * 8.0f);
            mPosition.X = mOriginalPosition.X + mRightVelocity.X * factor;
            mPosition.Z = mOriginalPosition.Z + mRightVelocity.Z * factor;
        }

        /// <summary>
        /// Radius grows linearly from 0.1: 0.2 (the default) at 0.2 s and 0.6 at 1 s. The mesh
        /// scale follows the same factor, and the larger radius widens the hit cylinder, raises the
        /// ground-contact height and enlarges the shadow.
        /// </summary>
        private void EnlargeUpdate(float dt)
        {
            float factor = 1 + mDuration * 5;
            this.Radius = 0.1f * factor;
            mSceneNode.SetScale(0.1f * factor);
        }
    }
}
