/*
 * Drives one point-particle system that holds one emitter per effect type, all created disabled.
 * The constructor loads the seven particle textures before Init, because Init assigns the first of
 * them as the starting texture. SetSnowType turns off the current type's emitter, turns on the
 * requested one and swaps the system's single shared texture, so the drawn particles take the
 * texture of the current type. Callers then forward Update and Draw each frame, and PromptSnow
 * advances the simulation ahead of time without drawing.
 */
using Burst.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Burst.Game;
using Burst.System;

namespace SnowWar.Game
{
    class TSnowEffector
    {
        static Matrix sView = Matrix.CreateLookAt(new Vector3(0, 1, 3), new Vector3(0, 1, 0), Vector3.Up);

        /// <summary>
        /// Order sets texture indices: SetSnowType reads the type value minus one, so type value 1
        /// takes the first path here and value 7 the last.
        /// </summary>
        static string[] sTextureFiles = new string[] 
        {
            "Texture/Particle/Ball",
            "Texture/Particle/PointStar",
            "Texture/Particle/SnowFlake",
            "Texture/Particle/Heart",
            "Texture/Particle/Star",
            "Texture/Particle/SnowFlake2",
            "Texture/Particle/Flower"
        };

        TBaseGame mBaseGame;
        TPointParticleSystem mParticleSystem;
        TParticleEmitter[] mEmitters;
        Texture2D[] mTextures;
        /// <summary>
        /// Starts at the enum's zero value; once SetSnowType stores a value above None, that type's
        /// emitter is enabled and its texture is bound.
        /// </summary>
        TSnowEffectorType mSnowType;

        public TSnowEffector(TBaseGame baseGame)
        {
            mBaseGame = baseGame;

            InitTextures();
            Init();
        }

        /// <summary>
        /// Uses the base game's active camera each call; the overload below takes the matrices from
        /// the caller instead.
        /// </summary>
        public void Draw()
        {
            Matrix view = mBaseGame.ActiveCamera.View;
            Matrix projection = mBaseGame.ActiveCamera.Projection;

            mParticleSystem.Draw(ref view, ref projection);
        }

        public void Draw(ref Matrix view, ref Matrix projection)
        {
            mParticleSystem.Draw(ref view, ref projection);
        }

        public void Update(float dt)
        {
            mParticleSystem.Update(dt);
        }

        void InitTextures()
        {
            ContentManager content = mBaseGame.Content;
            
            mTextures = new Texture2D[sTextureFiles.Length];
            
            for (int i = 0; i < sTextureFiles.Length; ++i)
            {
                mTextures[i] = content.Load<Texture2D>(sTextureFiles[i]);                
            }
        }

