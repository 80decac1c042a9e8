/*
 * Builds the snow-fight arena and animates its coloured lights. SetupScene sets the global
 * lighting, HDR, sky and star emitters, then loads every model into one scene node. Each model
 * gets a material chosen by its position in the mesh list, and physics walls are built around the
 * play area. While loading, emissive light materials are sorted into two groups by the digit in
 * their model name, and Update swaps which group is bright once per second. The dimming of group 2
 * at the end of loading is what puts the two groups out of phase.
 */
using Burst.Game;
using Burst.Graphics;
using Burst.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using Burst;

namespace SnowWar.Game
{
    class TGameSceneManager
    {
        private TGameWorld mGameWorld;
        /// <summary>
        /// Seconds left until the next light swap; it starts at 0, so the first Update call swaps
        /// at once.
        /// </summary>
        private float mTimer;
        private bool mIsGroup2Glowing;
        /// <summary>
        /// Play-area sizes used both for the sizes of the wall rectangles and for their positions,
        /// and exposed through Width and Height.
        /// </summary>
        private float mWidth = 9.0f;
        private float mHeight = 19.4f;

        /// <summary>
        /// Emissive light materials whose model name contains 1; group 2 holds the others. Both
        /// lists are filled only by SetupScene.
        /// </summary>
        private List<TMaterial> mMaterialGroup1 = new List<TMaterial>();
        private List<TMaterial> mMaterialGroup2 = new List<TMaterial>();

        public TGameSceneManager(TGameWorld gameWorld)
        {
            mGameWorld = gameWorld;
        }

        /// <summary>
        /// The factors are relative. After SetupScene dims group 2 to 0.1, the first swap takes
        /// group 2 back to 1.0 and group 1 down to 0.1, and the next swap reverses that. Each group
        /// therefore alternates between its loaded colour and a tenth of it.
        /// </summary>
        public void Update(float dt)
        {
            mTimer -= dt;
            if (mTimer <= 0.0f)
            {
                // Resetting to a fixed 1.0 drops any overshoot, so a long frame still causes at
                // most one swap per call.
                mTimer = 1.0f;
                mIsGroup2Glowing = !mIsGroup2Glowing;

                if (mIsGroup2Glowing)
                {
                    SetGroup1Color(0.1f);
                    SetGroup2Color(10.0f);
                }
                else
                {
                    SetGroup1Color(10.0f);
                    SetGroup2Color(0.1f);
                }
            }
        }

        /// <summary>
        /// Multiplies every channel of each group 1 material in place; calls compound, so a 10 must
        /// always be paired with a 0.1 to get back to the loaded colour.
        /// </summary>
        private void SetGroup1Color(float factor)
        {
            for (int i = 0; i < mMaterialGroup1.Count; i++)
            {
                TMaterial material = mMaterialGroup1[i];
                // Vector3 is a struct, so the channels are changed on a local copy and the whole
                // value is assigned back.
                Vector3 diffuseColor = material.VDiffuseColor;
                diffuseColor.X *= factor;
                diffuseColor.Y *= factor;
                diffuseColor.Z *= factor;
                material.VDiffuseColor = diffuseColor;
            }
        }

        /// <summary>
        /// Same scaling as SetGroup1Color, applied to group 2.
        /// </summary>
        private void SetGroup2Color(float factor)
        {
            for (int i = 0; i < mMaterialGroup2.Count; i++)
            {
                TMaterial material = mMaterialGroup2[i];
                Vector3 diffuseColor = material.VDiffuseColor;
                diffuseColor.X *= factor;
                diffuseColor.Y *= factor;
                diffuseColor.Z *= factor;
                material.VDiffuseColor = diffuseColor;
            }
        }

        /// <summary>
        /// Effect used only for GroundHuge; Bound and every other model get their own effects in
        /// SetupScene.
        /// </summary>
        private static string sEffectFileID = "Effect/SnowWarScene";

