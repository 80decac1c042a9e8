/*
 * Holds one billboard's state: position, previous position, size, color, normal with rotation
 * angle in W, angular motion and texture index. Fields are public so the owning billboard system
 * can read and step them directly. CopyTo writes them into a vertex struct.
 */
using Microsoft.Xna.Framework;

namespace Burst.Graphics
{
    public class TBillboard
    {
        #region Fields (12) 

        /// <summary>
        /// Slot number handed out by the owning system; -1 until a constructor sets it.
        /// </summary>
        public int mIndex = -1;

        public Vector3 mPosition = Vector3.Zero;
        public Vector3 mLastPosition = Vector3.Zero;
        public Vector2 mSize = Vector2.One;
        public Vector4 mColor = Vector4.Zero;
        public Vector4 mNormalAndRotation = Vector4.Zero;
        public bool mIsActive = true;
        
        // Angular Velocity (Radian/Sec)
        public float mAngularVelocity = 0;

        // Angular Acceleration (Radian/Sec2)
        public float mAngularAcceleration = 0;

        public float mTextureIndex = 0;

        #endregion Fields 

        #region Constructors (3) 

        public TBillboard(int index, Vector3 position, Vector4 color, Vector2 size)
        {
            mIndex = index;
            mPosition = position;
            mColor = color;
            mSize = size;
            mLastPosition = position;

            mNormalAndRotation = Vector4.Zero;
        }

        public TBillboard(int index, Vector3 position, Vector4 normal, Vector4 color, Vector2 size)
        {
            mIndex = index;
            mPosition = position;
            mColor = color;
            mSize = size;
            mLastPosition = position;

            mNormalAndRotation = normal;
        }

        /// <summary>
        /// Reinitialises a recycled billboard. mIndex and mIsActive are untouched, so the caller
        /// sets mIsActive itself.
        /// </summary>
        public void ResetValues(ref Vector3 position, ref Vector4 color, ref Vector2 size, float textureIndex)
        {
            mPosition = position;
            mColor = color;
            mSize = size;
            mLastPosition = position;
            mTextureIndex = textureIndex;
        }
        #endregion Constructors 

        #region Methods (1) 


        // Public Methods (1) 

        public void CopyTo(ref TBillboardParticleBase particle)
        {
            particle.mPosition = mPosition;
            particle.mLastPosition = mLastPosition;
            particle.mColor = mColor;
            // Size goes into Z and W of mTexCoordAndSize. X and Y, the corner texture coordinates,
            // are left for the caller to fill.
            particle.mTexCoordAndSize.Z = mSize.X;
            particle.mTexCoordAndSize.W = mSize.Y;

            particle.mNormalAndRotation = mNormalAndRotation;

            particle.mTextureIndex = mTextureIndex;
        }

        #endregion Methods 
    } 
}
