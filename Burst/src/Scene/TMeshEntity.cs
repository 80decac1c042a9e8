/*
 * Draws a model either through per-part materials or through the model's own effects, and computes
 * its model-space bounds on demand. The constructor snapshots the absolute bone transforms, which
 * both Draw and ComputeAABB use to place each mesh. SetMaterial must run before GetMaterial or
 * SetMaterialToVariant, since both index the materials array. Draw composes LocalTransform, then
 * the bone, then the node's world matrix for every mesh.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Burst.Graphics;

namespace Burst.Scene
{
    /// <summary>
    /// Draws a model with one material per mesh part, or with the model's own effects while no
    /// material is set.
    /// </summary>
    public class TMeshEntity : TEntity
    {
        #region Fields

        private Model mModel;
        private Matrix[] mBoneTransforms;
        private Matrix mLocalTransform = Matrix.Identity;

        /// <summary>
        /// In mesh then part order; shared with every entity of the same mesh and effect until
        /// SetMaterialToVariant gives this entity its own copy of one.
        /// </summary>
        private TMaterial[] mMaterials;

        private BoundingBox mAABB;
        private bool mIsAABBComputed;

        #endregion

        #region Constructors

        public TMeshEntity(Model model)
        {
            mModel = model;
            // Absolute transforms are copied once here, so Draw and ComputeAABB see the bones as
            // they were at construction.
            mBoneTransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(mBoneTransforms);
        }

        #endregion

        #region Methods

        public void SetMaterial(TMaterialManager materialManager, string meshID, string effectID)
        {
            // Cloning gives this entity its own array; its elements stay the manager's shared
            // materials, so replacing one in SetMaterialToVariant leaves other entities untouched.
            mMaterials = (TMaterial[])materialManager.GetMaterials(mModel, meshID, effectID).Clone();
        }

        /// <summary>
        /// Replaces the shared material at this index with a copy only this entity uses, so
        /// changing it tints this entity alone.
        /// </summary>
        public void SetMaterialToVariant(int index)
        {
            mMaterials[index] = mMaterials[index].Clone();
        }

        public TMaterial GetMaterial(int index)
        {
            return mMaterials[index];
        }

        public override void Draw(ref Matrix world, ref Matrix view, ref Matrix projection)
        {
            // XNA multiplies row vectors, so LocalTransform is applied before the node's world
            // transform.
            Matrix entityWorld = mLocalTransform * world;
            // Counts parts across all meshes, matching the materials array's mesh-then-part order;
            // the array needs at least as many entries as the model has parts.
            int partIndex = 0;

            for (int i = 0; i < mModel.Meshes.Count; i++)
            {
                ModelMesh mesh = mModel.Meshes[i];
                Matrix meshWorld = mBoneTransforms[mesh.ParentBone.Index] * entityWorld;

                // The materials array is set for the whole entity, so either every mesh takes this
                // branch or none does.
                if (mMaterials == null)
                {
                    DrawWithModelEffects(mesh, ref meshWorld, ref view, ref projection);
                    continue;
                }

                for (int j = 0; j < mesh.MeshParts.Count; j++)
                {
                    ModelMeshPart part = mesh.MeshParts[j];
                    // Apply sets the material's matrices and returns the effect to draw with; the
                    // device is taken from that effect.
                    Effect effect = mMaterials[partIndex++].Apply(ref meshWorld, ref view, ref projection);
                    GraphicsDevice device = effect.GraphicsDevice;

                    // Buffers are bound once per part, and each pass of the technique then redraws
                    // the same primitives.
                    device.SetVertexBuffer(part.VertexBuffer);
                    device.Indices = part.IndexBuffer;
                    for (int k = 0; k < effect.CurrentTechnique.Passes.Count; k++)
                    {
                        effect.CurrentTechnique.Passes[k].Apply();
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.VertexOffset,
                            part.StartIndex, part.PrimitiveCount);
                    }
                }
            }
        }

        /// <summary>
        /// Lights the model's BasicEffects with the scene's sun and ambient colour.
        /// </summary>
        private static void DrawWithModelEffects(ModelMesh mesh, ref Matrix world, ref Matrix view, ref Matrix projection)
        {
            for (int i = 0; i < mesh.Effects.Count; i++)
            {
                // Any effect exposing matrices gets them; only BasicEffects also get the lights
                // below.
                IEffectMatrices matrices = mesh.Effects[i] as IEffectMatrices;
                if (matrices != null)
                {
                    matrices.World = world;
                    matrices.View = view;
                    matrices.Projection = projection;
                }

                BasicEffect basicEffect = mesh.Effects[i] as BasicEffect;
                if (basicEffect != null)
                {
                    basicEffect.LightingEnabled = true;
                    basicEffect.AmbientLightColor = TRenderManager.AmbientColor;
                    basicEffect.DirectionalLight0.Enabled = true;
                    basicEffect.DirectionalLight0.Direction = TRenderManager.sSunDirection;
                    basicEffect.DirectionalLight0.DiffuseColor = TRenderManager.sSunColor.ToVector3();
                }
            }
            // Draws every part with the effect the model assigned to it.
            mesh.Draw();
        }

        /// <summary>
        /// Bounds of every vertex position in model space (bone transforms applied).
        /// </summary>
        private void ComputeAABB()
        {
            // Starting at the extreme values lets the first position replace both; with no
            // vertices the box stays min float.MaxValue, max float.MinValue.
            Vector3 min = new Vector3(float.MaxValue);
            Vector3 max = new Vector3(float.MinValue);

            for (int i = 0; i < mModel.Meshes.Count; i++)
            {
                ModelMesh mesh = mModel.Meshes[i];
                Matrix bone = mBoneTransforms[mesh.ParentBone.Index];

                for (int j = 0; j < mesh.MeshParts.Count; j++)
                {
                    ModelMeshPart part = mesh.MeshParts[j];
                    VertexDeclaration declaration = part.VertexBuffer.VertexDeclaration;
                    int stride = declaration.VertexStride;
                    // Stays 0 when the declaration has no Position element.
                    int positionOffset = 0;
                    foreach (VertexElement element in declaration.GetVertexElements())
                    {
                        if (element.VertexElementUsage == VertexElementUsage.Position)
                        {
                            positionOffset = element.Offset;
                            break;
                        }
                    }

                    Vector3[] positions = new Vector3[part.NumVertices];
                    // The start is a byte offset: with stride 32, position offset 0 and
                    // VertexOffset 100, reading begins at byte 3200, then takes 12 bytes every 32.
                    part.VertexBuffer.GetData(part.VertexOffset * stride + positionOffset, positions, 0,
                        part.NumVertices, stride);
                    for (int k = 0; k < positions.Length; k++)
                    {
                        // Puts the vertex in model space by its mesh's bone, as Draw does before
                        // the entity's own transforms.
                        Vector3 position = Vector3.Transform(positions[k], bone);
                        Vector3.Min(ref min, ref position, out min);
                        Vector3.Max(ref max, ref position, out max);
                    }
                }
            }

            mAABB = new BoundingBox(min, max);
            mIsAABBComputed = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Model-space bounds, without LocalTransform or the node's transform; read back from the
        /// vertex buffers once, on first use.
        /// </summary>
        public BoundingBox AABB
        {
            get
            {
                // Reads the vertex buffers only on first access; later reads return the cached
                // box.
                if (!mIsAABBComputed)
                {
                    ComputeAABB();
                }
                return mAABB;
            }
        }

        /// <summary>
        /// Applied before the node's world transform.
        /// </summary>
        public Matrix LocalTransform
        {
            get { return mLocalTransform; }
            set { mLocalTransform = value; }
        }

        #endregion
    }
}
