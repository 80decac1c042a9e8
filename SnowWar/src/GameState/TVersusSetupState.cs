/*
 * Runs the versus setup screen, where four slots are each set to off, player or CPU, given a team,
 * and for CPU slots a difficulty. The choices live in the shared static arrays of Game.TStatics,
 * which this state reads and writes directly. OnEnter loads the art, creates avatars for player
 * slots and four spare random CPU avatars, and picks CPU names. Each Update moves focus and
 * applies button presses to the focused slot, then blends the focus frame toward it. DrawInterface
 * layers background, frames and focus, then the 3D avatars and snow, then labels and button hints
 * on top. Start proceeds to TPrepareFightState only when the active slots span two teams.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using Burst.Avatar;
using Burst.Game;
using Burst.Graphics;
using Burst.GUI;
using Burst.Scene;
using Burst.System;

namespace SnowWar.GameState
{
    public class TVersusSetupState : TGameState
    {
        private SpriteFont mFont;
        private Texture2D mSkin;
        private Texture2D mTitleSkin;
        private Texture2D mInGameSkin;
        private Texture2D mBackground;
        private Game.TSnowEffector mSnowEffector;
        private Game.TRingEffector mRingEffector;

        /// <summary>
        /// Focused slot index, kept in 0..3 by the wrap-around in both input handlers.
        /// </summary>
        private int mCurrentFocusIndex;
        /// <summary>
        /// Drawn position of the focus frame, which slides toward mTargetFocusLeftTop instead of
        /// jumping.
        /// </summary>
        private Vector2 mFocusLeftTop;
        private Vector2 mTargetFocusLeftTop;

        /// <summary>
        /// One random avatar per slot, built whether or not the slot is CPU, so switching a slot to
        /// CPU reuses it.
        /// </summary>
        private TAvatarEntity[] mCPUAvatars;
        private TAvatarEntity[] mPlayerAvatars;

        private string[] mCPUNames;

        /// <summary>
        /// Seconds left to show the one-team warning; it is set to sMaxMessageTimer and counted
        /// down while drawing.
        /// </summary>
        private float mMessageTimer;
        private static float sMaxMessageTimer = 5f;

        /// <summary>
        /// Slot layout: slot i's left edge is sCenter.X + (i - 2) * (sWidth + sWidthMargin), so
        /// slots step 228 apart and slot 0 starts 456 left of center; sTop and sHeight give the
        /// vertical span 150 to 480.
        /// </summary>
        private static float sTop = 150;
        private static float sWidth = 218f;
        private static float sWidthMargin = 10f;
        private static int sHeight = 330;

        /// <summary>
        /// Margin by which the focus frame extends past a slot on every side.
        /// </summary>
        private static int sFrameWidth = 12;

        public TVersusSetupState() : base()
        {

        }
        public override void OnEnter(TGameStateManager gameStateManager)
        {
            base.OnEnter(gameStateManager);

            TBaseGame baseGame = BaseGame;
            ContentManager content = baseGame.Content;
            mFont = content.Load<SpriteFont>("GUI");
            mSkin = content.Load<Texture2D>("Texture/AvatarSnowWar_GUI_export");
            mTitleSkin = content.Load<Texture2D>("Texture/ASW_GUI_titles");
            mInGameSkin = content.Load<Texture2D>("Texture/AvatarSnowWar_inGame_export");
            mBackground= content.Load<Texture2D>("Texture/ASW_GUI_Bkgd");

            // Shows a loading screen before avatar creation below.
            TTitleState.DrawLoadingScreen(baseGame, mTitleSkin);
            mSnowEffector = new Game.TSnowEffector(baseGame);
            mSnowEffector.SetRandomSnowType();
            mSnowEffector.PromptSnow();

            mRingEffector = new Game.TRingEffector(content.Load<Texture2D>("Texture/ring"));

            TCamera camera = new TCamera();
            baseGame.SetCamera(camera);
            camera.Position = new Vector3(0, 1, -2.651f);
            camera.LookAt(new Vector3(0, 1, 0), Vector3.Up);
            camera.SetOrthoProjection(Game.TGUIHelper.sScreenWidth,
                Game.TGUIHelper.sScreenHeight, 0.1f, 100);

            UpdateTargetLeftTop();
            // Starting the drawn frame at its target places it on slot 0 without a slide on entry.
            mFocusLeftTop = mTargetFocusLeftTop;

            mPlayerAvatars = new TAvatarEntity[4]; 
            for (int i = 0; i < 4; i++)
            {
                TAvatarEntity entity;
                // A slot gets a new avatar only when it is a player slot and has none stored; a
                // slot that already holds an entity keeps it.
                if (Game.TStatics.sParticipationTypes[i] == Game.TParticipationType.Player
                    && Game.TStatics.sAvatarEntities[i] == null)
                {
                    AvatarDescription description = null;
                    // The signed-in gamer's own avatar is used unless the slot asked for a random
                    // body; a missing gamer or a signed-out controller falls back to a random
                    // avatar of the slot's stored body type.
                    if (THelper.IsControllerSignedIn((PlayerIndex)i)
                        && Game.TStatics.sIsRandomBody[i] == false)
                    {
                        SignedInGamer gamer = THelper.GetSignedInGamer((PlayerIndex)i);
                        if (gamer != null)
                        {
                            description = gamer.Avatar;
                        }
                        else
                        {
                            description = AvatarDescription.CreateRandom(
                                Game.TStatics.sRandomBodyType[i]);
                        }
                    }
                    else
                    {
                        description = AvatarDescription.CreateRandom(
                            Game.TStatics.sRandomBodyType[i]);
                    }

                    entity = CreateAvatar(description);
                    Game.TStatics.sAvatarEntities[i] = entity;
                }

                // mPlayerAvatars keeps the player avatar for each slot even while the slot is
                // switched to CPU or off, so toggling back to Player restores it. A slot that is
                // not Player holds no player avatar (a CPU slot's is the CPU's).
                if (Game.TStatics.sParticipationTypes[i] == Game.TParticipationType.Player)
                {
                    mPlayerAvatars[i] = Game.TStatics.sAvatarEntities[i];
                }
                if (mPlayerAvatars[i] != null)
                {
                    SetRandomAnimation(mPlayerAvatars[i]);

                    // An avatar that already belongs to a scene node is removed from the scene
                    // manager and put into a new unnamed node.
                    if (mPlayerAvatars[i].ParentNode != null)
                    {
                        baseGame.SceneManager.RemoveSceneNode(mPlayerAvatars[i].ParentNode);

                        TSceneNode node = new TSceneNode("");
                        node.AddEntity(mPlayerAvatars[i]);
                    }
                }
            }

            mCPUAvatars = new TAvatarEntity[4];
            for (int i = 0; i < mCPUAvatars.Length; i++)
            {
                mCPUAvatars[i] = CreateAvatar();
                SetRandomAnimation(mCPUAvatars[i]);

                // CPU slots take their spare avatar at once, replacing any entity stored for that
                // slot.
                if (Game.TStatics.sParticipationTypes[i] == Game.TParticipationType.CPU)
                {
                    Game.TStatics.sAvatarEntities[i] = mCPUAvatars[i];
                }
            }

            mCPUNames = new string[4];
            for (int i = 0; i < mCPUAvatars.Length; i++)
            {
                // Each CPU name is picked for its avatar's body type, and the same name is later
                // copied into sGamerTags when the match starts.
                mCPUNames[i] = Game.TStatics.GetRandomName(mCPUAvatars[i].Description.BodyType);
            }

            Game.TStatics.PlayRandomMusic(baseGame);
        }
        private void SetRandomAnimation(TAvatarEntity avatarEntity)
        {
            // Random.Next excludes its upper bound, so the index is one of 20 to 33.
            int animationIndex = THelper.sRandom.Next(20, 34);

            Game.TStatics.SetAvatarAnimation(avatarEntity, animationIndex);
        }
        public override void OnExit()
        {
            base.OnExit();
        }
        public override void Update(float dt)
        {
            base.Update(dt);

            // While input is blocked the focus frame also stops moving, but snow and the ring
            // effect keep animating.
            if (CanInput() == true)
            {
                ProcessInput(dt);
                UpdateFocusLeftTop(dt);
            }

            mSnowEffector.Update(dt);
            mRingEffector.Update(dt);
        }
        public override void Draw(float dt)
        {
            base.Draw(dt);
            
        }
        public override void DrawInterface(float dt)
        {
            base.DrawInterface(dt);

            TBaseGame baseGame = BaseGame;

            SpriteBatch spriteBatch = BaseGame.SpriteBatch;

            spriteBatch.Begin();

            // Everything in this first batch lies beneath the avatars drawn after it ends.
            spriteBatch.Draw(mBackground, Vector2.Zero, Color.White);

            mRingEffector.Draw(spriteBatch);

            DrawIcons(spriteBatch, dt);
            DrawFocus(spriteBatch, dt);
            Game.TGUIHelper.DrawImageCentered(spriteBatch, mTitleSkin, 72,
                ref Game.TRects.sRect[(int)Game.TRects.TRectType.Versus],
                Color.White);

            // The sprite batch is ended before the avatars and snow are rendered, and a new one
            // starts afterward, so the name strips, team bars and button hints are drawn over the
            // avatars.
            spriteBatch.End();

            DrawAvatars(dt);

            mSnowEffector.Draw();

            spriteBatch.Begin();
            DrawTopIcons(spriteBatch, dt);

            // Button hints share one row at y 600 with x at 128, 298, 418, 588 and 988 after the
            // offsets below.
            Vector2 basePosition = new Vector2(128, 600);
            Game.TGUIHelper.DrawButtonInstruction(spriteBatch, mSkin, mFont, ref basePosition,
                Game.TRects.TButtonRectType.A, "Change Team");

            basePosition.X += 170;
            Game.TGUIHelper.DrawButtonInstruction(spriteBatch, mSkin, mFont, ref basePosition,
                Game.TRects.TButtonRectType.B, "Back");

            basePosition.X += 120;
            Game.TGUIHelper.DrawButtonInstruction(spriteBatch, mSkin, mFont, ref basePosition,
                Game.TRects.TButtonRectType.X, "Toggle Play");

            basePosition.X += 170;
            Game.TGUIHelper.DrawButtonInstruction(spriteBatch, mSkin, mFont, ref basePosition,
                Game.TRects.TButtonRectType.Y, "Change COM Level");

            basePosition.X += 400;
            Game.TGUIHelper.DrawButtonInstruction(spriteBatch, mSkin, mFont, ref basePosition,
                Game.TRects.TButtonRectType.Start, "Start Game");

            if (mMessageTimer > 0)
            {
                basePosition.X = 640; basePosition.Y = 540;
                // Alpha is the remaining fraction of the timer, e.g. 2.5 of 5 seconds draws the
                // warning at half opacity.
                Color timerColor = new Color(Color.White, mMessageTimer / sMaxMessageTimer);

                Game.TGUIHelper.DrawTextCentered(spriteBatch, mFont, 
                    "Cannot start game with only one team",
                    basePosition, ref timerColor,
                    1f, 0.8f);

                // The countdown runs here, once per drawn frame, so the warning fades over five
                // seconds of drawing.
                mMessageTimer -= dt;
            }

            spriteBatch.End();
        }
        private void DrawIcons(SpriteBatch spriteBatch, float dt)
        {
            for (int index = 0; index < 4; index++)
            {
                DrawPlayer(spriteBatch, index, dt);
            }
        }
        private void DrawTopIcons(SpriteBatch spriteBatch, float dt)
        {
            for (int index = 0; index < 4; index++)
            {
                DrawPlayerTops(spriteBatch, index, dt);
            }
        }
        private void DrawAvatars(float dt)
        {
            for (int index = 0; index < 4; index++)
            {
                // A slot with no entity, as an off slot gets in ChangeParticipation, shows no
                // avatar.
                if (Game.TStatics.sAvatarEntities[index] != null)
                {
                    int offset = index - 2;
                    Vector2 position =
                        new Vector2(Game.TStatics.sCenter.X + offset * (sWidth + sWidthMargin), sTop);

                    // Anchor sits 120 right of the slot's left edge and at y 150 + 330 - 200 =
                    // 280.
                    Vector2 anchorPosition = new Vector2(position.X + 120, sTop + sHeight - 200);

                    TAvatarEntity avatarEntity = Game.TStatics.sAvatarEntities[index];
                    // Avatar animation is advanced here while drawing, not in Update.
                    avatarEntity.Update(dt);
                    avatarEntity.PreDraw();

                    Game.TGUIHelper.DrawAvatar(avatarEntity, ref anchorPosition);
                }
            }
        }
        private void DrawPlayer(SpriteBatch spriteBatch, int playerIndex, float dt)
        {
            int offset = playerIndex - 2;
            Vector2 position =
                new Vector2(Game.TStatics.sCenter.X + offset * (sWidth + sWidthMargin), sTop);

            Color color = Color.White;
            Game.TGUIHelper.DrawVerticalMenu(spriteBatch, mSkin, position,
                sHeight, Game.TRects.TRectsType.SmallFrame, ref color);
        }
        private void DrawPlayerTops(SpriteBatch spriteBatch, int playerIndex, float dt)
        {
            int offset = playerIndex - 2;
            Vector2 position =
                new Vector2(Game.TStatics.sCenter.X + offset * (sWidth + sWidthMargin), sTop);

            Color color = Color.White;

            int nameSpace = 40;
            // A dark strip spanning the bottom 40 pixels of the slot, y 440 to 480, backs the name
            // text.
            Rectangle nameBound = new Rectangle((int)position.X, (int)sTop + sHeight - nameSpace,
                (int)sWidth, nameSpace);
            spriteBatch.Draw(mSkin, nameBound, Game.TRects.sRect[(int)Game.TRects.TRectType.SemiWhite], Color.Black);

            Vector2 nameBasePosition = position;
            string name = "---";
            // A player slot without a stored gamer tag keeps the "---" placeholder, as does an off
            // slot.
            if (Game.TStatics.sParticipationTypes[playerIndex] == Game.TParticipationType.Player
                && Game.TStatics.sGamerTags[playerIndex] != null)
            {
                name = Game.TStatics.sGamerTags[playerIndex];
            }
            else if (Game.TStatics.sParticipationTypes[playerIndex] == Game.TParticipationType.CPU)
            {
                name = mCPUNames[playerIndex];

                Game.TAIValue aiValue = Game.TStatics.sVersusCPULevels[playerIndex];
                
                // Any CPU level other than Low or Medium is labelled Hard, matching the cycle in
                // ChangeCPULevel.
                if (aiValue == Game.TAIValue.Low)
                {
                    name += " (Easy)";
                }
                else if (aiValue == Game.TAIValue.Medium)
                {
                    name += " (Normal)";
                }
                else
                {
                    name += " (Hard)";
                }
            }

            nameBasePosition.X += sWidth / 2;
            // Name text is centered at 33 pixels above the slot's bottom edge, inside the 40-pixel
            // strip.
            nameBasePosition.Y = position.Y + sHeight - 33;
            Game.TGUIHelper.DrawTextCentered(spriteBatch, mFont, name,
                nameBasePosition, ref color,
                1f, 0.7f);

            string playerText = "---";
            if (Game.TStatics.sParticipationTypes[playerIndex] != Game.TParticipationType.None)
            {
                // The label is one-based, so slot index 0 shows as Player 1.
                playerText = "Player " + (playerIndex + 1).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            }

            Vector2 basePosition2 = new Vector2(position.X + sWidth / 2, position.Y + 3);
            Game.TGUIHelper.DrawTextCentered(spriteBatch, mFont, playerText, ref basePosition2,
                ref Game.TStatics.sPlayerColors[playerIndex]);

            // The team bar is drawn only for active slots, halfway down the slot at y 150 + 165 =
            // 315.
            if (Game.TStatics.sParticipationTypes[playerIndex] != Game.TParticipationType.None)
            {
                int teamNameSpace = 40;
                Rectangle teamRect = new Rectangle((int)position.X,
                    (int)(position.Y + sHeight / 2f),
                    (int)sWidth, teamNameSpace);

                int teamIndex = Game.TStatics.sTeams[playerIndex];
                spriteBatch.Draw(mSkin, teamRect, Game.TRects.sRect[(int)Game.TRects.TRectType.SemiWhite],
                    Game.TStatics.sTeamColors[teamIndex]);

                Vector2 teamTitlebasePosition = new Vector2(position.X + sWidth / 2, teamRect.Y + 8);
                
                Game.TGUIHelper.DrawTextCentered(spriteBatch, mFont,
                    Game.TStatics.sTeamNames[teamIndex], ref teamTitlebasePosition, ref color);
            }
       }
        private void UpdateTargetLeftTop()
        {
            // The frame sits sFrameWidth up and left of the focused slot, e.g. slot 1 gives x =
            // sCenter.X - 228 - 12 and y = 138.
            mTargetFocusLeftTop = new Vector2(Game.TStatics.sCenter.X + (mCurrentFocusIndex - 2) * (sWidth + sWidthMargin) - sFrameWidth,
                sTop - sFrameWidth);
        }
        private void UpdateFocusLeftTop(float dt)
        {
            // The blend step is 2000 times the frame time, e.g. 32 for a frame of 0.016 seconds.
            float velocity = dt * 2000;

            // The target is recomputed every update, so it follows mCurrentFocusIndex as soon as
            // focus changes.
            UpdateTargetLeftTop();

            TBlendButtonGroup.BlendFloat(ref mFocusLeftTop.X, mFocusLeftTop.X, mTargetFocusLeftTop.X, velocity);
            TBlendButtonGroup.BlendFloat(ref mFocusLeftTop.Y, mFocusLeftTop.Y, mTargetFocusLeftTop.Y, velocity);
        }
        private void DrawFocus(SpriteBatch spriteBatch, float dt)
        {
            Rectangle bound =
                new Rectangle((int)mFocusLeftTop.X, (int)mFocusLeftTop.Y,
                    (int)sWidth + (sFrameWidth * 2), sHeight + (sFrameWidth * 2));

            TGUIManager.DrawNinePartsImage(spriteBatch, mSkin, Game.TRects.sFocusFrame, ref bound);
        }
        private void ProcessInput(float dt)
        {
            TInputManager inputManager = BaseGame.InputManager;

            // Keyboard and gamepad are both read each update, so a key and a button pressed in the
            // same update each take effect.
            ProcessKeyboardInput(inputManager, dt);
            ProcessGamepadInput(inputManager, dt);
        }
        private void ProcessKeyboardInput(TInputManager inputManager, float dt)
        {
            if (inputManager.HasKeyPressed(Keys.Left))
            {
                mCurrentFocusIndex--;
            }
            else if (inputManager.HasKeyPressed(Keys.Right))
            {
                mCurrentFocusIndex++;
            }

            // Focus wraps around: moving right from slot 3 goes to 0 and moving left from 0 goes
            // to 3.
            int lastIndex = 3;

            if (mCurrentFocusIndex > lastIndex)
            {
                mCurrentFocusIndex = 0;
            }
            else if (mCurrentFocusIndex < 0)
            {
                mCurrentFocusIndex = lastIndex;
            }

            if (inputManager.HasKeyPressed(Keys.A))
            {
                ToggleTeam();
            }

            if (inputManager.HasKeyPressed(Keys.X))
            {
                ChangeParticipation();
            }

            if (inputManager.HasKeyPressed(Keys.Y))
            {
                ChangeCPULevel();
            }

            // Enter starts the match the same way Start does on a gamepad; the keyboard has no key
            // for going back.
            if (inputManager.HasKeyPressed(Keys.Enter))
            {
                ToNextState();
            }
        }
        private void ProcessGamepadInput(TInputManager inputManager, float dt)
        {
            if (inputManager.HasButtonPressedForAll(Buttons.DPadLeft)
                || inputManager.HasButtonPressedForAll(Buttons.LeftThumbstickLeft))
            {
                mCurrentFocusIndex--;
            }
            else if (inputManager.HasButtonPressedForAll(Buttons.DPadRight)
                || inputManager.HasButtonPressedForAll(Buttons.LeftThumbstickRight))
            {
                mCurrentFocusIndex++;
            }

            int lastIndex = 3;

            if (mCurrentFocusIndex > lastIndex)
            {
                mCurrentFocusIndex = 0;
            }
            else if (mCurrentFocusIndex < 0)
            {
                mCurrentFocusIndex = lastIndex;
            }

            if (inputManager.HasButtonPressedForAll(Buttons.A))
            {
                ToggleTeam();
            }

            if (inputManager.HasButtonPressedForAll(Buttons.B))
            {
                // B leaves this screen for gamepad selection; the slot settings in Game.TStatics
                // are left as they are.
                SetActiveGameState(new TSelectGamepadState());
            }

            if (inputManager.HasButtonPressedForAll(Buttons.X))
            {
                ChangeParticipation();
            }

            if (inputManager.HasButtonPressedForAll(Buttons.Y))
            {
                ChangeCPULevel();
            }

            if (inputManager.HasButtonPressedForAll(Buttons.Start))
            {
                ToNextState();
            }
        }
        private void ToNextState()
        {
            // With fewer than two teams among active slots the match does not start and the
            // warning timer is reset to full.
            if (IsAllPlayerSameTeam() == false)
            {
                for (int index = 0; index < 4; index++)
                {
                    // CPU slots get their shown name as gamer tag and no gamer profile before the
                    // fight state starts.
                    if (Game.TStatics.sParticipationTypes[index] == Game.TParticipationType.CPU)
                    {
                        Game.TStatics.sGamerTags[index] = mCPUNames[index];
                        Game.TStatics.sGamerProfiles[index] = null;
                    }
                }

                SetActiveGameState(new TPrepareFightState());
            }
            else
            {
                mMessageTimer = sMaxMessageTimer;
            }
        }
        /// <summary>
        /// Returns true when every slot is off too, so an empty setup raises the one-team warning
        /// instead of starting.
        /// </summary>
        private bool IsAllPlayerSameTeam()
        {
            int firstSlotIndex = -1;
            for (int index = 0; index < Game.TStatics.sParticipationTypes.Length; index++)
            {
                if (Game.TStatics.sParticipationTypes[index] != Game.TParticipationType.None)
                {
                    firstSlotIndex = index; break;
                }
            }

            if (firstSlotIndex >= 0)
            {
                // Example: active slots on teams 0, 1, 0, 0 return false at index 1; if every
                // active slot is on team 0, the loop ends and true is returned.
                for (int index = 0; index < Game.TStatics.sTeams.Length; index++)
                {
                    if (Game.TStatics.sParticipationTypes[index] != Game.TParticipationType.None
                        && Game.TStatics.sTeams[index] != Game.TStatics.sTeams[firstSlotIndex])
                    {
                        return false;
                    }
                }

                return true;
            }
            else
            {
                return true;
            }
        }
        private void ToggleTeam()
        {
            // Off slots keep their team unchanged; any team value other than 0 becomes 0.
            if (Game.TStatics.sParticipationTypes[mCurrentFocusIndex] != Game.TParticipationType.None)
            {
                Game.TStatics.sTeams[mCurrentFocusIndex] =
                    Game.TStatics.sTeams[mCurrentFocusIndex] == 0 ? 1 : 0;
            }
        }
        private void ChangeParticipation()
        {
            // The participation value is cycled numerically through 0, 1 and 2, wrapping from 2
            // back to 0.
            int participationIndex = (int)Game.TStatics.sParticipationTypes[mCurrentFocusIndex];

            participationIndex++;
            if (participationIndex > 2)
            {
                participationIndex = 0;
            }

            // Value 1 is skipped when the slot has no player avatar, so such a slot cycles 0, 2,
            // 0.
            if (participationIndex == 1
                && mPlayerAvatars[mCurrentFocusIndex] == null)
            {
                participationIndex = 2;
            }

            Game.TStatics.sParticipationTypes[mCurrentFocusIndex] =
                (Game.TParticipationType)participationIndex;

            // The slot's stored entity is swapped to match its new role, so DrawAvatars and later
            // states see the right avatar, or none for an off slot.
            if(Game.TStatics.sParticipationTypes[mCurrentFocusIndex] == Game.TParticipationType.CPU)
            {
                Game.TStatics.sAvatarEntities[mCurrentFocusIndex] = mCPUAvatars[mCurrentFocusIndex];
            }
            else if(Game.TStatics.sParticipationTypes[mCurrentFocusIndex] == Game.TParticipationType.Player)
            {
                Game.TStatics.sAvatarEntities[mCurrentFocusIndex] = mPlayerAvatars[mCurrentFocusIndex];
            }
            else
            {
                Game.TStatics.sAvatarEntities[mCurrentFocusIndex] = null;
            }

            // A newly shown avatar gets a fresh random animation.
            if (Game.TStatics.sAvatarEntities[mCurrentFocusIndex] != null)
            {
                SetRandomAnimation(Game.TStatics.sAvatarEntities[mCurrentFocusIndex]);
            }
        }
        private TAvatarEntity CreateAvatar()
        {
            // Uses a fully random description, with no body type given, unlike player slots that
            // use a stored body type.
            return CreateAvatar(AvatarDescription.CreateRandom());
        }
        private TAvatarEntity CreateAvatar(AvatarDescription description)
        {
            TBaseGame baseGame = BaseGame;
            TAvatarEntity entity = new TAvatarEntity(baseGame.Content,
                description, baseGame.LineManager);

            // The new entity is placed into its own unnamed scene node before character setup
            // runs.
            TSceneNode node = new TSceneNode("");
            node.AddEntity(entity);

            Game.TCharacter.SetupAvatarEntity(entity);

            return entity;
        }
        private void ChangeCPULevel()
        {
            // Only CPU slots change level; the cycle is Low, Medium, High and back to Low, and any
            // other value returns to Low.
            if (Game.TStatics.sParticipationTypes[mCurrentFocusIndex] == Game.TParticipationType.CPU)
            {
                Game.TAIValue value = Game.TStatics.sVersusCPULevels[mCurrentFocusIndex];

                if (value == Game.TAIValue.Low)
                {
                    value = Game.TAIValue.Medium;
                }
                else if (value == Game.TAIValue.Medium)
                {
                    value = Game.TAIValue.High;
                }
                else
                {
                    value = Game.TAIValue.Low;
                }

                Game.TStatics.sVersusCPULevels[mCurrentFocusIndex] = value;
            }
        }
    }
}
