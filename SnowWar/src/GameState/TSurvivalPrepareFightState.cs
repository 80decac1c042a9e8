/*
 * Plays the intro before a survival fight. On entry it loads textures and shows a loading screen.
 * It then sets up the camera and either builds a new game world or reuses the one passed in. After
 * removing any characters already there, it places the local player and three computer-controlled
 * opponents. Each frame the world updates and the camera target sinks from height 20. When the
 * camera gets down to 1.5, or Start or Enter is pressed, control passes to TSurvivalState with the
 * same world. Nothing is skipped until CanInput allows input, because the end check runs only
 * then.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Burst.Game;
using Burst.Avatar;
using Burst.System;
using Burst.Scene;
using SnowWar.Game;

namespace SnowWar.GameState
{
    internal class TSurvivalPrepareFightState : TGameState
    {
        private static Vector3 sCameraStartPosition = new Vector3(8.05f, 20f, 0);
        private SpriteFont mFont = null;
        private Texture2D mSkin = null;
        private Texture2D mTitleSkin = null;
        private Texture2D mInGameSkin = null;
        private Texture2D mItemSkin = null;
        private TGameWorld mGameWorld = null;
        private TTargetCamera mCamera = null;
        /// <summary>
        /// Camera target, which sinks each frame. It is tracked apart from the camera's own
        /// position, which can lag behind it.
        /// </summary>
        private Vector3 mCameraPosition;
        /// <summary>
        /// Set by a skip press or by the camera reaching the ground. CheckGameEnd acts on it.
        /// </summary>
        private bool mIsTransitionEnded = false;
        public TSurvivalPrepareFightState()
        {
        }
        public TSurvivalPrepareFightState(TGameWorld gameWorld)
        {
            mGameWorld = gameWorld;
        }
        public override void OnEnter(TGameStateManager gameStateManager)
        {
            base.OnEnter(gameStateManager);
            LoadResources();
            SetupScene();
            TStatics.PlayRandomMusic(this.BaseGame);
            // Marked as started only after the scene and music are set up.
            this.IsGameStarted = true;
        }
        public override void OnExit()
        {
            base.OnExit(); 
        }
        public override void Update(float dt)
        {
            base.Update(dt);
            if(!Guide.IsVisible)
            {
                if (this.CanInput())
                {
                    this.ProcessInput(dt);
                    this.CheckGameEnd();
                }
                // The world and camera run even before input is allowed, so the descent starts
                // straight away.
                this.mGameWorld.Update(dt);
                this.UpdateCamera(dt);
            }
        }
        public override void Draw(float dt)
        {
            base.Draw(dt);
            this.mGameWorld.Draw(dt);
        }
        public override void DrawInterface(float dt)
        {
            base.DrawInterface(dt);
            TBaseGame baseGame= this.BaseGame;
            SpriteBatch spriteBatch = this.BaseGame.SpriteBatch;

            spriteBatch.Begin();

            Vector2 position = new Vector2(800f, 600f);
            TGUIHelper.DrawButtonInstruction(spriteBatch, mSkin, mFont, ref position, TRects.TButtonRectType.Start, "Skip");

            
            spriteBatch.Draw(this.mSkin,
                            new Vector2(128f, 590f),
                            TRects.sRect[(int)TRects.TRectType.InstructionBar],
                            Color.White);

            spriteBatch.End();
        }
        private void LoadResources()
        {
            TBaseGame baseGame = this.BaseGame;
            
            ContentManager contentManager = this.BaseGame.Content;

            this.mFont = contentManager.Load<SpriteFont>("Arial");
            this.mTitleSkin = contentManager.Load<Texture2D>("Texture/ASW_GUI_titles");
            this.mSkin = contentManager.Load<Texture2D>("Texture/AvatarSnowWar_GUI_export");
            this.mInGameSkin = contentManager.Load<Texture2D>("Texture/AvatarSnowWar_inGame_export");
            this.mItemSkin = contentManager.Load<Texture2D>("Texture/ASW_icons_export");

            // Shown once all assets have loaded, since it needs mTitleSkin.
            TTitleState.DrawLoadingScreen(this.BaseGame, this.mTitleSkin);
        }
        #region Scene
        private void SetupScene()
        {
            TBaseGame baseGame = this.BaseGame;

            // Camera starts high at (8.05, 20, 0) looking at (0, 2, 0) and comes down from there.
            this.mCamera = new TTargetCamera(sCameraStartPosition, new Vector3(0, 2f, 0));
            baseGame.SetCamera(this.mCamera);
            this.mCameraPosition = sCameraStartPosition;

            this.mCamera.PositionBlendRatio = .5f;

            Viewport viewport = baseGame.Viewport;
            this.mCamera.SetFOV((float)(Math.PI / 4), viewport.AspectRatio, TStatics.sNearPlaneDistance, TStatics.sFarPlaneDistance);

            if(this.mGameWorld == null)
            {
                this.mGameWorld = new TGameWorld(baseGame);
                this.mGameWorld.SetupScene();
            }
            // Clears characters left in a reused world, so every fight starts with exactly four.
            this.mGameWorld.RemoveAllCharacters();

            int playerIndex = (int)TStatics.sPlayerIndex;
            AvatarDescription avatarDescription = null;

            // A signed-in gamer supplies the player's avatar, and their gamertag and profile go
            // into the player's slot. Otherwise the player gets a random avatar.
            if (THelper.IsControllerSignedIn(TStatics.sPlayerIndex))
            {
                SignedInGamer signedInGamer = THelper.GetSignedInGamer(TStatics.sPlayerIndex);

                if (signedInGamer != null)
                {
                    avatarDescription = signedInGamer.Avatar;
                    TStatics.sGamerTags[playerIndex] = signedInGamer.Gamertag;
                    TStatics.UpdateGamerProfile(playerIndex, signedInGamer);
                }
                else
                {
                    avatarDescription = AvatarDescription.CreateRandom();
                }
            }
            else
            {
                avatarDescription = AvatarDescription.CreateRandom();
            }
            TAvatarEntity playerAvatar = this.CreateAvatar(avatarDescription);
            Vector2 playerPosition = new Vector2(0f, 4f);

            // The player is on team 0 at ground position (0, 4), across from the opponents on the
            // negative side.
            this.mGameWorld.CreateCharacter(playerPosition,
                                    0,  //Player
                                    playerIndex,
                                    playerAvatar);
            // Index is the controller's player index, so this slot always belongs to the local
            // player.
            TStatics.sAvatarEntities[playerIndex] = playerAvatar;


            int count = 3;
            for (int i = 0; i < count; i++)
            {
                // Wraps through indices 0 to 3 so the opponents fill the three remaining slots.
                // From player index 2 they take 3, 0 and 1.
                playerIndex++;
                if (playerIndex >= 4)
                    playerIndex = 0;

                // Opponents stand at (-2.5, -4), (2.5, -4) and, further back, (0, -6).
                Vector2 position = new Vector2(0f, -4f);

                if (i == 0)
                    position.X = -2.5f;
                else if (i == 1)
                    position.X = 2.5f;
                else
                {
                    position.X = 0f;
                    position.Y = -6f;
                }

                TAvatarEntity avatar = this.CreateAvatar();
                // Team 1, against the player on team 0, each with a random avatar.
                TCharacter character = this.mGameWorld.CreateCharacter(position,
                                                                1,
                                                                playerIndex,
                                                                avatar);
                TStatics.sAvatarEntities[playerIndex] = avatar;
                // Turned half a turn from the default yaw.
                character.SetYaw(-(float)Math.PI);
           }
            // Called only after all four characters exist.
            this.mGameWorld.OnGetReady();
        }
        private TAvatarEntity CreateAvatar()
        {
            return this.CreateAvatar(AvatarDescription.CreateRandom());
        }
        private TAvatarEntity CreateAvatar(AvatarDescription description)
        {
            TBaseGame baseGame = this.BaseGame;
            TAvatarEntity avatar = new TAvatarEntity(baseGame.Content,
                                                                description,
                                                                baseGame.LineManager);
            // Each avatar entity is attached to its own new unnamed scene node before TCharacter
            // sets it up.
            TSceneNode sceneNode = new TSceneNode("");
            sceneNode.AddEntity(avatar);
            TCharacter.SetupAvatarEntity(avatar);
            return avatar;
        }
        #endregion
        #region Input
        private void ProcessInput(float dt)
        {
            TInputManager inputManager = this.BaseGame.InputManager;

            this.ProcessKeyboardInput(inputManager, dt);
            this.ProcessGamepadInput(inputManager, dt);
        }
        private void ProcessKeyboardInput(TInputManager inputManager, float dt)
        {
            if (inputManager.HasKeyPressed(Keys.Enter))
            {
                // Enter skips silently. The gamepad Start path below also plays a sound.
                this.mIsTransitionEnded = true;
            }
        }
        private void ProcessGamepadInput(TInputManager inputManager, float dt)
        {
            if (inputManager.HasButtonPressedForAll(Buttons.Start))
            {
                this.mIsTransitionEnded = true;
                TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Change);
            }
        }
        #endregion
        #region Update
        private void UpdateCamera(float dt)
        {
            // The target drops 1.5 units per second, so it goes from 20 to 1.5 in about 12.3
            // seconds.
            float speed = dt * 1.5f;
            mCameraPosition.Y -= speed;
            this.mCamera.TargetPosition = mCameraPosition;

            // Reads the camera's actual position rather than the target, so the intro ends only
            // when the camera itself is down at 1.5.
            if(this.mCamera.Position.Y <= 1.5f)
            {
                this.mIsTransitionEnded = true;
            }
        }
        private void CheckGameEnd()
        {
            if (this.mIsTransitionEnded)
            {
                // Hands the same world, with its characters already placed, to the fight state.
                this.SetActiveGameState(new TSurvivalState(this.mGameWorld));
            }
        }
        #endregion
    }
}
