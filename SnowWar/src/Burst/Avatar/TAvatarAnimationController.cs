/*
 * Drives one avatar's skeletal playback. AddAnimation registers clips, and Play picks one by
 * index: it becomes the current clip, or the target to blend into when a clip is already current.
 * Each Update advances the current clip, then BlendAnimations writes the frame's pose into a bone
 * array. That pose is either copied from one clip or mixed bone by bone from current and target
 * over BlendTime. Play must come before the first Update, which reads the current clip while
 * playing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Burst.Game;

namespace Burst.Avatar
{
  public class TAvatarAnimationController
  {
    /// <summary>
    /// A read-only wrapper over mAvatarBones, not a copy, so it reflects each pose Update writes.
    /// </summary>
    public ReadOnlyCollection<Matrix> BoneTransforms
    {
      get{ return mBoneTransforms; }
    }

    public int AnimationCount
    {
      get{ return mAnimations.Count; }
    }

    public TAvatarAnimation CurrentAnimation
    {
      get{ return mCurrentAnimation; }
    }

    public bool IsBlend
    {
      get{ return mIsBlended; }
      set{ mIsBlended = value; }
    }

    public TimeSpan BlendTime
    {
      get{ return mTotalBlendTime; }
      set{ mTotalBlendTime = value; }
    }

    public TAvatarAnimationController()
    {
      // Sized to the reader's bone count; poses are copied in from index 0 and blending loops over
      // its length, so each clip must supply at least this many bones.
      mAvatarBones = new Matrix[AvatarAnimationReader.BoneCount];
      mBoneTransforms = new ReadOnlyCollection<Matrix>( mAvatarBones );

      mTotalBlendTime = TimeSpan.FromMilliseconds( 200 );
    }

    public void Update( TimeSpan timeElapsed )
    {
      if ( mIsPlaying )
      {
        mCurrentAnimation.Update( timeElapsed, mIsLoop );

        BlendAnimations( ref timeElapsed );
      }
    }

    private void BlendAnimations( ref TimeSpan timeElapsed )
    {
      // With blending off or nothing to blend into, a pending target takes over at once and its
      // pose is copied unchanged.
      if ( !mIsBlended || mTargetAnimation == null )
      {
        if ( mTargetAnimation != null )
        {
          mCurrentAnimation = mTargetAnimation;
          mTargetAnimation = null;
        }

        mCurrentAnimation.GetBoneTransforms().CopyTo( mAvatarBones, 0 );

        return;
      }

      mTargetAnimation.Update( timeElapsed, mIsLoop );

      ReadOnlyCollection<Matrix> currentBones = mCurrentAnimation.GetBoneTransforms();
      ReadOnlyCollection<Matrix> targetBones = mTargetAnimation.GetBoneTransforms();

      mCurrentBlendTime += timeElapsed;
      // Blend fraction: with the default 200 ms BlendTime, 50 ms into a blend gives t = 0.25, so
      // the pose is a quarter of the way to the target.
      float t = ( float )( mCurrentBlendTime.TotalSeconds / mTotalBlendTime.TotalSeconds );

      // Once the blend time is used up the target becomes the current clip, and the blend clock is
      // zeroed for the next transition.
      if ( t >= 1.0f )
      {
        mCurrentAnimation = mTargetAnimation;
        mTargetAnimation = null;
        mCurrentAnimation.GetBoneTransforms().CopyTo( mAvatarBones, 0 );
        mCurrentBlendTime = sZeroTimeSpan;
      }
      else
      {
        for ( int i = 0; i < mAvatarBones.Length; ++i )
        {
          // Rotations are slerped as quaternions and translations lerped separately; the rebuilt
          // matrix holds only rotation and translation.
          Quaternion quaternion1 = Quaternion.CreateFromRotationMatrix( currentBones[i] );
          Quaternion quaternion2 = Quaternion.CreateFromRotationMatrix( targetBones[i] );
          Quaternion interpolateQuaternion;
          Quaternion.Slerp( ref quaternion1, ref quaternion2, t, out interpolateQuaternion );

          Vector3 translate1 = currentBones[i].Translation;
          Vector3 translate2 = targetBones[i].Translation;
          Vector3 interpolateTranslate;
          Vector3.Lerp( ref translate1, ref translate2, t, out interpolateTranslate );

          mAvatarBones[i] = Matrix.CreateFromQuaternion( interpolateQuaternion ) * Matrix.CreateTranslation( interpolateTranslate );
        }
      }
    }

    public void AddAnimation( AvatarAnimationPreset animationPreset )
    {
      mAnimations.Add( new TAvatarAnimation( animationPreset ) );
    }

    public void AddAnimation( AvatarAnimationEx animation )
    {
      mAnimations.Add( new TAvatarAnimation( animation ) );
    }

    public TAvatarAnimation GetAnimation( int index )
    {
      return mAnimations[index];
    }

    static TimeSpan sZeroTimeSpan = new TimeSpan();

    /// <summary>
    /// The chosen animation restarts from zero, also after Stop or Pause. If an animation is
    /// already playing, it becomes the blend target instead of replacing it at once.
    /// </summary>
    public void Play( int animationIndex )
    {
      mIsPlaying = true;
      TAvatarAnimation animation = mAnimations[animationIndex];
      animation.SetCurrentPosition( ref sZeroTimeSpan );
      // Restarting the blend clock means a Play during an unfinished blend starts a fresh blend
      // from the current clip to the new target.
      mCurrentBlendTime = sZeroTimeSpan;

      if ( mCurrentAnimation == null )
      {
        mCurrentAnimation = animation;
      }
      else
      {
        mTargetAnimation = animation;
      }
    }

    public void Stop()
    {
      // Rewinds the current clip and drops any pending target; the last written pose stays in the
      // bone array.
      mIsPlaying = false;
      mCurrentAnimation.SetCurrentPosition( ref sZeroTimeSpan );
      mTargetAnimation = null;
    }

    public void Pause()
    {
      mIsPlaying = false;
    }
    
    private List<TAvatarAnimation> mAnimations = new List<TAvatarAnimation>();
    
    private TAvatarAnimation mCurrentAnimation;
    private TAvatarAnimation mTargetAnimation;
    private TimeSpan mCurrentBlendTime;
    private TimeSpan mTotalBlendTime;

    private Matrix[] mAvatarBones;
    private ReadOnlyCollection<Matrix> mBoneTransforms;

    private bool mIsLoop = true;
    private bool mIsBlended = true;
    private bool mIsPlaying = true;
  }
}
