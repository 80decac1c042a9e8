/*
 * Owns every billboard and particle system in the game and the emitters that feed them. The
 * constructor builds two billboard systems, five point particle systems and ten emitters in fixed
 * array slots. The getters cast an enum straight to a slot index, so each enum's values must match
 * that order. Emitters start disabled and receive positions through the Add…Effect methods,
 * several of which layer more than one emitter into a single effect. Update and Draw visit the
 * billboard systems first and then the particle systems.
 */
using Burst.Game;
using Burst.Graphics;
using Burst.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace SnowWar.Game
{
    class TParticleEffectManager
    {
        private TBaseGame mBaseGame;
        private ContentManager mContentManager;
        private GraphicsDevice mGraphicsDevice;

        /// <summary>
        /// Slots by texture: 0 PointStar, 1 Star, 2 Triangle, 3 Ball, 4 Dust; indexed by
        /// TParticleEffectType.
        /// </summary>
        private TParticleSystem[] mParticleSystems;
        /// <summary>
        /// Slots 0 to 2 each feed particle systems 0 to 2, slots 3 to 6 share system 3, and slots 7
        /// to 9 share system 4; indexed by TEmitterType.
        /// </summary>
        private TParticleEmitter[] mEmitters;
        /// <summary>
        /// Slot 0 uses the icon sheet and slot 1 the shadow texture; indexed by TBillboardType.
        /// </summary>
        private TBillboardSystem[] mBillboardSystems;

        public TParticleEffectManager(TBaseGame baseGame)
        {
            mBaseGame = baseGame;
            mContentManager = baseGame.Content;
            mGraphicsDevice = baseGame.GraphicsDevice;
            // Init loads textures through the content manager and creates systems on the device,
            // so both fields must be set before it runs.
            Init();
        }

        public void Update(float dt)
        {
            for (int i = 0; i < mBillboardSystems.Length; i++)
                mBillboardSystems[i].Update(dt);

            for (int i = 0; i < mParticleSystems.Length; i++)
                mParticleSystems[i].Update(dt);
        }

        /// <summary>
        /// Particle systems draw after the billboards, so they blend over billboards already drawn
        /// in the frame.
        /// </summary>
        public void Draw(ref Matrix view, ref Matrix projection)
        {
            for (int i = 0; i < mBillboardSystems.Length; i++)
                mBillboardSystems[i].Draw(ref view, ref projection);

            for (int i = 0; i < mParticleSystems.Length; i++)
                mParticleSystems[i].Draw(ref view, ref projection);
        }

        private void Init()
        {
            mParticleSystems = new TParticleSystem[5];
            mEmitters = new TParticleEmitter[10];

            mBillboardSystems = new TBillboardSystem[2];

            TBillboardSystem bs = new TBillboardSystem(mGraphicsDevice, mContentManager, 20);
            mBillboardSystems[0] = bs;
            bs.BillboardTexture = mContentManager.Load<Texture2D>("Texture/ASW_icons_export");
            bs.AlignMode = TAlignMode.ViewAilgn;
            bs.SrcBlend = Blend.SourceAlpha;
            bs.DestBlend = Blend.InverseSourceAlpha;
            // The icon sheet is divided into a 4 by 7 grid of images.
            bs.TextureCount = new Point(4, 7);

            bs = new TBillboardSystem(mGraphicsDevice, mContentManager, 80);
            mBillboardSystems[1] = bs;
            bs.BillboardTexture = mContentManager.Load<Texture2D>("Texture/Shadow");
            // Shadows are aligned by a normal instead of by the view, unlike the icon billboards.
            bs.AlignMode = TAlignMode.NormalAlign;
            bs.SrcBlend = Blend.SourceAlpha;
            bs.DestBlend = Blend.InverseSourceAlpha;

            TPointParticleSystem ps;
            TParticleEmitter emitter;

            ps = new TPointParticleSystem(mGraphicsDevice, mContentManager, 100);
            mParticleSystems[0] = ps;
            ps.DiffuseTexture = mContentManager.Load<Texture2D>("Texture/Particle/PointStar");
            ps.SrcBlend = Blend.SourceAlpha;
            // SourceAlpha with One is additive blending, so overlapping particles brighten each
            // other instead of covering; systems 0 to 3 all blend this way.
            ps.DestBlend = Blend.One;
            ps.IsDepthBufferEnabled = true;

            emitter = new TParticleEmitter(new Vector3(0.0f, 3.0f, 0.0f));
            ps.AddEmitter(emitter);
            mEmitters[0] = emitter;
            emitter.EmitMode = TEmitMode.Explode;
            emitter.IsFadeOut = true;
            emitter.FadeOutExpandFactor = -0.01f;

            emitter.Life1 = 0.3f;
            emitter.Life2 = 1.5f;
            emitter.Size1 = 0.8f;
            emitter.Size2 = 3.0f;
            emitter.Radius1 = 0.1f;
            emitter.Radius2 = 0.5f;
            emitter.Color1 = Color.SlateBlue;
            emitter.Color2 = Color.Aqua;

            emitter.HasRotation = true;
            emitter.AngularSpeed1 = 0.05f;
            emitter.AngularSpeed2 = 0.3f;

            // Disabled at creation; the explode effects supply its emit points when needed.
            emitter.IsEnabled = false;

            ps = new TPointParticleSystem(mGraphicsDevice, mContentManager, 200);
            mParticleSystems[1] = ps;
            ps.DiffuseTexture = mContentManager.Load<Texture2D>("Texture/Particle/Star");
            ps.SrcBlend = Blend.SourceAlpha;
            ps.DestBlend = Blend.One;
            ps.IsDepthBufferEnabled = true;

            emitter = new TParticleEmitter(new Vector3(0.0f, 3.0f, 3.0f));
            ps.AddEmitter(emitter);
            mEmitters[1] = emitter;
            emitter.EmitMode = TEmitMode.Explode;
            emitter.IsFadeOut = true;
            emitter.FadeOutExpandFactor = -0.01f;

            emitter.Life1 = 0.3f;
            emitter.Life2 = 1.5f;
            emitter.Size1 = 1.2f;
            emitter.Size2 = 4.0f;
            emitter.Radius1 = 1.0f;
            emitter.Radius2 = 0.5f;
            emitter.HasRotation = false;
            emitter.Color1 = Color.LightGoldenrodYellow;
            emitter.Color2 = Color.Orange;

            emitter.HasRotation = true;
            emitter.AngularSpeed1 = 1.5f;
            emitter.AngularSpeed2 = 0.8f;

            emitter.IsEnabled = false;
            // A negative y acceleration pulls the star particles down after the burst.
            emitter.Acceleration = new Vector3(0.0f, -8.0f, 0.0f);

            ps = new TPointParticleSystem(mGraphicsDevice, mContentManager, 100);
            mParticleSystems[2] = ps;
            ps.DiffuseTexture = mContentManager.Load<Texture2D>("Texture/Particle/Triangle");
            ps.SrcBlend = Blend.SourceAlpha;
            ps.DestBlend = Blend.One;
            ps.IsDepthBufferEnabled = true;

            emitter = new TParticleEmitter(new Vector3(0.0f, 3.0f, -3.0f));
            ps.AddEmitter(emitter);
            mEmitters[2] = emitter;
            emitter.EmitMode = TEmitMode.Explode;
            emitter.IsFadeOut = true;
            emitter.FadeOutExpandFactor = -0.01f;

            emitter.Life1 = 0.3f;
            emitter.Life2 = 1.5f;
            emitter.Size1 = 1.0f;
            emitter.Size2 = 2.0f;
            emitter.Radius1 = 2.5f;
            emitter.Radius2 = 3.5f;
            emitter.HasRotation = true;
            emitter.AngularSpeed1 = 0.1f;
            emitter.AngularSpeed2 = 0.6f;

            emitter.Color1 = Color.SpringGreen;
            emitter.Color2 = Color.Violet;

            emitter.IsEnabled = false;
            // Eight particles per emit point for the triangle burst, which also falls under an
            // acceleration of -5 on y.
            emitter.EmitCount = 8;

            emitter.Acceleration = new Vector3(0.0f, -5.0f, 0.0f);

            /////////////////////////////////////////////////////////////////////

            ps = new TPointParticleSystem(mGraphicsDevice, mContentManager, 500);
            mParticleSystems[3] = ps;
            ps.DiffuseTexture = mContentManager.Load<Texture2D>("Texture/Particle/Ball");
            ps.SrcBlend = Blend.SourceAlpha;
            ps.DestBlend = Blend.One;
            ps.IsDepthBufferEnabled = true;

            emitter = new TParticleEmitter(new Vector3(0.0f, 3.0f, -6.0f));
            ps.AddEmitter(emitter);
            mEmitters[3] = emitter;
            emitter.EmitMode = TEmitMode.Explode;
            emitter.IsFadeOut = true;
            emitter.FadeOutExpandFactor = -0.5f;   //fade out 
            emitter.FadeOutFactor = 0.4f;

            // Both bounds are equal here, so every trail particle shares one life, size and
            // radius.
            emitter.Life1 = 0.2f;
            emitter.Life2 = 0.2f;
            emitter.Size1 = 2.0f;
            emitter.Size2 = 2.0f;
            emitter.Radius1 = 0.1f;
            emitter.Radius2 = 0.1f;

            emitter.Color1 = Color.SlateBlue;
            emitter.Color2 = Color.SkyBlue;
            emitter.IsEnabled = false;
            emitter.EmitCount = 1;

            // Slots 4 to 6 are each built from the previous emitter in the chain and then given
            // new colours. All four trail emitters therefore share their mode, fade and size and
            // differ only in colour.
            emitter = new TParticleEmitter(emitter);
            ps.AddEmitter(emitter);
            mEmitters[4] = emitter;

            emitter.Color1 = Color.Tomato;
            emitter.Color2 = Color.Red;

            emitter = new TParticleEmitter(emitter);
            ps.AddEmitter(emitter);
            mEmitters[5] = emitter;

            emitter.Color1 = Color.Yellow;
            emitter.Color2 = Color.Orange;

            emitter = new TParticleEmitter(emitter);
            ps.AddEmitter(emitter);
            mEmitters[6] = emitter;

            emitter.Color1 = Color.SpringGreen;
            emitter.Color2 = Color.Green;

            /////////////////////////////////////////////////////////////////////
            ps = new TPointParticleSystem(mGraphicsDevice, mContentManager, 500);
            mParticleSystems[4] = ps;
            ps.DiffuseTexture = mContentManager.Load<Texture2D>("Texture/Particle/Dust");
            ps.SrcBlend = Blend.SourceAlpha;
            // Dust uses ordinary alpha blending, so it can cover what lies behind it instead of
            // only adding light.
            ps.DestBlend = Blend.InverseSourceAlpha;
            ps.IsDepthBufferEnabled = true;

            emitter = new TParticleEmitter(new Vector3(0.0f, 2.0f, 0.0f));
            ps.AddEmitter(emitter);
            mEmitters[7] = emitter;
            // Emits on a disk facing up, four particles every 0.5 seconds, and a positive y
            // acceleration lifts the particles.
            emitter.EmitMode = TEmitMode.DiskMode;
            emitter.IsFadeOut = true;
            emitter.FadeOutExpandFactor = 0.2f;

            emitter.Life1 = 0.3f;
            emitter.Life2 = 1.0f;
            emitter.Size1 = 1.0f;
            emitter.Size2 = 3.0f;
            emitter.Radius1 = 0.5f;
            emitter.Radius2 = 2.0f;

            emitter.HasRotation = true;
            emitter.AngularSpeed1 = 0.5f;
            emitter.AngularSpeed1 = 1.6f;

            emitter.Color1 = Color.LightGray;
            emitter.Color2 = Color.AliceBlue;
            emitter.IsEnabled = false;

            emitter.EmitCount = 4;
            emitter.Normal = Vector3.Up;
            emitter.Acceleration = new Vector3(0.0f, 3.0f, 0.0f);
            emitter.EmitInterval = 0.5f;

            // Built from the disk emitter, then switched to Explode, with smaller particles and an
            // acceleration of 5 along x.
            emitter = new TParticleEmitter(emitter);
            ps.AddEmitter(emitter);
            mEmitters[8] = emitter;
            emitter.EmitMode = TEmitMode.Explode;
            emitter.Size1 = 0.5f;
            emitter.Size2 = 1.0f;
            emitter.Radius1 = 0.05f;
            emitter.Radius2 = 0.5f;
            emitter.FadeOutExpandFactor = 10.2f;
            emitter.Acceleration = new Vector3(5.0f, 0.0f, 0.0f);

            // Built from the previous emitter, with a tighter radius, six particles per emit,
            // faster spin and an acceleration of -10 on y.
            emitter = new TParticleEmitter(emitter);
            ps.AddEmitter(emitter);
            mEmitters[9] = emitter;
            emitter.EmitMode = TEmitMode.Explode;
            emitter.Size1 = 0.5f;
            emitter.Size2 = 1.0f;
            emitter.Radius1 = 0.05f;
            emitter.Radius2 = 0.1f;
            emitter.FadeOutExpandFactor = 10.2f;
            emitter.Acceleration = new Vector3(0.0f, -10.0f, 0.0f);
            emitter.EmitCount = 6;
            emitter.AngularSpeed1 = 2.0f;
            emitter.AngularSpeed2 = 4.0f;

            /////////////////////////////////////////////////////////////////////
        }

        public TBillboardSystem GetBillboardSystem(TBillboardType billboardType)
        {
            // The enum is cast straight to an index; a value outside 0 to 1 throws
            // IndexOutOfRangeException.
            return mBillboardSystems[(int)billboardType];
        }

        public TParticleSystem GetParticleSystem(TParticleEffectType particleType)
        {
            // Valid only for values 0 to 4; anything else throws IndexOutOfRangeException.
            return mParticleSystems[(int)particleType];
        }

        /// <summary>
        /// Valid only for values 0 to 9 of the emitter array.
        /// </summary>
        public TParticleEmitter GetEmitter(TEmitterType emitterType)
        {
            return mEmitters[(int)emitterType];
        }

        /// <summary>
        /// Adds one emit point per call; a playerIndex that pushes the sum past the tenth slot
        /// throws IndexOutOfRangeException.
        /// </summary>
        public void AddBallTrailEffect(ref Vector3 position, int playerIndex)
        {
            // Trail emitters occupy consecutive slots starting at BlueBall, so player 2
            // uses BlueBall + 2.
            mEmitters[(int)TEmitterType.BlueBall + playerIndex].AddEmitPoint(ref position);
        }

        public void AddMakeSnowEffect(ref Vector3 position)
        {
            mEmitters[(int)TEmitterType.SnowDust].AddEmitPoint(ref position);
        }

        public void AddThrowSnowballEffect(ref Vector3 position)
        {
            mEmitters[(int)TEmitterType.ThrowSnowBall].AddEmitPoint(ref position);
        }

        public void AddSnowballExplodeEffect(ref Vector3 position)
        {
            mEmitters[(int)TEmitterType.SnowBallExplode].AddEmitPoint(ref position);           
        }

        /// <summary>
        /// The three explode sizes layer emitters on one position: small uses three, medium adds
        /// Star, and large adds Triangle as well, for five.
        /// </summary>
        public void AddSnowballSmallExplodeEffect(ref Vector3 position)
        {
            mEmitters[(int)TEmitterType.ThrowSnowBall].AddEmitPoint(ref position);
            mEmitters[(int)TEmitterType.SnowBallExplode].AddEmitPoint(ref position);

            mEmitters[(int)TEmitterType.GreenPointStar].AddEmitPoint(ref position);
        }

        public void AddSnowballMediumExplodeEffect(ref Vector3 position)
        {
            mEmitters[(int)TEmitterType.ThrowSnowBall].AddEmitPoint(ref position);
            mEmitters[(int)TEmitterType.SnowBallExplode].AddEmitPoint(ref position);

            mEmitters[(int)TEmitterType.GreenPointStar].AddEmitPoint(ref position);
            mEmitters[(int)TEmitterType.Star].AddEmitPoint(ref position);
        }

        public void AddSnowballLargeExplodeEffect(ref Vector3 position)
        {
            mEmitters[(int)TEmitterType.ThrowSnowBall].AddEmitPoint(ref position);
            mEmitters[(int)TEmitterType.SnowBallExplode].AddEmitPoint(ref position);

            mEmitters[(int)TEmitterType.GreenPointStar].AddEmitPoint(ref position);
            mEmitters[(int)TEmitterType.Triangle].AddEmitPoint(ref position);
            mEmitters[(int)TEmitterType.Star].AddEmitPoint(ref position);
        }
    }
}
