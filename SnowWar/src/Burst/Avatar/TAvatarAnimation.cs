/*
 * Wraps either a custom AvatarAnimationEx or a built-in AvatarAnimation preset behind one
 * interface, so callers can update, seek and read bone transforms without knowing which kind is
 * held. Each constructor fills exactly one of the two animation fields. Every method then tests
 * whether the custom field is non-null and falls back to the preset when it is. On the custom path
 * Update combines a per-instance loop switch, IsLooping, with the caller's loop request, while the
 * preset path uses the caller's request alone.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Burst.Avatar
{
    /// <summary>
    /// カスタムで定義したアバターアニメと既定義アニメを
    /// 合わせて扱うためのアニメーションクラス
    /// </summary>
    public class TAvatarAnimation
    {
        /// <summary>
        /// カスタムで定義したアバターアニメ
        /// </summary>
        AvatarAnimationEx mCustomAnimation;
        /// <summary>
        /// 既定義アニメ
        /// </summary>
        AvatarAnimation mDefaultAnimation;
        /// <summary>
        /// 既定義アニメかどうか
        /// </summary>
        bool mIsDefaultAnimation;

        /// <summary>
        /// ループするかどうか
        /// </summary>
        bool mIsLoop;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="animation">カスタムで定義したアバターアニメ</param>
        public TAvatarAnimation(AvatarAnimationEx animation)
        {
            // Keeps what Clone returns rather than the caller's instance; mIsDefaultAnimation
            // stays false on this path.
            mCustomAnimation = animation.Clone();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="animationPreset">既定義アニメ</param>
        public TAvatarAnimation(AvatarAnimationPreset animationPreset)
        {
            // The preset path leaves mCustomAnimation null, which is what every later method tests
            // to route calls to mDefaultAnimation.
            mDefaultAnimation = new AvatarAnimation(animationPreset);
            mIsDefaultAnimation = true;
        }

        /// <summary>
        /// アニメの更新
        /// </summary>
        /// <param name="timeElapsed">経過時間</param>
        /// <param name="isLoop">ループするかどうか</param>
        public void Update(TimeSpan timeElapsed, bool isLoop)
        {
            if (mCustomAnimation != null)
            {
                // A custom animation loops only when the caller asks and IsLooping is also true;
                // mIsLoop starts false, so it does not loop until IsLooping is set.
                mCustomAnimation.Update(timeElapsed, isLoop && mIsLoop);
            }
            else
            {
                // Presets ignore mIsLoop and loop purely on the caller's flag.
                mDefaultAnimation.Update(timeElapsed, isLoop);
            }
        }

        /// <summary>
        /// ボーン変換行列を取得
        /// </summary>
        /// <returns></returns>
        public ReadOnlyCollection<Matrix> GetBoneTransforms()
        {
            // The matrices come from whichever animation the constructor chose; read them after
            // Update or SetCurrentPosition to get the pose for the new time.
            if (mCustomAnimation != null)
            {
                return mCustomAnimation.BoneTransforms;
            }

            return mDefaultAnimation.BoneTransforms;
        }

        /// <summary>
        /// 現在の再生位置を取得
        /// </summary>
        /// <param name="timePosition">再生位置</param>
        public void SetCurrentPosition(TimeSpan timePosition)
        {
            // Forwards a local copy to the ref overload, so the caller's value is untouched.
            SetCurrentPosition(ref timePosition);
        }

        /// <summary>
        /// 現在の再生位置を取得
        /// </summary>
        /// <param name="timePosition">再生位置</param>
        public void SetCurrentPosition(ref TimeSpan timePosition)
        {
            // Despite the summary, this seeks: it writes the position into the active animation.
            if (mCustomAnimation != null)
            {
                mCustomAnimation.CurrentPosition = timePosition;
            }
            else
            {
                mDefaultAnimation.CurrentPosition = timePosition;
            }
        }

        /// <summary>
        /// 現在の再生位置を返す
        /// </summary>
        /// <returns>再生位置</returns>
        public TimeSpan GetCurrentPosition()
        {
            if (mCustomAnimation != null)
            {
                return mCustomAnimation.CurrentPosition;
            }

            return mDefaultAnimation.CurrentPosition;
        }

        /// <summary>
        /// アニメ時間の長さを返す
        /// </summary>
        /// <returns>アニメ時間の長さ</returns>
        public TimeSpan GetLength()
        {
            if (mCustomAnimation != null)
            {
                return mCustomAnimation.Length;
            }

            return mDefaultAnimation.Length;
        }

        /// <summary>
        /// アニメ時間の長さの秒を返す
        /// </summary>
        /// <returns>アニメ時間の長さの秒</returns>
        public float GetLengthInSecond()
        {
            // Same length as GetLength, narrowed from double seconds to float, e.g. 2.5 s gives
            // 2.5f.
            if (mCustomAnimation != null)
            {
                return (float)mCustomAnimation.Length.TotalSeconds;
            }

            return (float)mDefaultAnimation.Length.TotalSeconds;
        }

        /// <summary>
        /// 再生位置を割合で返す
        /// </summary>
        /// <returns>再生位置の割合</returns>
        public float GetPositionFraction()
        {
            // The custom animation supplies its own fraction, while the preset's is computed from
            // time below.
            if (mCustomAnimation != null)
            {
                return mCustomAnimation.FrameFraction;
            }
            else
            {
                TimeSpan position = mDefaultAnimation.CurrentPosition;
                // Position over length in milliseconds, e.g. 750 ms into a 3000 ms preset gives
                // 0.25; a zero Length yields NaN or infinity rather than an exception.
                return (float)(position.TotalMilliseconds / mDefaultAnimation.Length.TotalMilliseconds);
            }
        }

        /// <summary>
        /// 既定義アニメかどうか
        /// </summary>
        public bool IsDefaultAnimation
        {
            get
            {
                // True only for instances built from a preset; the custom constructor leaves it
                // false.
                return mIsDefaultAnimation;
            }
        }

        /// <summary>
        /// ループするかどうか
        /// </summary>
        public bool IsLooping
        {
            get
            {
                return mIsLoop;
            }
            set
            {
                // Read only on the custom path; presets ignore it in Update.
                mIsLoop = value;
            }
        }
    }
}