        void Init()
        {
            mParticleSystem = new TPointParticleSystem(mBaseGame.GraphicsDevice, mBaseGame.Content);
            // This is only the starting texture, and SetSnowType replaces it when a type above
            // None is chosen.
            mParticleSystem.DiffuseTexture = mTextures[0];
            // SourceAlpha with One adds each particle's alpha-weighted color onto what is already
            // drawn, so overlapping particles brighten instead of hiding each other.
            mParticleSystem.SrcBlend = Blend.SourceAlpha;
            mParticleSystem.DestBlend = Blend.One;
            mParticleSystem.IsDepthBufferEnabled = true;

            // Sized by TypeCount and indexed by type; any slot not assigned below stays null.
            mEmitters = new TParticleEmitter[(int)TSnowEffectorType.TypeCount];

            TParticleEmitter emitter;
            // Template emitter for PointStar; each later emitter is built from the one before it,
            // and this method then sets only its enabled flag and its two colors.
            emitter = new TParticleEmitter(new Vector3(0, 50, -10));
            mParticleSystem.AddEmitter(emitter);

            mEmitters[(int)TSnowEffectorType.PointStar] = emitter;

            emitter.EmitMode = TEmitMode.SphereMode;
            emitter.IsFadeOut = true;
            emitter.FadeOutExpandFactor = -0.1f;
            emitter.FadeOutFactor = 0.01f;
            emitter.Life1 = 15.30f;
            emitter.Life2 = 15.50f;
            emitter.Size1 = 2.8f;
            emitter.Size2 = 5f;
            emitter.Radius1 = 0.1f;
            emitter.Radius2 = 5.5f;
            emitter.Color1 = Color.AliceBlue;
            emitter.Color2 = Color.White;
            emitter.HasRotation = true;
            emitter.AngularSpeed1 = 0.05f;
            emitter.AngularSpeed2 = 0.3f;
            // Every emitter here is switched off, so nothing emits until a type is selected
            // through SetSnowType.
            emitter.IsEnabled = false;
            emitter.Velocity1 = new Vector3(-5, 0, 0);
            emitter.Velocity2 = new Vector3(5, 0, 0);
            emitter.Acceleration = new Vector3(0, -0.5f, 0);
            emitter.Normal = Vector3.Up;
            emitter.EmitInterval = 0.2f;

            emitter = new TParticleEmitter(emitter);
            mParticleSystem.AddEmitter(emitter);
            mEmitters[(int)TSnowEffectorType.Snow] = emitter;
            emitter.IsEnabled = false;
            emitter.Color1 = Color.SkyBlue;
            emitter.Color2 = Color.PowderBlue;

            emitter = new TParticleEmitter(emitter);
            mParticleSystem.AddEmitter(emitter);
            mEmitters[(int)TSnowEffectorType.Star] = emitter;
            emitter.IsEnabled = false;
            emitter.Color1 = Color.SkyBlue;
            emitter.Color2 = Color.PowderBlue;

            emitter = new TParticleEmitter(emitter);
            mParticleSystem.AddEmitter(emitter);
            mEmitters[(int)TSnowEffectorType.Heart] = emitter;
            emitter.IsEnabled = false;
            emitter.Color1 = Color.DeepPink;
            emitter.Color2 = Color.LightPink;

            emitter = new TParticleEmitter(emitter);
            mParticleSystem.AddEmitter(emitter);
            mEmitters[(int)TSnowEffectorType.Flower] = emitter;
            emitter.IsEnabled = false;
            emitter.Color1 = Color.Yellow;
            emitter.Color2 = Color.Wheat;

            emitter = new TParticleEmitter(emitter);
            mParticleSystem.AddEmitter(emitter);
            mEmitters[(int)TSnowEffectorType.SnowFlakeA] = emitter;
            emitter.IsEnabled = false;
            emitter.Color1 = Color.Blue;
            emitter.Color2 = Color.DarkSlateBlue;

            emitter = new TParticleEmitter(emitter);
            mParticleSystem.AddEmitter(emitter);
            mEmitters[(int)TSnowEffectorType.SnowFlakeB] = emitter;
            emitter.IsEnabled = false;
            emitter.Color1 = Color.Tomato;
            emitter.Color2 = Color.DeepPink;
        }

        public void SetRandomSnowType()
        {
            // Next's upper bound is exclusive, so this picks from 1 up to TypeCount - 1 and never
            // returns TypeCount.
            SetSnowType((TSnowEffectorType)THelper.sRandom.Next(1, (int)TSnowEffectorType.TypeCount));
        }

        public void SetSnowType(TSnowEffectorType snowType)
        {
            // Choosing the current type again does nothing: the emitter is not toggled and the
            // texture is not rebound.
            if (snowType != mSnowType)
            {
                // None and values below it have no emitter to switch off.
                if (mSnowType > TSnowEffectorType.None)
                {
                    mEmitters[(int)mSnowType].IsEnabled = false;
                }

                mSnowType = snowType;
                if (mSnowType > TSnowEffectorType.None)
                {
                    // The texture is shared by the whole system. For example, type value 3 binds
                    // mTextures[2], which is the third path in the list.
                    mParticleSystem.DiffuseTexture = mTextures[(int)snowType - 1];
                    mEmitters[(int)snowType].IsEnabled = true;
                }
            }
        }

        public TParticleEmitter GetEmitter(TSnowEffectorType snowType)
        {
            // A value outside 0 to TypeCount - 1 throws IndexOutOfRangeException.
            return mEmitters[(int)snowType];
        }

        public TParticleEmitter GetActiveEmitter()
        {
            // Indexes with the current type as it stands, so before any selection it reads the
            // slot at the enum's zero value.
            return mEmitters[(int)mSnowType];
        }

        public void PromptSnow()
        {
            // Runs 60 steps of 0.3 seconds, 18 seconds in all, and draws nothing. That is longer
            // than the Life1 and Life2 values of 15.3 and 15.5 set in Init.
            for (int i = 0; i < 60; ++i)
            {
                Update(0.3f);
            }
        }

        public TSnowEffectorType SnowEffectorType { get { return mSnowType; } }
    }
}
