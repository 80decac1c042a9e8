using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
    /// <summary>
    /// One billboard corner as the Billboard effect reads it. All six corners of a billboard carry
    /// the same data except mTexCoordAndSize.XY, the corner (0 or 1 on each axis) that the shader
    /// turns into an offset of the size held in ZW.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TBillboardParticleBase : IVertexType
    {
        public Vector3 mPosition;
        public Vector3 mLastPosition;
        public Vector4 mColor;
        public Vector4 mTexCoordAndSize;
        public Vector4 mNormalAndRotation;
        public float mTextureIndex;

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
            new VertexElement(24, VertexElementFormat.Vector4, VertexElementUsage.Color, 0),
            new VertexElement(40, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(56, VertexElementFormat.Vector4, VertexElementUsage.Normal, 0),
            new VertexElement(72, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 1)
        };

        public static readonly VertexDeclaration sVertexDeclaration = new VertexDeclaration(VertexElements);

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return sVertexDeclaration; }
        }
    }
}
