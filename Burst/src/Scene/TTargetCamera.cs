/*
 * Eases a camera's eye point and look-at point toward separate target points, closing a fixed
 * fraction of each remaining gap on every Update call. Update moves both points first and then
 * hands over to the base Update. UpdateMatrices rebuilds the view, frustum and rotation from the
 * current points and clears the outdated flag. SetPositionAndTarget starts a glide, while
 * SetPositionAndTargetImmediate jumps both points at once.
 */
using Microsoft.Xna.Framework;
namespace Burst.Scene
{
    public class TTargetCamera : TCamera
    {
        protected Vector3 mTargetPosition;
        protected Vector3 mLookAtPosition;
        protected Vector3 mLookAtTargetPosition;
        /// <summary>
        /// Fraction of the gap closed per call: 1 snaps to the target and 0 never moves. The blend
        /// does not use dt, so easing follows the number of calls rather than elapsed time.
        /// </summary>
        protected float mPositionBlendRatio = 0.5f;
        protected float mLookAtPositionBlendRatio = 0.5f;
        //--------------------------Construction/Destruction--------------------------
        public TTargetCamera(Vector3 position, Vector3 lookAtPosition)
        {
            mPosition = position;
            mTargetPosition = position;
            mLookAtPosition = lookAtPosition;
            mLookAtTargetPosition = lookAtPosition;
        }

        //--------------------------Operations--------------------------
        public override void Update(float dt)
        {
            // Points move before the base Update runs, so it sees this frame's positions and any
            // outdated flag set here.
            UpdatePositions(dt);

            base.Update(dt);
        }
        //--------------------------Operations--------------------------
        public override void UpdateMatrices()
        {
            Vector3 up = Vector3.Up;
            Matrix.CreateLookAt(ref mPosition, ref mLookAtPosition, ref up, out mView);
            // XNA matrices are row-vector, so view times projection takes world space to clip
            // space.
            mFrustum.Matrix = mView * mProjection;

            Matrix m = mView;
            // Inverting the view gives the camera's world transform, whose rotation part becomes
            // mRotation.
            Matrix.Invert(ref m, out m);
            mRotation = Quaternion.CreateFromRotationMatrix(m);

            mIsMatricesOutdated = false;
        }
        //--------------------------Update Positions-------------------------
        void UpdatePositions(float dt)
        {
            Vector3 diffTemp = mTargetPosition - mPosition;
            // Movement stops once the gap is 0.01 or less, so matrices are not flagged every
            // frame. With position 0, target 1 and ratio 0.5, the steps are 0.5, 0.75 and so on,
            // stopping after seven calls with a gap of 1/128.
            if (diffTemp.LengthSquared() > 0.0001f)
            {
                float invBlendRatio = 1.0f - mPositionBlendRatio;

                mPosition = mTargetPosition * mPositionBlendRatio + mPosition * invBlendRatio;
                mIsMatricesOutdated = true;
            }

            diffTemp = mLookAtTargetPosition - mLookAtPosition;
            if (diffTemp.LengthSquared() > 0.0001f)
            {
                float invBlendRatio = 1.0f - mLookAtPositionBlendRatio;
                mLookAtPosition = mLookAtTargetPosition * mLookAtPositionBlendRatio + mLookAtPosition * invBlendRatio;
                mIsMatricesOutdated = true;
            }
        }
        //--------------------------Set Target Position Immediatly--------------------------
        public void SetPositionAndTargetImmediate(Vector3 position, Vector3 lookAtPosition)
        {
            mTargetPosition = position;
            mPosition = position;

            mLookAtPosition = lookAtPosition;
            mLookAtTargetPosition = lookAtPosition;
            mIsMatricesOutdated = true;
        }
        public void SetPositionAndTarget(Vector3 position, Vector3 lookAtPosition)
        {
            // Matrices are not flagged here; the next Update flags them when it moves the points.
            mTargetPosition = position;
            mLookAtTargetPosition = lookAtPosition;
        }
        //--------------------------Properties--------------------------
        public Vector3 LookAtPosition
        {
            get { return mLookAtPosition; }
            set
            {
                // The target is unchanged, so the next Update eases this point back toward
                // LookAtTargetPosition.
                mLookAtPosition = value;
                mIsMatricesOutdated = true;
            }
        }
        public Vector3 TargetPosition
        {
            get { return mTargetPosition; }
            set { mTargetPosition = value; }
        }
        public Vector3 LookAtTargetPosition
        {
            get { return mLookAtTargetPosition; }
            set { mLookAtTargetPosition = value; }
        }
        public float PositionBlendRatio
        {
            get { return mPositionBlendRatio; }
            set { mPositionBlendRatio = value; }
        }
        public float LookAtPositionBlendRatio
        {
            get { return mLookAtPositionBlendRatio; }
            set { mLookAtPositionBlendRatio = value; }
        }
    }
}
