using System;
using Burst.Avatar;
using Microsoft.Xna.Framework;
using Xunit;

namespace SnowWar.Tests
{
    public class AvatarTests
    {
        /// <summary>
        /// A clip whose root bone moves along X through the given positions, turning a quarter turn
        /// about Y at odd frames; the other bones have no track.
        /// </summary>
        private static AvatarAnimationEx CreateClip(params float[] xs)
        {
            AvatarAnimationEx.SFrame[] frames = new AvatarAnimationEx.SFrame[AvatarAnimationReader.BoneCount];
            frames[0].translation = new Vector3[xs.Length];
            frames[0].rotation = new Quaternion[xs.Length];
            for (int i = 0; i < xs.Length; i++)
            {
                frames[0].translation[i] = new Vector3(xs[i], 0, 0);
                frames[0].rotation[i] = Quaternion.CreateFromAxisAngle(Vector3.Up, (i % 2) * MathHelper.PiOver2);
            }
            return new AvatarAnimationEx(frames, xs.Length);
        }

        private static void AssertPose(Matrix expected, Matrix actual)
        {
            for (int i = 0; i < 16; i++)
            {
                Assert.Equal(expected[i], actual[i], 3);
            }
        }

        [Fact]
        public void CustomClipInterpolatesItsFramesAndLoops()
        {
            AvatarAnimationEx clip = CreateClip(0, 4, 0);
            TimeSpan quarter = TimeSpan.FromTicks(clip.Length.Ticks / 4);
            Matrix halfwayToFrame1 = Matrix.CreateRotationY(MathHelper.PiOver4) * Matrix.CreateTranslation(2, 0, 0);

            // 3 frames at 30 per second: the last frame is at 2/30 s.
            Assert.Equal(2.0 / 30.0, clip.Length.TotalSeconds, 4);
            Assert.Equal(AvatarAnimationReader.BoneCount, clip.BoneTransforms.Count);

            clip.Update(quarter, false);
            Assert.Equal(0.25f, clip.FrameFraction, 3);
            AssertPose(halfwayToFrame1, clip.BoneTransforms[0]);
            AssertPose(Matrix.Identity, clip.BoneTransforms[1]);

            // Looping wraps past the end back to the same place.
            clip.Update(clip.Length, true);
            Assert.Equal(0.25f, clip.FrameFraction, 3);
            AssertPose(halfwayToFrame1, clip.BoneTransforms[0]);

            // Without looping it stops on the last frame.
            clip.Update(clip.Length, false);
            Assert.Equal(clip.Length, clip.CurrentPosition);
            Assert.Equal(1.0f, clip.FrameFraction, 3);
            AssertPose(Matrix.Identity, clip.BoneTransforms[0]);

            // A clone keeps its own position.
            AvatarAnimationEx clone = clip.Clone();
            clone.CurrentPosition = TimeSpan.Zero;
            Assert.Equal(clip.Length, clip.CurrentPosition);
        }

        [Fact]
        public void ControllerBlendsIntoTheNextAnimationOverBlendTime()
        {
            TAvatarAnimationController controller = new TAvatarAnimationController();
            controller.AddAnimation(CreateClip(0));
            controller.AddAnimation(CreateClip(8));

            controller.Play(0);
            controller.Update(TimeSpan.FromMilliseconds(10));
            Assert.Equal(0.0f, controller.BoneTransforms[0].Translation.X, 3);

            // 50 ms of the 200 ms blend: a quarter of the way.
            controller.Play(1);
            controller.Update(TimeSpan.FromMilliseconds(50));
            Assert.Equal(2.0f, controller.BoneTransforms[0].Translation.X, 3);
            Assert.Same(controller.GetAnimation(0), controller.CurrentAnimation);

            controller.Update(TimeSpan.FromMilliseconds(150));
            Assert.Equal(8.0f, controller.BoneTransforms[0].Translation.X, 3);
            Assert.Same(controller.GetAnimation(1), controller.CurrentAnimation);

            // Play after Stop plays again.
            controller.Stop();
            controller.Play(0);
            controller.Update(TimeSpan.FromMilliseconds(200));
            Assert.Equal(0.0f, controller.BoneTransforms[0].Translation.X, 3);
        }
    }
}