        /// <summary>
        /// SetupScene picks special materials by index, so Bound must stay at 0 and GroundHuge at
        /// 3. Names containing White, Red or Green, with or without a 1, decide the light groups.
        /// </summary>
        private static string[] sMeshFileNames =
        {
               "Model/Bound",
               "Model/BallSnowman",
               "Model/BarrelCrate",
               "Model/GroundHuge",
               "Model/GroundOutside",
               "Model/HandrailShelfBench",
               "Model/HouseGroup",
               "Model/LampFlag",
               "Model/SnowGround",
               "Model/TreeGroup",
               "Model/BigStar1",
               "Model/BigStar2",
               "Model/GreenLight1",
               "Model/GreenLight2",
               "Model/HollowStar1",
               "Model/HollowStar2",
               "Model/RedLight1",
               "Model/RedLight2",
               "Model/SmallStar1",
               "Model/SmallStar2",
               "Model/WhiteLight1",
               "Model/WhiteLight2"
        };

        /// <summary>
        /// Static initializers run in textual order, so these two must stay above sBounds or it
        /// would be built from zeros.
        /// </summary>
        private static float sMinRadius = 40;
        private static float sMaxRadius = 100;

        /// <summary>
        /// Four rectangles given as two corners each, covering the square frame from 40 to 100 away
        /// from the origin: the first spans x -100 to 100 and y -100 to -40, the second the
        /// matching top strip, and the last two fill the left and right gaps between them.
        /// </summary>
        private static Vector4[] sBounds = {   
               new Vector4(-sMaxRadius, -sMaxRadius,  sMaxRadius,  -sMinRadius),
               new Vector4(-sMaxRadius, sMinRadius,  sMaxRadius,  sMaxRadius),
               new Vector4(-sMaxRadius, -sMinRadius,  -sMinRadius,  sMinRadius),
               new Vector4(sMinRadius, -sMinRadius,  sMaxRadius,  sMinRadius),
        };

        public void SetupScene()
        {
            TBaseGame baseGame = mGameWorld.BaseGame;

            TRenderManager.sSunColor = Color.LightBlue;

            TRenderManager.sSkyColor = Color.Teal;
            TRenderManager.sGroundColor = Color.AliceBlue;

            // Normalised so a unit vector is stored; the raw vector has a length of about 1.07.
            Vector3 sunDirection = new Vector3(-0.5f, -0.8f, -0.5f);
            sunDirection.Normalize();
            TRenderManager.sSunDirection = sunDirection;

            TRenderManager.sClearColor = Color.Gray;

            TRenderManager renderManager = mGameWorld.BaseGame.RenderManager;

            renderManager.IsHDREnabled = true;
            renderManager.HDRPass.BrightnessThreshold = 1.2f;
            renderManager.HDRPass.Exposure = 0.5f;

            renderManager.IsEmissiveEnabled = true;

            baseGame.SkyBox = new TSkyBox(baseGame, "SkyBox/night1", 900);

            TSceneManager sceneManager = baseGame.SceneManager;
            ContentManager content = baseGame.Content;

            AddStars();

            // One unnamed node holds every mesh entity.
            TSceneNode sceneNode = sceneManager.CreateSceneNode("");

            TMaterialManager materialManager = baseGame.MaterialManager;

            int count = sMeshFileNames.Length;
            for (int i = 0; i < count; i++)
            {
                TMeshEntity meshEntity = new TMeshEntity(content.Load<Model>(sMeshFileNames[i]));
                sceneNode.AddEntity(meshEntity);

                // Index 0 is drawn in a flat tinted colour and stretched to four times its height.
                if (i == 0) // Bound
                {
                    meshEntity.SetMaterial(materialManager, sMeshFileNames[i], "Effect/Bound");
                    TMaterial material = meshEntity.GetMaterial(0);
                    material.MaterialType = TMaterialType.Tinted;
                    material.DiffuseColor = Color.DarkSlateBlue;
                    meshEntity.LocalTransform = Matrix.CreateScale(1, 4.0f, 1);
                }
                else if (i == 3) // GroundHuge
                {
                    // GroundHuge uses the shared scene effect with the specular colour switched
                    // off.
                    meshEntity.SetMaterial(materialManager, sMeshFileNames[i], sEffectFileID);

                    TMaterial material = meshEntity.GetMaterial(0);
                    material.SpecularColor = Color.Black;
                }
                else
                {
                    // Every remaining model uses the ground effect with no specular colour.
                    meshEntity.SetMaterial(materialManager, sMeshFileNames[i], "Effect/SnowWarGround");

                    TMaterial material = meshEntity.GetMaterial(0);
                    material.SpecularColor = Color.Black;
                    // Only materials that come back Emissive are grouped; the star models match
                    // none of the colour words, so they keep a steady colour.
                    if (material.MaterialType == TMaterialType.Emissive)
                    {
                        if (sMeshFileNames[i].Contains("White") || sMeshFileNames[i].Contains("Red") || sMeshFileNames[i].Contains("Green"))
                        {
                            // WhiteLight1, RedLight1 and GreenLight1 go to group 1, and their 2
                            // variants go to group 2.
                            if (sMeshFileNames[i].Contains("1"))
                                mMaterialGroup1.Add(material);
                            else
                                mMaterialGroup2.Add(material);
                        }
                    }
                }
            }

            // Dims group 2 once so the groups start out of phase; Update's first swap then makes
            // group 1 the dim one.
            SetGroup2Color(0.1f);

            TFarseerWorldManager worldManager = mGameWorld.WorldManager;
            float width = mWidth;
            float height = mHeight;
            // Walls are pushed a quarter of a character radius beyond the play-area edges.
            float wallRadius = TStatics.sCharacterRadius / 4;

            // The left and right walls sit at x = -(9 + wallRadius) and x = 9 + wallRadius, and
            // the near wall sits at y = -(19.4 + wallRadius).
            TFarseerWorldObject wo = worldManager.CreateRectangleWorldObject(0.0f, width, height);
            wo.SetPosition(-width - wallRadius, 0);

            wo = worldManager.CreateRectangleWorldObject(0.0f, width, height);
            wo.SetPosition(width + wallRadius, 0);

            wo = worldManager.CreateRectangleWorldObject(0.0f, width, height);
            wo.SetPosition(0.0f, -height - wallRadius);

            wo = worldManager.CreateRectangleWorldObject(0.0f, width, 2.0f);
            // The far wall is 2 deep and placed at height/2 + wallRadius + 1; with height 19.4 its
            // centre is 10.7 + wallRadius.
            wo.SetPosition(0.0f, height / 2 + wallRadius + 1);

            // Left at its default position; its Geom.Tag holds the game world, so code holding
            // this geometry can get back to it.
            wo = worldManager.CreateRectangleWorldObject(0.0f, width, 0.5f);
            wo.Geom.Tag = mGameWorld;
        }

