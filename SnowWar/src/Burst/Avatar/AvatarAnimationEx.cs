using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;

namespace Burst.Avatar
{
    /// <summary>
    /// A custom avatar animation: one track per bone of rotations and translations sampled 30
    /// times a second. Frame i is shown at i / 30 seconds and the pose in between
    /// is interpolated; Length is the time of the last frame, so a looping clip (whose last frame
    /// repeats its first) wraps there. The bone transforms are local and relative to the bind
    /// pose (identity = standing still).
    /// </summary>
    public class AvatarAnimationEx
    {
        #region Types

        /// <summary>
        /// One bone's track; both arrays hold one entry per frame, or are null for a bone kept at
        /// identity.
        /// </summary>
        public struct SFrame
        {
            public Quaternion[] rotation;
            public Vector3[] translation;
        }

        #endregion

        #region Fields

        private const float FramesPerSecond = 30.0f;

        private SFrame[] mFrames;

        private int mFrameCount;

        private TimeSpan mLength;

        private TimeSpan mCurrentPosition;

        private Matrix[] mBoneTransforms;

        private ReadOnlyCollection<Matrix> mReadOnlyBoneTransforms;

        #endregion

        #region Constructors

        public AvatarAnimationEx(SFrame[] frames, int frameCount)
        {
            mFrames = frames;
            mFrameCount = Math.Max(frameCount, 0);
            mLength = TimeSpan.FromSeconds(Math.Max(mFrameCount - 1, 0) / (double)FramesPerSecond);
            mBoneTransforms = new Matrix[frames.Length];
            mReadOnlyBoneTransforms = new ReadOnlyCollection<Matrix>(mBoneTransforms);
            UpdateBoneTransforms();
        }

        #endregion

        #region Methods

        /// <summary>
        /// A copy sharing the (read-only) frames, with its own position and bone transforms.
        /// </summary>
        public AvatarAnimationEx Clone()
        {
            AvatarAnimationEx lClone = new AvatarAnimationEx(mFrames, mFrameCount);
            lClone.CurrentPosition = mCurrentPosition;
            return lClone;
        }

        /// <summary>
        /// Advances the position; past the end it wraps when looping and stops at Length otherwise.
        /// </summary>
        public void Update(TimeSpan elapsed, bool loop)
        {
            TimeSpan lPosition = mCurrentPosition + elapsed;
            if (loop && mLength.Ticks > 0)
            {
                lPosition = TimeSpan.FromTicks(lPosition.Ticks % mLength.Ticks);
            }
            CurrentPosition = lPosition;
        }

        private void UpdateBoneTransforms()
        {
            // Position in frames: the pose blends frame lIndex into lNext by lAmount.
            float lFrame = (float)(mCurrentPosition.TotalSeconds * FramesPerSecond);
            int lIndex = Math.Max(Math.Min((int)lFrame, mFrameCount - 1), 0);
            int lNext = Math.Min(lIndex + 1, mFrameCount - 1);
            float lAmount = MathHelper.Clamp(lFrame - lIndex, 0.0f, 1.0f);

            for (int i = 0; i < mBoneTransforms.Length; i++)
            {
                Quaternion[] lRotations = mFrames[i].rotation;
                Vector3[] lTranslations = mFrames[i].translation;
                if (mFrameCount == 0 || lRotations == null || lTranslations == null)
                {
                    mBoneTransforms[i] = Matrix.Identity;
                    continue;
                }

                Quaternion lRotation = Quaternion.Slerp(lRotations[lIndex], lRotations[lNext], lAmount);
                Vector3 lTranslation = Vector3.Lerp(lTranslations[lIndex], lTranslations[lNext], lAmount);
                mBoneTransforms[i] = Matrix.CreateFromQuaternion(lRotation) * Matrix.CreateTranslation(lTranslation);
            }
        }

        #endregion

        #region Properties

        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return mReadOnlyBoneTransforms; }
        }

        /// <summary>
        /// Kept within 0..Length; setting it poses the bones at once.
        /// </summary>
        public TimeSpan CurrentPosition
        {
            get { return mCurrentPosition; }
            set
            {
                mCurrentPosition = (value < TimeSpan.Zero) ? TimeSpan.Zero : (value > mLength) ? mLength : value;
                UpdateBoneTransforms();
            }
        }

        public TimeSpan Length
        {
            get { return mLength; }
        }

        /// <summary>
        /// How far through its frames the clip is, 0 at the first frame to 1 at the last (0 for a
        /// clip of one frame).
        /// </summary>
        public float FrameFraction
        {
            get
            {
                if (mFrameCount < 2)
                {
                    return 0.0f;
                }
                return MathHelper.Clamp((float)(mCurrentPosition.TotalSeconds * FramesPerSecond) / (mFrameCount - 1), 0.0f, 1.0f);
            }
        }

        #endregion
    }
}
