using System;
using Microsoft.Xna.Framework;

namespace Burst.Scene
{
    /// <summary>
    /// A camera placed by position and orientation. View and frustum are rebuilt from them when
    /// something marks the matrices outdated; the projection is set by SetFOV or
    /// SetOrthoProjection.
    /// </summary>
    public class TCamera
    {
        #region Fields

        protected Vector3 mPosition = Vector3.Zero;
        protected Quaternion mRotation = Quaternion.Identity;
        protected Matrix mView = Matrix.Identity;
        protected Matrix mProjection = Matrix.Identity;
        protected BoundingFrustum mFrustum = new BoundingFrustum(Matrix.Identity);
        protected bool mIsMatricesOutdated = true;

        // Extents of the view volume on the near plane, in view space.
        protected float mLeft;
        protected float mRight;
        protected float mTop;
        protected float mBottom;
        protected float mNear;
        protected float mFar;

        #endregion

        #region Methods

        public virtual void Update(float dt)
        {
            if (mIsMatricesOutdated)
            {
                UpdateMatrices();
            }
        }

        /// <summary>
        /// The view is the inverse of the camera's world transform (rotation, then position).
        /// </summary>
        public virtual void UpdateMatrices()
        {
            Matrix world = Matrix.CreateFromQuaternion(mRotation);
            world.Translation = mPosition;
            Matrix.Invert(ref world, out mView);
            mFrustum.Matrix = mView * mProjection;

            mIsMatricesOutdated = false;
        }

        /// <summary>
        /// Turns the camera, where it stands, to face the target.
        /// </summary>
        public void LookAt(Vector3 target, Vector3 up)
        {
            Matrix world = Matrix.CreateLookAt(mPosition, target, up);
            Matrix.Invert(ref world, out world);
            mRotation = Quaternion.CreateFromRotationMatrix(world);
            mIsMatricesOutdated = true;
        }

        public void SetFOV(float fov, float aspectRatio, float near, float far)
        {
            Matrix.CreatePerspectiveFieldOfView(fov, aspectRatio, near, far, out mProjection);
            mTop = near * (float)Math.Tan(fov * 0.5f);
            mRight = mTop * aspectRatio;
            SetExtents(near, far);
        }

        public void SetOrthoProjection(float width, float height, float near, float far)
        {
            Matrix.CreateOrthographic(width, height, near, far, out mProjection);
            mTop = height * 0.5f;
            mRight = width * 0.5f;
            SetExtents(near, far);
        }

        private void SetExtents(float near, float far)
        {
            mBottom = -mTop;
            mLeft = -mRight;
            mNear = near;
            mFar = far;
            mIsMatricesOutdated = true;
        }

        #endregion

        #region Properties

        public Vector3 Position
        {
            get { return mPosition; }
            set
            {
                mPosition = value;
                mIsMatricesOutdated = true;
            }
        }

        public Quaternion Rotation
        {
            get { return mRotation; }
            set
            {
                mRotation = value;
                mIsMatricesOutdated = true;
            }
        }

        /// <summary>
        /// Rebuilt here when outdated, so it is current even before the first Update.
        /// </summary>
        public Matrix View
        {
            get
            {
                if (mIsMatricesOutdated)
                {
                    UpdateMatrices();
                }
                return mView;
            }
        }

        public Matrix Projection
        {
            get { return mProjection; }
        }

        public float Left { get { return mLeft; } }
        public float Right { get { return mRight; } }
        public float Top { get { return mTop; } }
        public float Bottom { get { return mBottom; } }
        public float Near { get { return mNear; } }
        public float Far { get { return mFar; } }

        #endregion
    }
}
