/*
 * Draws a pool of quads through the cloned "Billboard" effect, using either its "Billboard" or
 * "NormalAlignedBillboard" technique. Callers add billboards up to the capacity, reusing ones from
 * a free stack when available, and keep the returned TBillboard to move or remove it. Update steps
 * each billboard's spin. Draw first expands every active billboard into six vertices in
 * mBaseBillboards, then sets view, projection, sun light and render states and draws two triangles
 * per billboard. The texture, trail and alignment setters push their values straight into the
 * effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
    public class TBillboardSystem : TParticleSystem
    {
        #region Fields (15) 

        private TAlignMode mAlignMode;
        /// <summary>
        /// Vertex array sized at six entries per allowed billboard and refilled from mBillboards
        /// before each draw. Only the first mActiveBillboardCount × 6 entries are drawn.
        /// </summary>
        private TBillboardParticleBase[] mBaseBillboards;

        /// <summary>
        /// Billboards currently added. Removed ones leave this list and wait on mFreeBillboards for
        /// reuse.
        /// </summary>
        private List<TBillboard> mBillboards = new List<TBillboard>();

        private Stack<TBillboard> mFreeBillboards = new Stack<TBillboard>();
        private bool mIsTrailMode = false;
        private float mAccumulatedTime;
        private int mActiveBillboardCount;

        private float mTrailLength = 1.0f;
        #endregion Fields 

        #region Constructors (2) 

        public TBillboardSystem(GraphicsDevice graphicsDevice, ContentManager contentManager)
            : base(graphicsDevice, contentManager)
        {
            // The default capacity of 50 billboards gives a 300-entry vertex array. The loaded
            // effect is cloned so this system's parameter settings do not change the instance the
            // ContentManager caches and shares.
            SetCapacity(50);

            mVertexDeclaration = new VertexDeclaration(TBillboardParticleBase.VertexElements);
            mEffect = mContentManager.Load<Effect>("Effect//Billboard").Clone();
            // Setting the property rather than the field also writes false into the effect's
            // IsTrailMode parameter.
            IsTrailMode = false;
        }

        public TBillboardSystem(GraphicsDevice graphicsDevice, ContentManager contentManager, int capacity) : 
            base(graphicsDevice, contentManager)
        {
            SetCapacity(capacity);

            mVertexDeclaration = new VertexDeclaration(TBillboardParticleBase.VertexElements);
            mEffect = mContentManager.Load<Effect>("Effect//Billboard").Clone();
            IsTrailMode = false;
        }
        #endregion Constructors 

        #region Methods (9) 

        // Public Methods (5) 

        public override void Update(float dt)
        {
            // Each Draw resets mAccumulatedTime to zero, so it only sums time since the last draw.
            mAccumulatedTime += dt;

            for (int i = 0; i < mBillboards.Count; ++i)
            {
                if (mBillboards[i].mIsActive)
                {
                    // Update Rotation
                    if (mBillboards[i].mAngularVelocity != 0 ||
                        mBillboards[i].mAngularAcceleration != 0)
                    {
                        // Velocity is stepped before the angle. A billboard at rest with
                        // acceleration 2 rad/s² and dt = 0.5 gains velocity 1 and turns 0.5 rad in
                        // that step.
                        mBillboards[i].mAngularVelocity += mBillboards[i].mAngularAcceleration * dt;
                        mBillboards[i].mNormalAndRotation.W += mBillboards[i].mAngularVelocity * dt;
                    }
                }
            }
        }

        public override void Draw(ref Matrix view, ref Matrix projection)
        {
            // Vertices are rebuilt on every draw, so changes callers make to TBillboard fields
            // show up without extra calls. An empty system returns before touching the effect or
            // device state.
            UpdateBillboards();

            if (mActiveBillboardCount < 1)
                return;

            mEffect.Parameters["View"].SetValue(view);
            mEffect.Parameters["Projection"].SetValue(projection);
            mEffect.Parameters["LightDirection"].SetValue(TRenderManager.sSunDirection);
            mEffect.Parameters["LightColor"].SetValue(TRenderManager.sSunColor.ToVector3());

            // Blending from mSourceBlend and mDestinationBlend.
            mGraphicsDevice.BlendState = GetBlendState();
            // Depth is tested but not written, so billboards do not block each other through the
            // depth buffer. Culling is off so quads show from both sides.
            mGraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            mGraphicsDevice.RasterizerState = RasterizerState.CullNone;

            for (int i = 0; i < mEffect.CurrentTechnique.Passes.Count; ++i)
            {
                EffectPass pass = mEffect.CurrentTechnique.Passes[i];
                pass.Apply();
                // Primitive count is two triangles per active billboard, e.g. 3 billboards draw 6
                // triangles from 18 vertices.
                mGraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, mBaseBillboards, 0, mActiveBillboardCount * 2, mVertexDeclaration);
            }

            // Afterwards the device is put back to blending off, depth writes on and
            // counter-clockwise culling, not to whatever state it had before.
            mGraphicsDevice.BlendState = BlendState.Opaque;
            mGraphicsDevice.DepthStencilState = DepthStencilState.Default;
            mGraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        /// <summary>
        /// Every overload funnels into the full ref version. A missing color defaults to all ones,
        /// a missing normal to zero, and a missing texture index to 0.
        /// </summary>
        public TBillboard AddBillboard(ref Vector3 position, ref Vector2 size)
        {
            Vector4 normal = Vector4.Zero;
            Vector4 color = Vector4.One;

            return AddBillboard(ref position, ref normal, ref size, ref color, 0);
        }

        public TBillboard AddBillboard(Vector3 position, Vector2 size)
        {
            Vector4 normal = Vector4.Zero;
            Vector4 color = Vector4.One;

            return AddBillboard(ref position, ref normal, ref size, ref color, 0);
        }

        public TBillboard AddBillboard(Vector3 position, Vector2 size, Vector4 color)
        {
            Vector4 normal = Vector4.Zero;
            return AddBillboard(ref position, ref normal, ref size, ref color, 0);
        }

        public TBillboard AddBillboard(ref Vector3 position, ref Vector2 size, ref Vector4 color, float textureIndex)
        {
            Vector4 normal = Vector4.Zero;
            return AddBillboard(ref position, ref normal, ref size, ref color, textureIndex);
        }

        public TBillboard AddBillboard(Vector3 position, Vector4 normalAndRotation, Vector2 size)
        {
            Vector4 color = Vector4.One;

            return AddBillboard(ref position, ref normalAndRotation, ref size, ref color, 0);
        }

        public TBillboard AddBillboard(Vector3 position, Vector4 normalAndRotation, Vector2 size, Vector4 color)
        {
            return AddBillboard(ref position, ref normalAndRotation, ref size, ref color, 0);
        }

        public TBillboard AddBillboard(ref Vector3 position, ref Vector4 normalAndRotation, ref Vector2 size, ref Vector4 color, float textureIndex)
        {
            // A full system returns null rather than growing, so callers must check. Only
            // billboards in mBillboards count toward the limit.
            if (mBillboards.Count >= mMaxParticle)
                return null;

            TBillboard billboard = null;
            if (mFreeBillboards.Count > 0)
            {
                // A recycled billboard keeps its original mIndex; only fresh ones take the next
                // mAvailableStartIndex.
                billboard = mFreeBillboards.Pop();
                billboard.ResetValues(ref position, ref color, ref size, textureIndex);
                billboard.mIsActive = true;
            }
            else
            {
                billboard = new TBillboard(mAvailableStartIndex++, position, normalAndRotation, color, size);
                billboard.mTextureIndex = textureIndex;
            }

            mBillboards.Add(billboard);
            // mCurrentParticle tracks the live count alongside mBillboards.Count; RemoveBillboard
            // decrements it.
            mCurrentParticle ++;

            return billboard;
        }

        /// <summary>
        /// Marks the billboard inactive, parks it on the free stack and takes it out of the list
        /// with a linear search. The caller's reference may be handed out again by a later
        /// AddBillboard.
        /// </summary>
        public void RemoveBillboard(TBillboard billboard)
        {
            billboard.mIsActive = false;
            mFreeBillboards.Push(billboard);
            mBillboards.Remove(billboard);
            mCurrentParticle--;
        }

        public void RemoveAllBillboards()
        {
            // Always removes the head, so the loop runs exactly Count times and every billboard
            // ends up on the free stack.
            while (mBillboards.Count > 0)
            {
                RemoveBillboard(mBillboards[0]);
            }
        }


        // Public Getters and Setters (4) 

        public TAlignMode AlignMode
        {
            get { return mAlignMode; }
            set 
            {
                mAlignMode = value;
                // The enum value indexes sTechniqueNames, so TAlignMode values must be 0 or 1, in
                // that order.
                mEffect.CurrentTechnique = mEffect.Techniques[sTechniqueNames[(int)mAlignMode]];
            }
        }


        public static readonly string[] sTechniqueNames = { "Billboard", "NormalAlignedBillboard" };

        /// <summary>
        /// Corner of each of a billboard's six vertices (two triangles), 0 or 1 on each axis.
        /// </summary>
        public static readonly Vector2[] sBillboardTexcoords = { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 0), new Vector2(1, 1), new Vector2(0, 1) };


        public TBillboard GetBillboard(int index)
        {
            // Out-of-range indices return null instead of throwing. Indices follow list order,
            // which shifts after removals.
            if(index >= 0 && index < mBillboards.Count)
                return mBillboards[index];
            return null;
        }

        public int ActiveBillboardCount
        {
            // The count drawn last frame.
            get { return mActiveBillboardCount; }
        }

        public Texture2D BillboardTexture
        {
            get { return mTexture; }
            set 
            {
                mTexture = value;
                mEffect.Parameters["Texture"].SetValue(mTexture);            
            }
        }

        public bool IsTrailMode
        {
            get { return mIsTrailMode; }
            set
            {
                mIsTrailMode = value;
                mEffect.Parameters["IsTrailMode"].SetValue(mIsTrailMode);
            }
        }

        public float TrailLength
        {
            get { return mTrailLength; }
            set
            {
                mTrailLength = value;
                mEffect.Parameters["TrailLength"].SetValue(mTrailLength);
            }
        }
        #endregion Methods 

        #region Private Methods

        void UpdateBillboards()
        {
            // Active billboards are packed from slot 0 in list order. With capacity N the array
            // holds 6N entries, and AddBillboard's limit keeps the count within it.
            mActiveBillboardCount = 0;


            for (int i = 0; i < mBillboards.Count; ++i)
            {
                if (mBillboards[i].mIsActive)
                {
                    for (int j = 0; j < 6; j++)
                    {
                        // Example: the third active billboard (count 2) fills entries 12 to 17,
                        // and corner j takes its texture coordinate from sBillboardTexcoords[j].
                        int elementIndex = mActiveBillboardCount * 6 + j;

                        mBaseBillboards[elementIndex].mPosition = mBillboards[i].mPosition;
                        mBaseBillboards[elementIndex].mColor = mBillboards[i].mColor;
                        mBaseBillboards[elementIndex].mLastPosition = mBillboards[i].mLastPosition;
                        mBaseBillboards[elementIndex].mNormalAndRotation = mBillboards[i].mNormalAndRotation;
                        mBaseBillboards[elementIndex].mTexCoordAndSize.Z = mBillboards[i].mSize.X;
                        mBaseBillboards[elementIndex].mTexCoordAndSize.W = mBillboards[i].mSize.Y;
                        mBaseBillboards[elementIndex].mTexCoordAndSize.X = sBillboardTexcoords[j].X;
                        mBaseBillboards[elementIndex].mTexCoordAndSize.Y = sBillboardTexcoords[j].Y;
                        mBaseBillboards[elementIndex].mTextureIndex = mBillboards[i].mTextureIndex;
                    }

                    mActiveBillboardCount++;
                }
            }

            mAccumulatedTime = 0.0f;
        }

        void SetCapacity(int capacity)
        {
            mMaxParticle = capacity;
            // The vertex array is reallocated, so earlier contents are lost. Each quad needs six
            // entries because its two triangles share no vertices.
            mBaseBillboards = new TBillboardParticleBase[mMaxParticle * 6];  
        }



        #endregion Private Methods

    }
}
