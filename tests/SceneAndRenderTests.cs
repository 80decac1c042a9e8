/*
 * Tests the camera's view and projection, how a node hierarchy derives positions, which scene
 * nodes get drawn and with what world matrix, a mesh entity's bounds and materials, and whether
 * the clear colour reaches the back buffer. The camera and node tests touch no graphics device and
 * run on the test thread. The other tests run their bodies through the shared fixture's Invoke,
 * which runs them on the game thread between frames and waits for them. TRecordingEntity captures
 * the world matrices the scene manager hands it. CreateBoxModel builds a one-bone model whose
 * numbers the bounds and material tests depend on.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Burst.Graphics;
using Burst.Scene;
using Xunit;

namespace SnowWar.Tests
{
    /// <summary>
    /// Uses the shared game's graphics device and managers on its thread (run under Xvfb).
    /// </summary>
    [Collection("Game")]
    public class SceneAndRenderTests
    {
        private readonly TGameFixture mFixture;

        public SceneAndRenderTests(TGameFixture fixture)
        {
            mFixture = fixture;
        }

        /// <summary>
        /// Draws nothing and keeps every world matrix it is given, so the count of Worlds is the
        /// number of times the scene drew it.
        /// </summary>
        private class TRecordingEntity : TEntity
        {
            public List<Matrix> Worlds = new List<Matrix>();

            public override void Draw(ref Matrix world, ref Matrix view, ref Matrix projection)
            {
                Worlds.Add(world);
            }
        }

        /// <summary>
        /// Flattens both matrices into 16 floats and compares each pair rounded to 4 decimal
        /// places, which absorbs float error from the trigonometry.
        /// </summary>
        private static void AssertClose(Matrix expected, Matrix actual)
        {
            float[] e = Matrix.ToFloatArray(expected);
            float[] a = Matrix.ToFloatArray(actual);
            for (int i = 0; i < 16; i++)
            {
                Assert.Equal(e[i], a[i], 4);
            }
        }

        /// <summary>
        /// A box from (-1, 0, -2) to (1, 3, 2) in its mesh, lifted 1 by its bone, with a BasicEffect.
        /// </summary>
        private static Model CreateBoxModel(GraphicsDevice device, Vector3 emissiveColor)
        {
            VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[8];
            for (int i = 0; i < 8; i++)
            {
                // Bit 0 of i picks X (-1 or 1), bit 1 picks Y (0 or 3) and bit 2 picks Z (-2 or
                // 2); for example, i = 5 (binary 101) gives (1, 0, 2). Z is never 0, so no corner
                // is the zero vector and Normalize always has a length to divide by.
                Vector3 corner = new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? 0 : 3, (i & 4) == 0 ? -2 : 2);
                vertices[i] = new VertexPositionNormalTexture(corner, Vector3.Normalize(corner), Vector2.Zero);
            }
            VertexBuffer vertexBuffer = new VertexBuffer(device, VertexPositionNormalTexture.VertexDeclaration, 8, BufferUsage.None);
            vertexBuffer.SetData(vertices);
            // Only one triangle is indexed, but the bounds test expects Z to span -2 to 2, which
            // only all eight vertices give.
            IndexBuffer indexBuffer = new IndexBuffer(device, IndexElementSize.SixteenBits, 3, BufferUsage.None);
            indexBuffer.SetData(new short[] { 0, 1, 2 });

            ModelMeshPart part = new ModelMeshPart { VertexBuffer = vertexBuffer, IndexBuffer = indexBuffer, NumVertices = 8, PrimitiveCount = 1 };
            ModelMesh mesh = new ModelMesh(device, new List<ModelMeshPart> { part });
            // The emissive colour passed in here is what the material-type test expects to decide
            // Emissive or Opaque.
            part.Effect = new BasicEffect(device) { EmissiveColor = emissiveColor };
            // The bone's lift of 1 turns the mesh's Y range of 0 to 3 into 1 to 4 in the expected
            // bounds.
            ModelBone bone = new ModelBone { Index = 0, Transform = Matrix.CreateTranslation(0, 1, 0) };
            bone.AddMesh(mesh);
            mesh.ParentBone = bone;
            Model model = new Model(device, new List<ModelBone> { bone }, new List<ModelMesh> { mesh });
            model.Root = bone;
            return model;
        }

        [Fact]
        public void CameraMatricesFollowLookAtAndFOV()
        {
            TCamera camera = new TCamera();
            camera.Position = new Vector3(0, 2, 5);
            camera.LookAt(Vector3.Zero, Vector3.Up);
            camera.SetFOV(MathHelper.PiOver4, 16.0f / 9.0f, 0.5f, 1000.0f);
            // The expected matrices are XNA's own builders given the same position, target, up
            // vector and field-of-view arguments.
            camera.Update(0.0f);

            AssertClose(Matrix.CreateLookAt(new Vector3(0, 2, 5), Vector3.Zero, Vector3.Up), camera.View);
            AssertClose(Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 16.0f / 9.0f, 0.5f, 1000.0f), camera.Projection);
        }

        [Fact]
        public void GrandchildFollowsItsGrandparentsRotationAndMoves()
        {
            TNode root = new TNode("root"), grandparent = new TNode("grandparent"), parent = new TNode("parent"), child = new TNode("child");
            root.AddChild(grandparent);
            grandparent.AddChild(parent);
            parent.AddChild(child);
            // A quarter turn about Y on the grandparent must reach the child through the parent,
            // which only moves.
            grandparent.Rotation = Matrix.CreateRotationY(MathHelper.PiOver2);
            parent.Position = new Vector3(1, 0, 0);
            child.Position = new Vector3(1, 0, 0);
            root.Update();
            // A quarter turn about Y takes +X to -Z, for both offsets.
            Assert.True(Vector3.Distance(new Vector3(0, 0, -2), child.DerivedPosition) < 0.001f, child.DerivedPosition.ToString());

            // Translation applies after the inherited rotation, so raising the grandparent by 5
            // moves the child from (0, 0, -2) to (0, 5, -2).
            grandparent.Position = new Vector3(0, 5, 0);
            root.Update();
            Assert.True(Vector3.Distance(new Vector3(0, 5, -2), child.DerivedPosition) < 0.001f, child.DerivedPosition.ToString());
        }

        [Fact]
        public void SceneDrawsVisibleNodesWithScaleRotationTranslation()
        {
            mFixture.Invoke(game =>
            {
                TSceneManager sceneManager = game.SceneManager;
                TSceneNode node = sceneManager.CreateSceneNode("node");
                TRecordingEntity entity = new TRecordingEntity();
                node.AddEntity(entity);
                node.Position = new Vector3(1, 2, 3);
                node.Rotation = Matrix.CreateRotationY(0.5f);
                node.SetScale(2.0f);

                TSceneNode removed = sceneManager.CreateSceneNode("removed");
                TRecordingEntity removedEntity = new TRecordingEntity();
                removed.AddEntity(removedEntity);
                // The removed node's entity must never be drawn, even though it was created in the
                // same scene manager.
                sceneManager.RemoveSceneNode(removed);

                TCamera camera = new TCamera();
                sceneManager.Draw(camera);
                // The first Draw records one matrix; the second must skip the hidden node, which
                // Assert.Single checks.
                node.Visible = false;
                sceneManager.Draw(camera);
                // The scene manager belongs to the shared game, so the nodes are cleared for the
                // tests that follow.
                sceneManager.Clear();

                Assert.Single(entity.Worlds);
                // XNA multiplies row vectors, so the leftmost matrix applies first: scale, then
                // rotation, then translation.
                AssertClose(Matrix.CreateScale(2.0f) * Matrix.CreateRotationY(0.5f) * Matrix.CreateTranslation(1, 2, 3), entity.Worlds[0]);
                Assert.Empty(removedEntity.Worlds);
            });
        }

        [Fact]
        public void MeshAABBIsModelSpaceBoundsOfVertices()
        {
            mFixture.Invoke(game =>
            {
                TMeshEntity entity = new TMeshEntity(CreateBoxModel(game.GraphicsDevice, Vector3.Zero));

                Assert.Equal(new BoundingBox(new Vector3(-1, 1, -2), new Vector3(1, 4, 2)), entity.AABB);
            });
        }

        [Fact]
        public void MaterialVariantIsTheEntitysOwnCopy()
        {
            mFixture.Invoke(game =>
            {
                Model model = CreateBoxModel(game.GraphicsDevice, Vector3.Zero);
                // Both entities use one model, so only a variant can keep a change from reaching
                // the other.
                TMeshEntity tinted = new TMeshEntity(model);
                TMeshEntity other = new TMeshEntity(model);
                tinted.SetMaterial(game.MaterialManager, "Test/VariantBox", "Effect/SnowBall");
                other.SetMaterial(game.MaterialManager, "Test/VariantBox", "Effect/SnowBall");
                TMaterial shared = other.GetMaterial(0);

                tinted.SetMaterialToVariant(0);
                tinted.GetMaterial(0).DiffuseColor = Color.Red;

                Assert.NotSame(shared, tinted.GetMaterial(0));
                Assert.Equal(Color.Red, tinted.GetMaterial(0).DiffuseColor);
                // The colour change made through the variant must leave the shared material at its
                // White.
                Assert.Equal(Color.White, shared.DiffuseColor);
            });
        }

        [Fact]
        public void MaterialTypeComesFromTheBasicEffect()
        {
            mFixture.Invoke(game =>
            {
                // A nonzero emissive colour of (1, 0, 0) is expected to give Emissive, and zero to
                // give Opaque.
                TMeshEntity glowing = new TMeshEntity(CreateBoxModel(game.GraphicsDevice, new Vector3(1, 0, 0)));
                glowing.SetMaterial(game.MaterialManager, "Test/GlowingBox", "Effect/SnowWarScene");
                TMeshEntity plain = new TMeshEntity(CreateBoxModel(game.GraphicsDevice, Vector3.Zero));
                plain.SetMaterial(game.MaterialManager, "Test/PlainBox", "Effect/SnowWarScene");

                Assert.Equal(TMaterialType.Emissive, glowing.GetMaterial(0).MaterialType);
                Assert.Equal(TMaterialType.Opaque, plain.GetMaterial(0).MaterialType);
            });
        }

        [Fact]
        public void SceneReachesTheBackBufferWithAndWithoutHDR()
        {
            mFixture.Invoke(game =>
            {
                TRenderManager renderManager = game.RenderManager;
                // The previous clear colour and HDR flag are kept so that both statics can be put
                // back for later tests.
                Color clearColor = TRenderManager.sClearColor;
                bool wasHDREnabled = renderManager.IsHDREnabled;
                TRenderManager.sClearColor = new Color(100, 100, 100);
                PresentationParameters parameters = game.GraphicsDevice.PresentationParameters;
                // The buffer covers the whole back buffer; only its middle pixel is checked.
                Color[] pixels = new Color[parameters.BackBufferWidth * parameters.BackBufferHeight];

                // HDR is checked twice in a row, covering the frame right after it is switched on
                // and the next one.
                foreach (bool isHDREnabled in new bool[] { false, true, true })
                {
                    renderManager.IsHDREnabled = isHDREnabled;
                    renderManager.BeginScene();
                    renderManager.EndScene();
                    game.GraphicsDevice.GetBackBufferData(pixels);

                    Color pixel = pixels[pixels.Length / 2];
                    // Bloom only adds light.
                    Assert.InRange(pixel.R, 99, isHDREnabled ? 255 : 101);
                    // Equal red and blue show the grey stayed neutral, with no tint added by
                    // either path.
                    Assert.Equal(pixel.R, pixel.B);
                }

                renderManager.IsHDREnabled = wasHDREnabled;
                TRenderManager.sClearColor = clearColor;
            });
        }
    }
}
