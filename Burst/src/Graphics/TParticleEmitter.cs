using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Burst.Graphics
{
    /// <summary>
    /// Makes particles for a particle system: while enabled, EmitCount particles every
    /// EmitInterval at Position, and EmitCount more at each point passed to AddEmitPoint whether
    /// enabled or not. Every "1"/"2" pair is a range each particle takes a random value from.
    /// </summary>
    public class TParticleEmitter
    {
        public static Random sRandom = new Random();

        #region Fields
        private TEmitMode mEmitMode = TEmitMode.PointMode;
        private bool mIsEnabled = true;
        private int mEmitCount = 10;
        private float mEmitInterval = 0.1f;
        private float mLife1 = 1.0f;
        private float mLife2 = 1.0f;
        private float mSize1 = 1.0f;
        private float mSize2 = 1.0f;
        private float mRadius1;
        private float mRadius2;
        private Color mColor1 = Color.White;
        private Color mColor2 = Color.White;
        private Vector3 mVelocity1;
        private Vector3 mVelocity2;
        private Vector3 mAcceleration;
        private Vector3 mNormal = Vector3.Up;
        private Vector3 mPosition;
        private bool mHasRotation;
        private float mAngularSpeed1;
        private float mAngularSpeed2;
        private bool mIsFadeOut;
        private float mFadeOutFactor = 1.0f;
        private float mFadeOutExpandFactor;

        private float mEmitTimer;
        private List<Vector3> mEmitPoints = new List<Vector3>();
        #endregion

        #region Constructors
        public TParticleEmitter(Vector3 position)
        {
            mPosition = position;
        }

        /// <summary>
        /// Copies every setting; the copy starts with no pending emit points and a fresh timer.
        /// </summary>
        public TParticleEmitter(TParticleEmitter emitter)
        {
            mEmitMode = emitter.mEmitMode;
            mIsEnabled = emitter.mIsEnabled;
            mEmitCount = emitter.mEmitCount;
            mEmitInterval = emitter.mEmitInterval;
            mLife1 = emitter.mLife1;
            mLife2 = emitter.mLife2;
            mSize1 = emitter.mSize1;
            mSize2 = emitter.mSize2;
            mRadius1 = emitter.mRadius1;
            mRadius2 = emitter.mRadius2;
            mColor1 = emitter.mColor1;
            mColor2 = emitter.mColor2;
            mVelocity1 = emitter.mVelocity1;
            mVelocity2 = emitter.mVelocity2;
            mAcceleration = emitter.mAcceleration;
            mNormal = emitter.mNormal;
            mPosition = emitter.mPosition;
            mHasRotation = emitter.mHasRotation;
            mAngularSpeed1 = emitter.mAngularSpeed1;
            mAngularSpeed2 = emitter.mAngularSpeed2;
            mIsFadeOut = emitter.mIsFadeOut;
            mFadeOutFactor = emitter.mFadeOutFactor;
            mFadeOutExpandFactor = emitter.mFadeOutExpandFactor;
        }
        #endregion

        #region Properties
        public TEmitMode EmitMode { get { return mEmitMode; } set { mEmitMode = value; } }
        public bool IsEnabled { get { return mIsEnabled; } set { mIsEnabled = value; } }
        public int EmitCount { get { return mEmitCount; } set { mEmitCount = value; } }
        public float EmitInterval { get { return mEmitInterval; } set { mEmitInterval = value; } }
        public float Life1 { get { return mLife1; } set { mLife1 = value; } }
        public float Life2 { get { return mLife2; } set { mLife2 = value; } }
        public float Size1 { get { return mSize1; } set { mSize1 = value; } }
        public float Size2 { get { return mSize2; } set { mSize2 = value; } }
        public float Radius1 { get { return mRadius1; } set { mRadius1 = value; } }
        public float Radius2 { get { return mRadius2; } set { mRadius2 = value; } }
        public Color Color1 { get { return mColor1; } set { mColor1 = value; } }
        public Color Color2 { get { return mColor2; } set { mColor2 = value; } }
        public Vector3 Velocity1 { get { return mVelocity1; } set { mVelocity1 = value; } }
        public Vector3 Velocity2 { get { return mVelocity2; } set { mVelocity2 = value; } }
        public Vector3 Acceleration { get { return mAcceleration; } set { mAcceleration = value; } }
        /// <summary>
        /// Normal of the plane the disk and ring modes emit in.
        /// </summary>
        public Vector3 Normal { get { return mNormal; } set { mNormal = value; } }
        public Vector3 Position { get { return mPosition; } set { mPosition = value; } }
        /// <summary>
        /// With rotation each particle starts at a random angle and spins at AngularSpeed1..2
        /// radians per second.
        /// </summary>
        public bool HasRotation { get { return mHasRotation; } set { mHasRotation = value; } }
        public float AngularSpeed1 { get { return mAngularSpeed1; } set { mAngularSpeed1 = value; } }
        public float AngularSpeed2 { get { return mAngularSpeed2; } set { mAngularSpeed2 = value; } }
        public bool IsFadeOut { get { return mIsFadeOut; } set { mIsFadeOut = value; } }
        /// <summary>
        /// Share of each particle's life, at its end, spent fading out (1 = all its life).
        /// </summary>
        public float FadeOutFactor { get { return mFadeOutFactor; } set { mFadeOutFactor = value; } }
        /// <summary>
        /// Size change a particle reaches when fully faded, e.g. -0.5 = half size.
        /// </summary>
        public float FadeOutExpandFactor { get { return mFadeOutExpandFactor; } set { mFadeOutExpandFactor = value; } }
        #endregion

        #region Methods
        /// <summary>
        /// One burst of EmitCount particles at this point on the next update.
        /// </summary>
        public void AddEmitPoint(ref Vector3 position)
        {
            mEmitPoints.Add(position);
        }

        /// <summary>
        /// Adds this frame's particles to the list, never past maxParticles in all.
        /// </summary>
        public void Update(float dt, List<TParticle3D> particles, int maxParticles)
        {
            for (int i = 0; i < mEmitPoints.Count; i++)
            {
                Emit(mEmitPoints[i], particles, maxParticles);
            }
            mEmitPoints.Clear();

            if (!mIsEnabled)
            {
                return;
            }

            mEmitTimer += dt;
            if (mEmitInterval <= 0.0f)
            {
                mEmitTimer = 0.0f;
                Emit(mPosition, particles, maxParticles);
            }
            while (mEmitInterval > 0.0f && mEmitTimer >= mEmitInterval)
            {
                mEmitTimer -= mEmitInterval;
                Emit(mPosition, particles, maxParticles);
            }
        }

        /// <summary>
        /// Where a particle starts and how it moves, for a radius r taken from Radius1..2:
        /// PointMode at the centre; SphereMode r away in any direction; DiskMode r away in the
        /// plane of Normal; RingMode on the Radius2 circle of that plane; RingSpreadMode from the
        /// Radius1 circle outward to Radius2 over its life; Explode from the centre outward to r
        /// over its life. Velocity1..2 is added in every mode.
        /// </summary>
        private void Emit(Vector3 center, List<TParticle3D> particles, int maxParticles)
        {
            for (int n = 0; n < mEmitCount && particles.Count < maxParticles; n++)
            {
                TParticle3D particle = new TParticle3D();
                float radius = Random(mRadius1, mRadius2);
                float life = Random(mLife1, mLife2);
                Vector3 direction = (mEmitMode == TEmitMode.SphereMode || mEmitMode == TEmitMode.Explode) ? RandomDirection() : RandomPlanarDirection();
                Vector3 offset = Vector3.Zero;
                Vector3 velocity = new Vector3(Random(mVelocity1.X, mVelocity2.X), Random(mVelocity1.Y, mVelocity2.Y), Random(mVelocity1.Z, mVelocity2.Z));

                switch (mEmitMode)
                {
                    case TEmitMode.SphereMode:
                    case TEmitMode.DiskMode:
                        offset = direction * radius;
                        break;
                    case TEmitMode.RingMode:
                        offset = direction * mRadius2;
                        break;
                    case TEmitMode.RingSpreadMode:
                        offset = direction * mRadius1;
                        velocity += direction * (mRadius2 - mRadius1) / life;
                        break;
                    case TEmitMode.Explode:
                        velocity += direction * radius / life;
                        break;
                }

                particle.mPosition = center + offset;
                particle.mVelocity = velocity;
                particle.mAcceleration = mAcceleration;
                particle.mLife = life;
                particle.mColor = Color.Lerp(mColor1, mColor2, Random(0.0f, 1.0f)).ToVector4();
                particle.mStartAlpha = particle.mColor.W;
                particle.mSize = particle.mStartSize = Random(mSize1, mSize2);
                if (mHasRotation)
                {
                    particle.mRotation = Random(0.0f, MathHelper.TwoPi);
                    particle.mAngularSpeed = Random(mAngularSpeed1, mAngularSpeed2);
                }
                particle.mIsFadeOut = mIsFadeOut;
                particle.mFadeOutFactor = mFadeOutFactor;
                particle.mFadeOutExpandFactor = mFadeOutExpandFactor;

                particles.Add(particle);
            }
        }

        private static float Random(float value1, float value2)
        {
            return value1 + (value2 - value1) * (float)sRandom.NextDouble();
        }

        private static Vector3 RandomDirection()
        {
            float z = Random(-1.0f, 1.0f);
            float angle = Random(0.0f, MathHelper.TwoPi);
            float r = (float)Math.Sqrt(1.0f - z * z);
            return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
        }

        /// <summary>
        /// A unit vector at a random angle in the plane whose normal is Normal.
        /// </summary>
        private Vector3 RandomPlanarDirection()
        {
            Vector3 normal = mNormal.LengthSquared() > 0.0f ? Vector3.Normalize(mNormal) : Vector3.Up;
            Vector3 tangent = Vector3.Cross(normal, Math.Abs(normal.X) < 0.9f ? Vector3.UnitX : Vector3.UnitZ);
            tangent.Normalize();
            Vector3 bitangent = Vector3.Cross(normal, tangent);
            float angle = Random(0.0f, MathHelper.TwoPi);
            return tangent * (float)Math.Cos(angle) + bitangent * (float)Math.Sin(angle);
        }
        #endregion
    }
}
