using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Burst.Graphics;
using Burst.Game;

namespace Burst.Graphics
{
    /// <summary>
    /// One emitted particle: it moves by its velocity and acceleration, spins, and while fading
    /// out loses its alpha and grows or shrinks by the expand factor.
    /// </summary>
    public struct TParticle3D
    {
        public Vector3 mPosition;
        public Vector3 mVelocity;
        public Vector3 mAcceleration;
        public Vector4 mColor;
        public float mStartAlpha;
        public float mSize;
        public float mStartSize;
        public float mLife;
        public float mAge;
        public float mRotation;
        public float mAngularSpeed;
        public bool mIsFadeOut;
        /// <summary>
        /// Share of the life, at its end, over which the particle fades: 1 fades all life long,
        /// 0.4 only in the last 40%.
        /// </summary>
        public float mFadeOutFactor;
        /// <summary>
        /// Size change reached when fully faded: 0.2 ends 20% larger, -0.5 at half size.
        /// </summary>
        public float mFadeOutExpandFactor;

        /// <summary>
        /// Advances the particle by dt; false once it has outlived its life.
        /// </summary>
        public bool Update(float dt)
        {
            mAge += dt;
            if (mAge >= mLife)
            {
                return false;
            }

            mVelocity += mAcceleration * dt;
            mPosition += mVelocity * dt;
            mRotation += mAngularSpeed * dt;

            if (mIsFadeOut)
            {
                float fadeTime = mLife * mFadeOutFactor;
                float fade = fadeTime > 0.0f ? MathHelper.Clamp((mAge - (mLife - fadeTime)) / fadeTime, 0.0f, 1.0f) : 0.0f;
                mColor.W = mStartAlpha * (1.0f - fade);
                mSize = MathHelper.Max(0.0f, mStartSize * (1.0f + mFadeOutExpandFactor * fade));
            }
            return true;
        }
    }
}