        private void AddStars()
        {
            TParticleSystem ps = mGameWorld.ParticleEffectManager.GetParticleSystem(TParticleEffectType.Star);
            // Template emitter: one point-mode particle every 0.5 seconds, with no velocity,
            // radius or acceleration.
            TParticleEmitter emitter = new TParticleEmitter(new Vector3(0.0f, 50.0f, 0.0f));
            emitter.EmitMode = TEmitMode.PointMode;
            emitter.IsEnabled = true;
            emitter.EmitCount = 1;
            emitter.Size1 = 10.0f;
            emitter.Size2 = 20.0f;
            emitter.Life1 = 0.8f;
            emitter.Life2 = 1.1f;
            emitter.EmitInterval = 0.5f;
            emitter.Color1 = Color.DarkBlue;
            emitter.Color2 = Color.White;
            emitter.Radius1 = 0.0f;
            emitter.Radius2 = 0.0f;
            emitter.Velocity1 = Vector3.Zero;
            emitter.Velocity2 = Vector3.Zero;
            emitter.Acceleration = Vector3.Zero;

            Vector3 position = Vector3.Zero;
            int range = 200;
            // Fifty copies of the template at height 50, scattered over x and z between -200 and
            // 200; the template itself is never added to the system.
            for (int i = 0; i < 50; i++)
            {
                position.X = TParticleEmitter.sRandom.Next(-range, range);
                position.Y = 50.0f;
                position.Z = TParticleEmitter.sRandom.Next(-range, range);

                TParticleEmitter star = new TParticleEmitter(emitter);
                // Assigning the struct stores its current values, so reusing the local on the next
                // pass leaves earlier stars where they were placed.
                star.Position = position;
                ps.AddEmitter(star);
            }
        }

        public float Width { get { return mWidth; } }
        public float Height { get { return mHeight; } }
    }
}
