/*
 * Reads an avatar animation from a content stream into per-bone arrays of rotations and
 * translations. The stream holds a frame length, then a count, then, for each of the 71 bones, a
 * stored frame count followed by that many matrices. Each matrix is split into a quaternion and a
 * translation vector. Bones with fewer stored matrices are padded with identity rotation and zero
 * translation, so every bone's arrays have the same length.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Burst.Avatar
{
    public class AvatarAnimationReader : ContentTypeReader<AvatarAnimationEx>
    {
        public const int BoneCount = 71;
        
        protected override AvatarAnimationEx Read(ContentReader input, AvatarAnimationEx existingInstance)
        {
            int length = input.ReadInt32();

            // One entry per bone. When the second count is zero or negative, no entry is filled in
            // before the array is passed on.
            AvatarAnimationEx.SFrame[] frames = new AvatarAnimationEx.SFrame[BoneCount];
            Matrix pose;

            // Only its sign is tested here: a positive value means bone data follows in the
            // stream.
            int frameNumber = input.ReadInt32();

            if (frameNumber > 0)
            {
                for (int boneIndex = 0; boneIndex < frames.Length; boneIndex++)
                {
                    // Number of matrices actually stored for this bone. It may be smaller than
                    // length.
                    int len = input.ReadInt32();

                    frames[boneIndex] = new AvatarAnimationEx.SFrame();

                    // make room for all of the frames for the current bone
                    frames[boneIndex].translation = new Vector3[length];
                    frames[boneIndex].rotation = new Quaternion[length];

                    // read each frame for the current bone
                    for (int frameIndex = 0; frameIndex < length; frameIndex++)
                    {
                        // Pads short bones. With length 30 and len 20, frames 0 to 19 come from
                        // the stream and frames 20 to 29 hold identity and zero.
                        if (frameIndex < len)
                        {
                            pose = input.ReadMatrix();

                            frames[boneIndex].rotation[frameIndex] = Quaternion.CreateFromRotationMatrix(pose);
                            frames[boneIndex].translation[frameIndex] = pose.Translation;
                        }
                        else
                        {
                            frames[boneIndex].rotation[frameIndex] = Quaternion.Identity;
                            frames[boneIndex].translation[frameIndex] = Vector3.Zero;
                        }
                    }
                }
            }

            return new AvatarAnimationEx(frames, length);
        }
    }
}
