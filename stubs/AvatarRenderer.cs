// Stand-in for the console's avatar renderer and its built-in animations: a standing 71-bone
// skeleton, animations that hold that pose over their length, and a plain lit box where the
// avatar stands.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class AvatarRenderer : IDisposable
    {
        private const float cBoxWidth = 0.5f;
        private const float cBoxDepth = 0.3f;

        private static readonly VertexPositionNormalTexture[] sBoxVertices = CreateBoxVertices();
        private static readonly short[] sBoxIndices = CreateBoxIndices();

        private readonly AvatarDescription mDescription;

        private BasicEffect mEffect;

        /// <summary>
        /// Draws on the device of the Game the GamerServicesComponent was created with.
        /// </summary>
        public AvatarRenderer(AvatarDescription description)
        {
            mDescription = description ?? throw new ArgumentNullException(nameof(description));
            mEffect = new BasicEffect(GamerServicesComponent.GraphicsDevice);
            mEffect.LightingEnabled = true;
            mEffect.DirectionalLight0.Enabled = true;
            mEffect.DiffuseColor = description.ClothingColor;

            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
            LightDirection = Vector3.Normalize(new Vector3(-0.5f, -1.0f, -0.5f));
            LightColor = new Vector3(0.6f);
            AmbientLightColor = new Vector3(0.4f);
        }

        public Matrix World { get; set; }

        public Matrix View { get; set; }

        public Matrix Projection { get; set; }

        public Vector3 LightColor { get; set; }

        public Vector3 AmbientLightColor { get; set; }

        public Vector3 LightDirection { get; set; }

        public ReadOnlyCollection<Matrix> BindPose
        {
            get { return TAvatarSkeleton.BindPose; }
        }

        public ReadOnlyCollection<int> ParentBones
        {
            get { return TAvatarSkeleton.ParentBones; }
        }

        /// <summary>
        /// The box needs nothing loaded, so the avatar is ready until disposed.
        /// </summary>
        public bool IsLoaded
        {
            // This is true from construction on. XNA's renderer instead loads the avatar in the
            // background and reports false until that finishes, so code that waits for IsLoaded
            // never waits here.
            get { return mEffect != null; }
        }

        /// <summary>
        /// A box of the avatar's height standing at World; the pose and the face are not shown.
        /// </summary>
        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
            if (mEffect == null)
            {
                throw new ObjectDisposedException(nameof(AvatarRenderer));
            }

            mEffect.World = Matrix.CreateScale(cBoxWidth, mDescription.Height, cBoxDepth) * World;
            mEffect.View = View;
            mEffect.Projection = Projection;
            mEffect.AmbientLightColor = AmbientLightColor;
            mEffect.DirectionalLight0.DiffuseColor = LightColor;
            mEffect.DirectionalLight0.Direction = LightDirection;

            GraphicsDevice lDevice = mEffect.GraphicsDevice;
            lDevice.BlendState = BlendState.Opaque;
            lDevice.DepthStencilState = DepthStencilState.Default;
            lDevice.RasterizerState = RasterizerState.CullNone;
            foreach (EffectPass lPass in mEffect.CurrentTechnique.Passes)
            {
                lPass.Apply();
                lDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, sBoxVertices, 0, sBoxVertices.Length, sBoxIndices, 0, sBoxIndices.Length / 3);
            }
        }

        public void Dispose()
        {
            if (mEffect != null)
            {
                mEffect.Dispose();
                mEffect = null;
            }
        }

        /// <summary>
        /// A unit box from y 0 to 1, centred on the y axis, four vertices per face.
        /// </summary>
        private static VertexPositionNormalTexture[] CreateBoxVertices()
        {
            Vector3[] lNormals = { Vector3.UnitX, -Vector3.UnitX, Vector3.UnitY, -Vector3.UnitY, Vector3.UnitZ, -Vector3.UnitZ };
            VertexPositionNormalTexture[] lVertices = new VertexPositionNormalTexture[24];
            for (int i = 0; i < lNormals.Length; ++i)
            {
                Vector3 lNormal = lNormals[i];
                Vector3 lSide = new Vector3(lNormal.Y, lNormal.Z, lNormal.X);
                Vector3 lUp = Vector3.Cross(lNormal, lSide);
                for (int j = 0; j < 4; ++j)
                {
                    float lS = (j == 1 || j == 2) ? 1.0f : -1.0f;
                    float lT = (j >= 2) ? 1.0f : -1.0f;
                    Vector3 lPosition = (lNormal + lSide * lS + lUp * lT) * 0.5f + new Vector3(0.0f, 0.5f, 0.0f);
                    lVertices[i * 4 + j] = new VertexPositionNormalTexture(lPosition, lNormal, new Vector2((lS + 1) / 2, (lT + 1) / 2));
                }
            }
            return lVertices;
        }

        private static short[] CreateBoxIndices()
        {
            short[] lIndices = new short[36];
            for (int i = 0; i < 6; ++i)
            {
                short lBase = (short)(i * 4);
                lIndices[i * 6] = lBase;
                lIndices[i * 6 + 1] = (short)(lBase + 1);
                lIndices[i * 6 + 2] = (short)(lBase + 2);
                lIndices[i * 6 + 3] = lBase;
                lIndices[i * 6 + 4] = (short)(lBase + 2);
                lIndices[i * 6 + 5] = (short)(lBase + 3);
            }
            return lIndices;
        }
    }

    /// <summary>
    /// A built-in animation of the stand-in: it holds the standing pose while CurrentPosition
    /// advances over Length.
    /// </summary>
    public class AvatarAnimation
    {
        private static readonly TimeSpan sLength = TimeSpan.FromSeconds(3);

        private readonly ReadOnlyCollection<Matrix> mBoneTransforms;

        private TimeSpan mCurrentPosition;

        /// <summary>
        /// The preset is ignored. Every animation holds the same standing pose for the same three
        /// seconds, unlike XNA, where each preset plays its own motion over its own length.
        /// </summary>
        public AvatarAnimation(AvatarAnimationPreset animationPreset)
        {
            Matrix[] lBones = new Matrix[TAvatarSkeleton.cBoneCount];
            TAvatarSkeleton.BindPose.CopyTo(lBones, 0);
            mBoneTransforms = new ReadOnlyCollection<Matrix>(lBones);
        }

        /// <summary>
        /// Local bone transforms, each relative to its parent.
        /// </summary>
        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return mBoneTransforms; }
        }

        public TimeSpan CurrentPosition
        {
            get { return mCurrentPosition; }
            set { mCurrentPosition = value; }
        }

        public TimeSpan Length
        {
            get { return sLength; }
        }

        /// <summary>
        /// Looping wraps past the end; otherwise the position stops at Length.
        /// </summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan lPosition = mCurrentPosition + elapsedAnimationTime;
            if (loop)
            {
                lPosition = TimeSpan.FromTicks(lPosition.Ticks % sLength.Ticks);
            }
            else if (lPosition > sLength)
            {
                lPosition = sLength;
            }
            mCurrentPosition = lPosition;
        }
    }

    /// <summary>
    /// A standing skeleton about 1.75 m tall facing +Z (its left is +X), feet at the root.
    /// </summary>
    internal static class TAvatarSkeleton
    {
        public const int cBoneCount = 71;

        public static readonly ReadOnlyCollection<Matrix> BindPose;

        public static readonly ReadOnlyCollection<int> ParentBones;

        private static readonly int[] sParents = new int[cBoneCount];

        private static readonly Vector3[] sPositions = new Vector3[cBoneCount];

        static TAvatarSkeleton()
        {
            sParents[(int)AvatarBone.Root] = -1;
            Set(AvatarBone.BackLower, AvatarBone.Root, 0.0f, 1.0f, 0.0f);
            Set(AvatarBone.BackLowerSpecial, AvatarBone.BackLower, 0.0f, 1.0f, -0.12f);
            Set(AvatarBone.BackUpper, AvatarBone.BackLower, 0.0f, 1.3f, 0.0f);
            Set(AvatarBone.Neck, AvatarBone.BackUpper, 0.0f, 1.5f, 0.0f);
            Set(AvatarBone.Head, AvatarBone.Neck, 0.0f, 1.58f, 0.0f);
            Set(AvatarBone.HeadSpecial, AvatarBone.Head, 0.0f, 1.82f, 0.0f);
            Set(AvatarBone.Jaw, AvatarBone.Head, 0.0f, 1.6f, 0.04f);
            Set(AvatarBone.LipLower, AvatarBone.Jaw, 0.0f, 1.6f, 0.1f);
            Set(AvatarBone.LipUpper, AvatarBone.Head, 0.0f, 1.63f, 0.1f);
            Set(AvatarBone.Tongue, AvatarBone.LipLower, 0.0f, 1.6f, 0.08f);

            Pair(AvatarBone.HipLeft, AvatarBone.HipRight, AvatarBone.BackLower, AvatarBone.BackLower, 0.1f, 0.95f, 0.0f);
            Pair(AvatarBone.ThighTwistLeft, AvatarBone.ThighTwistRight, AvatarBone.HipLeft, AvatarBone.HipRight, 0.1f, 0.74f, 0.01f);
            Pair(AvatarBone.KneeLeft, AvatarBone.KneeRight, AvatarBone.HipLeft, AvatarBone.HipRight, 0.1f, 0.52f, 0.02f);
            Pair(AvatarBone.AnkleLeft, AvatarBone.AnkleRight, AvatarBone.KneeLeft, AvatarBone.KneeRight, 0.1f, 0.09f, 0.0f);
            Pair(AvatarBone.ToeLeft, AvatarBone.ToeRight, AvatarBone.AnkleLeft, AvatarBone.AnkleRight, 0.1f, 0.02f, 0.12f);
            Pair(AvatarBone.EyeLeft, AvatarBone.EyeRight, AvatarBone.Head, AvatarBone.Head, 0.035f, 1.66f, 0.09f);
            Pair(AvatarBone.EyebrowLeft, AvatarBone.EyebrowRight, AvatarBone.Head, AvatarBone.Head, 0.035f, 1.7f, 0.1f);
            Pair(AvatarBone.CollarLeft, AvatarBone.CollarRight, AvatarBone.BackUpper, AvatarBone.BackUpper, 0.04f, 1.45f, 0.02f);
            Pair(AvatarBone.ShoulderLeft, AvatarBone.ShoulderRight, AvatarBone.CollarLeft, AvatarBone.CollarRight, 0.18f, 1.44f, 0.0f);
            Pair(AvatarBone.UpperarmTwistLeft, AvatarBone.UpperarmTwistRight, AvatarBone.ShoulderLeft, AvatarBone.ShoulderRight, 0.19f, 1.3f, 0.0f);
            Pair(AvatarBone.LeftLowerarm, AvatarBone.RightLowerarm, AvatarBone.ShoulderLeft, AvatarBone.ShoulderRight, 0.2f, 1.16f, 0.0f);
            Pair(AvatarBone.LowerarmTwistLeft, AvatarBone.LowerarmTwistRight, AvatarBone.LeftLowerarm, AvatarBone.RightLowerarm, 0.205f, 1.03f, 0.01f);
            Pair(AvatarBone.WristLeft, AvatarBone.WristRight, AvatarBone.LeftLowerarm, AvatarBone.RightLowerarm, 0.21f, 0.9f, 0.02f);
            Pair(AvatarBone.SpecialLeft, AvatarBone.SpecialRight, AvatarBone.WristLeft, AvatarBone.WristRight, 0.21f, 0.84f, 0.03f);
            Pair(AvatarBone.PropLeft, AvatarBone.PropRight, AvatarBone.SpecialLeft, AvatarBone.SpecialRight, 0.21f, 0.78f, 0.03f);

            // Thumb, index, middle, ring and little finger, three joints each, hanging from the wrist.
            AvatarBone[] lLeftJoints = { AvatarBone.FingerThumbLeft, AvatarBone.FingerThumb2Left, AvatarBone.FingerThumb3Left };
            AvatarBone[] lRightJoints = { AvatarBone.FingerThumbRight, AvatarBone.FingerThumb2Right, AvatarBone.FingerThumb3Right };
            for (int lFinger = 0; lFinger < 5; ++lFinger)
            {
                AvatarBone lParent = AvatarBone.WristLeft;
                AvatarBone lParentRight = AvatarBone.WristRight;
                Vector3 lOffset = new Vector3(0.01f, -0.05f, 0.05f - 0.02f * lFinger);
                for (int lJoint = 0; lJoint < 3; ++lJoint)
                {
                    Vector3 lAt = sPositions[(int)lParent] + lOffset;
                    Pair(lLeftJoints[lJoint] + lFinger, lRightJoints[lJoint] + lFinger, lParent, lParentRight, lAt.X, lAt.Y, lAt.Z);
                    lParent = lLeftJoints[lJoint] + lFinger;
                    lParentRight = lRightJoints[lJoint] + lFinger;
                    lOffset = new Vector3(0.0f, -0.025f, 0.0f);
                }
            }

            Matrix[] lBindPose = new Matrix[cBoneCount];
            for (int i = 0; i < cBoneCount; ++i)
            {
                Vector3 lParentPosition = (sParents[i] < 0) ? Vector3.Zero : sPositions[sParents[i]];
                lBindPose[i] = Matrix.CreateTranslation(sPositions[i] - lParentPosition);
            }
            BindPose = new ReadOnlyCollection<Matrix>(lBindPose);
            ParentBones = new ReadOnlyCollection<int>(sParents);
        }

        private static void Set(AvatarBone bone, AvatarBone parent, float x, float y, float z)
        {
            sParents[(int)bone] = (int)parent;
            sPositions[(int)bone] = new Vector3(x, y, z);
        }

        /// <summary>
        /// Sets a left bone at x and its right twin mirrored at -x.
        /// </summary>
        private static void Pair(AvatarBone left, AvatarBone right, AvatarBone leftParent, AvatarBone rightParent, float x, float y, float z)
        {
            Set(left, leftParent, x, y, z);
            Set(right, rightParent, -x, y, z);
        }
    }
}
