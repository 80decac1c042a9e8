/*
 * Keeps up to a fixed number of particles in a list that Update ages, culls and refills from the
 * emitters, and that Draw turns into camera-facing quads sent in one indexed triangle-list call
 * through a textured, vertex-coloured BasicEffect. The vertex and index arrays are sized once for
 * the capacity, so each frame particle i's quad is rebuilt into vertex slots 4i..4i+3 while the
 * index pattern never changes. Draw sets blend, depth, rasterizer and sampler states itself, then
 * puts blend, depth and rasterizer back.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
    /// <summary>
    /// Particles from its emitters, each drawn as a camera-facing textured square of its size,
    /// turned by its rotation and tinted by its colour, through a BasicEffect.
    /// </summary>
    public class TPointParticleSystem : TParticleSystem
    {
        private List<TParticle3D> mParticles;
        private VertexPositionColorTexture[] mVertices;
        private int[] mIndices;
        private bool mIsDepthBufferEnabled = true;

        public TPointParticleSystem(GraphicsDevice graphicsDevice, ContentManager contentManager)
            : this(graphicsDevice, contentManager, 1000)
        {
        }

        public TPointParticleSystem(GraphicsDevice graphicsDevice, ContentManager contentManager, int maxParticles)
            : base(graphicsDevice, contentManager)
        {
            mMaxParticle = maxParticles;
            mParticles = new List<TParticle3D>(maxParticles);
            mVertices = new VertexPositionColorTexture[maxParticles * 4];
            mIndices = new int[maxParticles * 6];
            // Each quad is two triangles sharing corners 0 and 2, e.g. particle 3 gets indices
            // 12,13,14 and 12,14,15.
            for (int i = 0; i < maxParticles; i++)
            {
                mIndices[i * 6 + 0] = i * 4;
                mIndices[i * 6 + 1] = i * 4 + 1;
                mIndices[i * 6 + 2] = i * 4 + 2;
                mIndices[i * 6 + 3] = i * 4;
                mIndices[i * 6 + 4] = i * 4 + 2;
                mIndices[i * 6 + 5] = i * 4 + 3;
            }

            BasicEffect effect = new BasicEffect(graphicsDevice);
            effect.TextureEnabled = true;
            effect.VertexColorEnabled = true;
            mEffect = effect;
        }

        public Texture2D DiffuseTexture
        {
            get { return mTexture; }
            set { mTexture = value; }
        }

        /// <summary>
        /// When set, particles are hidden behind nearer geometry; they never write depth.
        /// </summary>
        public bool IsDepthBufferEnabled
        {
            get { return mIsDepthBufferEnabled; }
            set { mIsDepthBufferEnabled = value; }
        }

        /// <summary>
        /// Ages the living particles, drops the dead, then lets every emitter add its new ones.
        /// </summary>
        public override void Update(float dt)
        {
            for (int i = mParticles.Count - 1; i >= 0; i--)
            {
                TParticle3D particle = mParticles[i];
                // The particle is copied out, updated and stored back in its slot; Update's result
                // says whether it still lives.
                if (particle.Update(dt))
                {
                    mParticles[i] = particle;
                }
                else
                {
                    // Removal moves the last particle into the dead one's slot; walking from the
                    // end means the moved particle was already updated, e.g. with 5 particles and
                    // slot 2 dead, slot 4 moves to 2 and the list drops to 4. Particle order is
                    // not kept.
                    mParticles[i] = mParticles[mParticles.Count - 1];
                    mParticles.RemoveAt(mParticles.Count - 1);
                }
            }

            for (int i = 0; i < mEmitters.Count; i++)
            {
                // The emitters stop adding at mMaxParticle, which keeps the vertex and index
                // arrays large enough.
                mEmitters[i].Update(dt, mParticles, mMaxParticle);
            }
            mCurrentParticle = mParticles.Count;
        }

        public override void Draw(ref Matrix view, ref Matrix projection)
        {
            // Without a texture nothing is drawn.
            if (mParticles.Count == 0 || mTexture == null)
            {
                return;
            }

            // The camera's right and up axes are the first two columns of the view matrix.
            Vector3 right = new Vector3(view.M11, view.M21, view.M31);
            Vector3 up = new Vector3(view.M12, view.M22, view.M32);

            for (int i = 0; i < mParticles.Count; i++)
            {
                TParticle3D particle = mParticles[i];
                // Cos and sin are pre-scaled by half the size, so axisX and axisY are the rotated
                // half-extents, e.g. size 2 at rotation 0 gives axisX = right and axisY = up.
                float half = particle.mSize * 0.5f;
                float cos = (float)Math.Cos(particle.mRotation) * half;
                float sin = (float)Math.Sin(particle.mRotation) * half;
                Vector3 axisX = right * cos + up * sin;
                Vector3 axisY = up * cos - right * sin;
                Color color = new Color(particle.mColor);

                // Corners go top-left, top-right, bottom-right, bottom-left with matching texture
                // coordinates, the order the index pattern expects.
                mVertices[i * 4 + 0] = new VertexPositionColorTexture(particle.mPosition - axisX + axisY, color, new Vector2(0.0f, 0.0f));
                mVertices[i * 4 + 1] = new VertexPositionColorTexture(particle.mPosition + axisX + axisY, color, new Vector2(1.0f, 0.0f));
                mVertices[i * 4 + 2] = new VertexPositionColorTexture(particle.mPosition + axisX - axisY, color, new Vector2(1.0f, 1.0f));
                mVertices[i * 4 + 3] = new VertexPositionColorTexture(particle.mPosition - axisX - axisY, color, new Vector2(0.0f, 1.0f));
            }

            BasicEffect effect = (BasicEffect)mEffect;
            effect.World = Matrix.Identity;
            effect.View = view;
            effect.Projection = projection;
            effect.Texture = mTexture;

            mGraphicsDevice.BlendState = GetBlendState();
            // With None, particles show through nearer geometry.
            mGraphicsDevice.DepthStencilState = mIsDepthBufferEnabled ? DepthStencilState.DepthRead : DepthStencilState.None;
            mGraphicsDevice.RasterizerState = RasterizerState.CullNone;
            // Clamping keeps texels from the opposite edge out of the quad's border.
            mGraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;

            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                effect.CurrentTechnique.Passes[i].Apply();
                // Only the first mParticles.Count quads are used: four vertices and two triangles
                // each.
                mGraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, mVertices, 0, mParticles.Count * 4, mIndices, 0, mParticles.Count * 2);
            }

            // These are the device's default states, restored for whatever draws next.
            mGraphicsDevice.BlendState = BlendState.Opaque;
            mGraphicsDevice.DepthStencilState = DepthStencilState.Default;
            mGraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }
    }
}
