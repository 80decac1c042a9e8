/*
 * Runs the short intro before an arcade match: builds the game world, places the local player at
 * one end and one or two AI opponents with random avatars at the other, then lowers the camera
 * until it reaches a set height or Start or Enter is pressed. OnEnter loads resources, which also
 * draws a loading screen, then sets up the scene and starts music. Each Update handles input and
 * the end check only while the game is neither exiting nor exited, then advances the world and
 * camera; all of it waits while the system Guide is showing. When the transition ends, the same
 * world and level pass to TArcadeState.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Burst;
using Burst.System;
using Burst.Game;
using Burst.Scene;
using Burst.Avatar;
using SnowWar.Game;
using SnowWar.GameState;

namespace SnowWar.GameState
{
    internal class TArcadePrepareFightState : TGameState
    {
        SpriteFont mFont;

        Texture2D mSkin;
        Texture2D mTitleSkin;
        Texture2D mInGameSkin;
        Texture2D mItemSkin;

        TGameWorld mGameWorld;
        TTargetCamera mCamera;

        Vector3 mCameraPosition;

        /// <summary>
        /// Set by Start, Enter or the camera reaching a low enough height; CheckGameEnd reads it
        /// once per update.
        /// </summary>
        bool mIsTransitionEnded = false;
        /// <summary>
        /// Decides the opponent count in SetupScene and is passed on to TArcadeState.
        /// </summary>
        int mLevel = 0;


        public TArcadePrepareFightState(int level)
        {
            mLevel = level;
        }

        public override void OnEnter(TGameStateManager gameStateManager)
        {
            base.OnEnter(gameStateManager);

            LoadResources();
            SetupScene();

            TStatics.PlayRandomMusic(BaseGame);

            this.IsGameStarted = true;
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // While the Guide is visible, the world and camera pause too, not only input.
            if (Guide.IsVisible == false)
            {
                // Input and the end check stop once exiting begins, while the world and camera
                // keep updating.
                if (IsGameExiting == false && IsGameExited == false)
                {
                    ProcessInput(dt);
                    CheckGameEnd();
                }
                mGameWorld.Update(dt);
                UpdateCamera(dt);
            }
        }
        public override void Draw(float dt)
        {
            base.Draw(dt);
            mGameWorld.Draw(dt);
        }
        public override void DrawInterface(float dt)
        {
            base.DrawInterface(dt);

            SpriteBatch spriteBatch = BaseGame.SpriteBatch;
            spriteBatch.Begin();

            Vector2 position = new Vector2(800, 600);
            TGUIHelper.DrawButtonInstruction(spriteBatch, mSkin, mFont, ref position, TRects.TButtonRectType.Start, "Skip");

            spriteBatch.Draw(mSkin, new Vector2(128, 590), TRects.sRect[(int)TRects.TRectType.Logo], Color.White);

            spriteBatch.End();
        }

        #region Setup functions

        private void LoadResources()
        {
            TBaseGame baseGame = BaseGame;
            ContentManager Content = baseGame.Content;

            mFont = Content.Load<SpriteFont>("Arial");

            mSkin = Content.Load<Texture2D>("Texture/AvatarSnowWar_GUI_export");
            mInGameSkin = Content.Load<Texture2D>("Texture/AvatarSnowWar_inGame_export");
            mItemSkin = Content.Load<Texture2D>("Texture/ASW_icons_export");
            mTitleSkin = Content.Load<Texture2D>("Texture/ASW_GUI_titles");

            // Needs mTitleSkin, so it must come after the texture loads above.
            TTitleState.DrawLoadingScreen(BaseGame, mTitleSkin);
        }

        private void SetupScene()
        {
            TBaseGame baseGame = BaseGame;

            // The camera starts high at (8.05, 20, 0) aimed at (0, 2, 0); mCameraPosition is the
            // copy that UpdateCamera lowers.
            mCamera = new TTargetCamera(sCameraStartPosition, new Vector3(0, 2.0f, 0));
            baseGame.SetCamera(mCamera);
            mCameraPosition = sCameraStartPosition;
            mCamera.PositionBlendRatio = 0.5f;

            Viewport viewport = baseGame.Viewport;
            mCamera.SetFOV(MathHelper.Pi * 0.25f, viewport.AspectRatio, TStatics.sNearPlaneDistance, TStatics.sFarPlaneDistance);

            mGameWorld = new TGameWorld(baseGame);
            mGameWorld.SetupScene();
            // Clears the characters SetupScene may place, so only those created below take part.
            mGameWorld.RemoveAllCharacters();

            // Starts at the local player's slot and then serves as the slot counter for the AI.
            int playerIndex = (int)TStatics.sPlayerIndex;

            // Create avatar
            if (TStatics.sAvatarEntities[playerIndex] == null)
            {
                AvatarDescription avatarDesc = null;

                if (THelper.IsControllerSignedIn(TStatics.sPlayerIndex))
                {
                    SignedInGamer signedInGamer = THelper.GetSignedInGamer((PlayerIndex)(playerIndex));
                    if (signedInGamer != null)
                    {
                        avatarDesc = signedInGamer.Avatar;

                        TStatics.sGamerTags[playerIndex] = signedInGamer.Gamertag;

                        TStatics.UpdateGamerProfile(playerIndex, signedInGamer);
                    }
                    else
                    {
                        avatarDesc = AvatarDescription.CreateRandom();
                    }
                }
                else
                {
                    avatarDesc = AvatarDescription.CreateRandom();
                }

                TAvatarEntity avatarEntity = CreateAvatar(avatarDesc);
                TStatics.sAvatarEntities[playerIndex] = avatarEntity;
            }

            // Create player
            Vector2 startPosition = new Vector2(0, 4.0f);
            // The local player is team 0 at (0, 4).
            TCharacter player = mGameWorld.CreateCharacter(startPosition, 0, playerIndex, TStatics.sAvatarEntities[playerIndex]);

            // Create AI
            int numberOfAI = 1;
            // Level 4 and above adds a second opponent.
            if (mLevel >= 4)
            {
                numberOfAI = 2;
            }

            for(int i = 0; i < numberOfAI; i++)
            {
                playerIndex += 1;
                // Slots wrap at 4: a player in slot 3 gives AI slots 0 and 1.
                if (playerIndex >= 4)
                {
                    playerIndex = 0;
                }

                // Opponents stand at Y -4; a lone one at X 0, a pair at X -2.5 and 2.5.
                startPosition = new Vector2(0, -4.0f);

                if (numberOfAI == 2)
                {
                    if (i == 0)
                    {
                        startPosition.X = -2.5f;
                    }
                    else if (i == 1)
                    {
                        startPosition.X = 2.5f;
                    }
                }

                TAvatarEntity avatarEntity = CreateAvatar();

                // AI characters are team 1.
                player = mGameWorld.CreateCharacter(startPosition, 1, playerIndex, avatarEntity);
                // The new random avatar replaces whatever was cached for that slot.
                TStatics.sAvatarEntities[playerIndex] = avatarEntity;
                // A yaw of minus pi turns the opponents to face the player's side.
                player.SetYaw(-MathHelper.Pi);
            }

            mGameWorld.OnGetReady();
        }

        private TAvatarEntity CreateAvatar()
        {
            AvatarDescription avatarDescription = AvatarDescription.CreateRandom();
            return CreateAvatar(avatarDescription);
        }

        private TAvatarEntity CreateAvatar(AvatarDescription description)
        {
            TBaseGame baseGame = BaseGame;
            ContentManager contentManager = baseGame.Content;

            TAvatarEntity avatar = new TAvatarEntity(contentManager, description, baseGame.LineManager);

            // Wraps the entity in its own unnamed scene node.
            TSceneNode avatarGroup = new TSceneNode("");
            avatarGroup.AddEntity(avatar);

            TCharacter.SetupAvatarEntity(avatar);
            return avatar;
        }

        #endregion

        #region Update functions

        private void ProcessInput(float dt)
        {
            TInputManager inputManager = BaseGame.InputManager;

            ProcessKeyboardInput(inputManager, dt);
            ProcessGamepadInput(inputManager, dt);
        }

        private void ProcessKeyboardInput(TInputManager inputManager, float dt)
        {
            if (inputManager.HasKeyPressed(Keys.Enter))
            {
                mIsTransitionEnded = true;
            }
        }

        private void ProcessGamepadInput(TInputManager inputManager, float dt)
        {
            if (inputManager.HasButtonPressedForAll(Buttons.Start))
            {
                mIsTransitionEnded = true;

                TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Change);
            }
        }

        private void UpdateCamera(float dt)
        {
            // The target drops 1.5 units per second, so it goes from Y 20 to 1.5 in about 12.3 s;
            // the end test reads the camera's actual Position, not this target.
            float moveY = dt * 1.5f;

            mCameraPosition.Y -= moveY;

            mCamera.TargetPosition = mCameraPosition;

            if (mCamera.Position.Y <= 1.5f)
            {
                mIsTransitionEnded = true;
            }
        }
        #endregion

        private void CheckGameEnd()
        {
            if (mIsTransitionEnded)
            {
                // Hands over the world built here, so the match starts in the same scene without
                // rebuilding it.
                SetActiveGameState(new TArcadeState(mGameWorld, mLevel));
            }
        }

        private static Vector3 sCameraStartPosition = new Vector3(8.05f, 20, 0);
    }
}
