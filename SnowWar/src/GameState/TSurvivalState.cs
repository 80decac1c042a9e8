/*
 * Runs the survival game mode: one player team fights three AI characters on the second team, with
 * score and time growing until the player team is defeated. Game flow is a small state machine in
 * which SetGameStatus runs a one-time entry action from mStateTransitionFunctions and UpdateGame
 * runs the matching per-frame function from mStateUpdateFunctions, both indexed by the TGameStatus
 * value. OnEnter has to load resources before building the scene and GUI, because the character
 * info renderer and pause menu take the loaded font and skins. After the game ends, an orbit
 * camera and a counting scoreboard are shown, and the A button steps through them before saving
 * the score and switching to the high-score state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Burst;
using Burst.Game;
using Burst.Scene;
using Burst.Graphics;
using Burst.GUI;
using SnowWar.Game;

namespace SnowWar.GameState
{ 
	class TSurvivalState : TGameState
	{
		#region Fields
		private TTargetCamera mCamera;
		private SpriteFont mFont;
		private Texture2D mSkin;
		private Texture2D mInGameSkin;
		private Texture2D mItemSkin;

		private TGameWorld mGameWorld;
		private TCharacterInfoRenderer mCharacterInfoRenderer;
		private TAITeamController mAITeamController;
		private List<TPlayerController> mPlayerControllers = new List<TPlayerController>();
		private TGUIManager mGUIManager;
		private TPauseMenu mPauseMenu;

		private TGameStatus mGameStatus;
		/// <summary>
		/// Seconds spent in the current status. SetGameStatus resets it to zero, and it also drives
		/// the GetReady timing and the fade-ins on the end screen.
		/// </summary>
		private float mStateDuration;
		/// <summary>
		/// One-shot flag for the current status, cleared on every transition; GetReady uses it so
		/// the Fight message is added only once.
		/// </summary>
		private bool mStateFlag;

		private Vector2 mWinnerNameLeftTop = new Vector2(-1000, 360);

		// Transition, Update functions
		private TFunction[] mStateTransitionFunctions;
		/// <summary>
		/// Per-frame update functions, laid out the same way as the transition table above so one
		/// status index selects both.
		/// </summary>
		private TUpdateFunction[] mStateUpdateFunctions;

		#region Camera Update Variables

		/// <summary>
		/// Orbit angles and distance for the Ended camera. mRadius starts at 2.0, but
		/// ProcessGamepadInput clamps it to 2.5..8 on the frame before UpdateSphericalCamera first
		/// uses it.
		/// </summary>
		private float mTheta;
		private float mPhi;
		private float mRadius = 2.0f;

		/// <summary>
		/// Survival time in seconds. It only advances while Playing and unpaused, is drawn as the
		/// on-screen timer, and fills the first scoreboard row.
		/// </summary>
		private float mTimer;

		/// <summary>
		/// Displayed scoreboard numbers. Index 0 is time and indices 1 onward are battle records;
		/// they count up toward their targets in UpdateBlendValues.
		/// </summary>
		private float[] mBlendValues;
		TBattleRecord mBattleRecord;

		/// <summary>
		/// Scoreboard progress. Started means the A button has revealed the board, and ended means
		/// every value has reached its target, either by blending or by a second A press.
		/// </summary>
		private bool mIsBlendEnded;
		private bool mIsBlendStarted;
		#endregion Camera Update Variables
		#endregion Fields

		#region Constructor

		public TSurvivalState(TGameWorld gameWorld)
		{
			mGameWorld = gameWorld;

			// Slot 0 is null, so the None status has no entry action or update. The remaining
			// slots follow the TGameStatus order GetReady, Playing, JustEnded, Ended, and each
			// array is sized by TGameStatus.Length.
			mStateTransitionFunctions = new TFunction[(int)TGameStatus.Length] {
				null, 
				new TFunction(GetReady),
				new TFunction(Playing),
				new TFunction(JustEnded),
				new TFunction(Ended)
			};
			mStateUpdateFunctions = new TUpdateFunction[(int)TGameStatus.Length] {
				null, 
				new TUpdateFunction(GetReady),
				new TUpdateFunction(Playing),
				new TUpdateFunction(JustEnded),
				new TUpdateFunction(Ended)
			};
		}

		#endregion Constructor

		#region Overrides

		public override void OnEnter(TGameStateManager gameStateManager) 
		{
			base.OnEnter(gameStateManager);

			LoadResources();
			SetupScene();
			SetupGUI();

			IsGameStarted = true;
		}

		public override void OnExit()
		{
			base.OnExit();

			if (mGameWorld != null)
				mGameWorld.OnGameExit();
		}

		public override void Update(float dt)
		{
			base.Update(dt);

			// Opening the system guide forces a pause for the main player so gameplay does not run
			// behind the overlay.
			if (Guide.IsVisible && (IsGamePaused == false))
			{
				PauseGame(TStatics.sPlayerIndex);
			}

			if (!IsGameExiting && !IsGameExited) 
			{
				ProcessInput(dt);

				// Update game if it is not paused
				if (IsGamePaused == false)
				{
					// Update main game
					if (mGameStatus == TGameStatus.Playing)
					{
						// Update player controllers
						mTimer += dt;
						TInputManager inputManager = BaseGame.InputManager;
						for (int i = 0; i < mPlayerControllers.Count; i++)
						{
							mPlayerControllers[i].ProcessInput(inputManager, dt);
						}

						// Update AI team controller
						mAITeamController.Update(dt);
					}

					// Update game world
					mGameWorld.Update(dt);

					UpdateGame(dt);

					// The chase camera is only used while Playing; in Ended, the update function
					// drives an orbit camera instead.
					if (mGameStatus == TGameStatus.Playing)
						UpdateCamera(dt);
				}

				// Update pause state but do not update game and game world
				else
				{
					UpdateGamePause(dt);
				}
			}

			// Update vibration
			for (int i = 0; i < mPlayerControllers.Count; i++)
			{
				mPlayerControllers[i].UpdateVibration(dt);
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

			SpriteBatch sb = BaseGame.SpriteBatch;

			sb.Begin();

			mCharacterInfoRenderer.Draw(sb, dt);
			mGameWorld.DrawInterface(sb);

			// Survival timer
			Vector2 v = new Vector2(1060f, 550f);
			TGUIManager.DrawStringWithOutline(sb, mFont, "Time", ref v, Color.White);
			TGUIHelper.DrawNumberCentered(sb, mSkin, (int)mTimer, 1085, (int)v.Y + 38, Color.SpringGreen);


			if (mGameStatus == TGameStatus.Ended)
			{
				// The GameOver image fades in after the state has run one second and is fully
				// opaque from two seconds on. At 1.5 s, for example, alpha is 0.5.
				float val = Math.Min(mStateDuration - 1.0f, 1.0f);
	            TGUIHelper.DrawImageCentered(sb, mInGameSkin, 78, ref TRects.sRect[(int)TRects.TRectType.GameOver], new Color(Color.White, val));


				if (mIsBlendStarted)
				{
					DrawScoreBoard(sb);
				}
			}

			// The Next prompt is drawn for Ended and any later status.
			if (mGameStatus >= TGameStatus.Ended)
			{
				Vector2 pos = Vector2.Zero;

				pos.X = 830;
				pos.Y = 560;
				TGUIHelper.DrawButtonInstruction(sb, mSkin, mFont, ref pos, TRects.TButtonRectType.A, "Next");
			}

            sb.End();

			// Additive interface elements are drawn after the sprite batch is closed, so they are
			// not part of the batch above.
			mGameWorld.DrawAdditiveInterface(sb);

			// Gui
			if (IsGamePaused)
			{
				mGUIManager.Draw(dt);
				sb.Begin();
				mPauseMenu.Draw(sb, dt);
				sb.End();
			}
        }

		#endregion Overrides

		#region Load Resources

		private void LoadResources()
		{
			ContentManager content = BaseGame.Content;
			mFont = content.Load<SpriteFont>("Arial");
			mSkin = content.Load<Texture2D>("Texture/AvatarSnowWar_GUI_export");
			mInGameSkin = content.Load<Texture2D>("Texture/AvatarSnowWar_inGame_export");
			mItemSkin = content.Load<Texture2D>("Texture/ASW_icons_export");
		}

		#endregion Load Resources

		#region Setup Scene

		/**
		 * Setup camera, world objects
		 */
		private void SetupScene() 
		{ 
			TBaseGame baseGame = BaseGame;

			// Create a target camera
			mCamera = new TTargetCamera(new Vector3(0f, 9.240f, 16.0f), new Vector3(0, -0.3f, 1.3f));

			// Set the camera for BaseGame
			baseGame.SetCamera(mCamera);

			// Configure projection for the camera
			Viewport viewport = baseGame.Viewport;
			// Projection uses a 45° field of view and the viewport's aspect ratio.
			mCamera.SetFOV(
				MathHelper.PiOver4, 
				viewport.AspectRatio, 
				TStatics.sNearPlaneDistance, 
				TStatics.sFarPlaneDistance);

			// Set blending ratio
			mCamera.PositionBlendRatio = TStatics.sCameraPositionBlendRatio;

			// Create AITeamController
			mAITeamController = new TAITeamController(mGameWorld);

			// Create CharacterInfoRenderer
			mCharacterInfoRenderer = new TCharacterInfoRenderer(mGameWorld, mFont, mSkin, mInGameSkin, mItemSkin);

			// Setup teams
			TStatics.sParticipationTypes[(int)TStatics.sPlayerIndex] = TParticipationType.Player;

			mGameWorld.SnowEffector.SetRandomSnowType();
			mGameWorld.SnowEffector.PromptSnow();

			// Setup team1(player team)
			int teamIndex = 0;
			int characterCount = mGameWorld.GetCharacterCount(teamIndex);
			for (int j = 0; j < characterCount; j++)
			{
				TCharacter character = mGameWorld.GetCharacter(teamIndex, j);
				int playerIndex = character.PlayerIndex;

				mPlayerControllers.Add(
					new TPlayerController(character, (PlayerIndex)playerIndex)
				);

				if (TStatics.sGamerTags[playerIndex] == null)
				{
					TStatics.sGamerTags[playerIndex] = TStatics.GetRandomName(character.AvatarEntity.Description.BodyType);
				}
				
				character.Name = TStatics.sGamerTags[playerIndex];

				character.Idle();
				character.SetYaw(0.0f);
			}

			teamIndex = 1;
			// Exactly three characters are taken from team 1. Each is driven by AI, turned by π to
			// face the other way, and set as a ghost.
			int characterCount2 = 3;
			for (int j = 0; j < characterCount2; j++)
			{
				TCharacter character = mGameWorld.GetCharacter(teamIndex, j);
				int playerIndex = character.PlayerIndex;

				mAITeamController.AddAIController(
					character, 
					TStatics.sVersusCPULevels[playerIndex]);
				character.Name = TStatics.GetRandomName(character.AvatarEntity.Description.BodyType);
				character.Idle();
				character.SetYaw(MathHelper.Pi);

				character.IsGhost = true;
			}

			// Setup character's level
			for (int i = 0; i < mAITeamController.AIControllerCount; i++)
			{
				TAIController aiController = mAITeamController.GetAIController(i);
				aiController.SetAttribute(TAIAttribute.SnowBallCount, TAIValue.High);
				aiController.SetAttribute(TAIAttribute.Shoot, TAIValue.High);
				aiController.SetAttribute(TAIAttribute.Power, TAIValue.High);
				aiController.SetAttribute(TAIAttribute.Dodge, TAIValue.High);
				aiController.SetAttribute(TAIAttribute.Smart, TAIValue.High);
			}

			mGameWorld.AssignCharacterTargets();

			mGameWorld.ItemIndexToAddItem = 1;
		}

		#endregion Setup Scene

		#region Update

		/**
		 * Process all input except player controller and AI controller input
		 */
		private void ProcessInput(float dt)
		{
			TInputManager inputManager = BaseGame.InputManager;

			ProcessKeyboardInput(inputManager, dt);
			ProcessGamepadInput(inputManager, dt);
		}

		private void ProcessKeyboardInput(TInputManager inputManager, float dt)
		{
			TRenderManager renderManager = BaseGame.RenderManager;

			// Toggle HDR
			if (inputManager.HasKeyPressed(Keys.H))
			{
				renderManager.IsHDREnabled = !renderManager.IsHDREnabled;
			}

			// Toggle Pause
			if (inputManager.HasKeyPressed(Keys.Escape))
			{
				PauseGame(PlayerIndex.One);
			}

			// The Add key cycles the status None→GetReady→Playing→JustEnded→None, wrapping to None
			// past JustEnded. From Ended (index 4), for example, 5 exceeds JustEnded and becomes
			// None, so this key never reaches Ended.
			if (inputManager.HasKeyPressed(Keys.Add))
			{
				int status = (int)mGameStatus;
				status++;
				if (status > (int)TGameStatus.JustEnded) status = (int)TGameStatus.None;
				SetGameStatus((TGameStatus)status);
			}
		}

		private void ProcessGamepadInput(TInputManager inputManager, float dt)
		{
			// Pause game
			for (int playerIndex = 0; playerIndex < 4; ++playerIndex)
			{
				PlayerIndex index = (PlayerIndex)playerIndex;

				if (inputManager.HasButtonPressed(index, Buttons.Start))
				{
					PauseGame(index);
				}
			}

			// Losing the main player's pad pauses the game.
			if (inputManager.IsGamePadConnected(TStatics.sPlayerIndex) == false &&
				IsGamePaused == false)
			{
				PauseGame(TStatics.sPlayerIndex);
			}

			// End-screen controls. At full deflection the right stick turns the orbit by 0.05 rad
			// per frame, phi stays between -π/4 and 0, and the shoulders zoom at 3 units per
			// second.
			if (mGameStatus == TGameStatus.Ended && IsGamePaused == false)
			{
				TCharacter player = mPlayerControllers[0].Player;

				Vector2 rightStick = inputManager.GetGamePadState(player.PlayerIndex).ThumbSticks.Right;
				mTheta += rightStick.X * 0.05f;
				mPhi -= rightStick.Y * 0.05f;
				mPhi = MathHelper.Clamp(mPhi, -MathHelper.PiOver4, 0);

				PlayerIndex index = (PlayerIndex)player.PlayerIndex;

				float zoomVelocity = dt * 3.0f;
				if (inputManager.IsButtonDown(index, Buttons.LeftShoulder))
				{
					mRadius -= zoomVelocity;
				}

				if (inputManager.IsButtonDown(index, Buttons.RightShoulder))
				{
					mRadius += zoomVelocity;
				}

				mRadius = MathHelper.Clamp(mRadius, 2.5f, 8.0f);

				// The A button works in three stages: first press reveals the scoreboard, second
				// press snaps the counters to their final values, third press saves and leaves.
				if (inputManager.HasButtonPressedForAll(Buttons.A))
				{
					TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Change);

					if (mIsBlendStarted == false)
					{
						mIsBlendStarted = true;
					}
					else if (mIsBlendEnded == false)
					{
						mIsBlendEnded = true;
						EndBlendValue();
					}
					else
					{
						TBaseGame baseGame = BaseGame;
						// Without a storage device the player is prompted and the state stays on
						// the scoreboard, so A must be pressed again after a device is chosen.
						if (baseGame.StorageDeviceManager.Device != null)
						{
							// -1 means no score entry was added, which selects the high-score
							// screen without a highlighted row.
							int scoreIndex = -1;
							if (TStatics.sGamerTags[(int)TStatics.sPlayerIndex] != null)
							{
								scoreIndex = TScoreRecord.AddScore(
									TStatics.sGamerTags[(int)TStatics.sPlayerIndex],
									mBattleRecord.GetRecord(TBattleResultType.Score), 
									TSaveData.OptionData.SurvivalGamerTags,
									TSaveData.OptionData.SurvivalScores
								);
							}

							TSaveData.Save(baseGame.StorageDeviceManager.Device);

						    if (scoreIndex >= 0)
							{
						           // AddScore's index and the high-score screen's highlight are both
						           // zero-based.
						           SetActiveGameState(new THighestScoreState(scoreIndex, false));
						    }
							else 
							{
						           SetActiveGameState(new THighestScoreState(false));
						    }
						}
						else
						{
							baseGame.StorageDeviceManager.PromptForDevice();
						}
					}
				}
			}
		}

		/**
		 * Update camera. Chase the front-most character.
		 */
		private void UpdateCamera(float dt) 
		{
			// Get front-most character position
			float frontPositionZ = mGameWorld.GetCharacterMaxZ();

			// Setup target position and target look at
			Vector3 targetPosition = new Vector3();
			{
				// The camera backs off and rises as the front-most character advances, with floors
				// keeping it from getting closer than the start view. With front Z = 5, target Z =
				// 8.975 and Y = 5.183; with front Z = 2, both floors apply, giving 7.46 and 4.31.
				// X stays 0.
				targetPosition.Z = Math.Max(frontPositionZ*1.795f, 7.46f);
				targetPosition.Y = Math.Max(frontPositionZ*1.0366f, 4.31f);
			}

			// Update target position
			mCamera.TargetPosition = targetPosition;
		}

		#endregion Update

		#region Setup GUI

		private void SetupGUI()
		{
			TBaseGame baseGame = BaseGame;
			mGUIManager = new TGUIManager(baseGame);
			mGUIManager.LoadFont(baseGame.Content.Load<SpriteFont>("GUI"));

			mGUIManager.AddSkin(mSkin);
			TGUIHelper.AddRect(mGUIManager, TRects.TRectType.Button);
			TGUIHelper.AddRect(mGUIManager, TRects.TRectType.FocusedButton);
			TGUIHelper.AddRect(mGUIManager, TRects.TRectType.MiddleButton);
			TGUIHelper.AddRect(mGUIManager, TRects.TRectType.FocusedMiddleButton);
			TGUIHelper.AddRect(mGUIManager, TRects.TRectType.LargeButton);
			TGUIHelper.AddRect(mGUIManager, TRects.TRectType.FocusedLargeButton);
			TGUIHelper.AddRect(mGUIManager, TRects.TRectType.SemiWhite);
			TGUIHelper.AddRect(mGUIManager, TRects.TRectType.White);

			mPauseMenu = new TPauseMenu(baseGame, mGUIManager, this, mFont);
			mGUIManager.GUILayout = mPauseMenu.Layout;			
		}

		#endregion Setup GUI

		#region Game Pause Logic

		/// <summary>
		/// Pressing while paused only asks the menu to deactivate. IsGamePaused is cleared later,
		/// in UpdateGamePause, once the menu reports it is inactive and its blend has ended.
		/// </summary>
		private void PauseGame(PlayerIndex playerIndex)
		{
			if (IsGamePaused == false)
			{
				IsGamePaused = true;
				mPauseMenu.Activate(playerIndex);
			}
			else
			{
				if (playerIndex == mPauseMenu.PlayerIndex)
					mPauseMenu.Deactivate(playerIndex);
			}
		}

		#endregion Game Pause Logic

		#region GamePause Update

		// Update pause state.
		private void UpdateGamePause(float dt)
		{
			// Update pause menu
			if (!mPauseMenu.IsShowingHowToPlay)
			{
				mGUIManager.Update(dt);
				TAudioHelper.ProcessGuiSound(mGUIManager);
			}

			mPauseMenu.Update(dt);
			if (mPauseMenu.IsActive == false && mPauseMenu.IsBlendEnded == true)
			{
				IsGamePaused = false;
			}
		}

		#endregion GamePause Update

		#region Game Update Logic

		private void UpdateGame(float dt) 
        {
            mStateDuration += dt;

			// Execute current update
            if (mStateUpdateFunctions[(int)mGameStatus] != null)
            {
				mStateUpdateFunctions[(int)mGameStatus](dt);
            }

			// The leave from None is checked after the update function, so GetReady starts on the
			// first unpaused frame after the entering phase finishes.
			if (mGameStatus == TGameStatus.None && !IsGameEntering)
			{
				SetGameStatus(TGameStatus.GetReady);
			}
		}

		/// <summary>
		/// Duration and flag are reset before the entry action runs, so the entry action and the
		/// next update both see a fresh state.
		/// </summary>
		private void SetGameStatus(TGameStatus gameStatus)
		{
			mStateDuration = 0;
			mStateFlag = false;
			mGameStatus = gameStatus;

			// Execute entering action
			if (mStateTransitionFunctions[(int)gameStatus] != null)
			{
				mStateTransitionFunctions[(int)gameStatus]();
			}
		}

		private void GetReady() 
		{
			// Add ready text
			mGameWorld.Messenger.AddMessage(
				TRects.TRectType.Ready, 
				1.0f, 
				new Vector2(TStatics.sCenter.X, TStatics.sCenter.Y-500),
				TStatics.sVCenter, 
				0.5f,
				1.0f,
				1.0f,
				0.0f);

			TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Popup);
		}

		private void GetReady(float dt)
		{
			// The Fight message and sound come at 1.0 s, and Playing starts at 1.5 s.
			if (mStateFlag == false && mStateDuration >= 1.0f)
			{
				mStateFlag = true;

				mGameWorld.Messenger.AddMessage(
					TRects.TRectType.Fight, 
					0.5f, 
					TStatics.sVCenter,
					TStatics.sVCenter, 
					1.0f,
					10.0f,
					1.0f,
					0.0f);

				TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Fight);
			}
			if (mStateDuration >= 1.5f)
			{
				SetGameStatus(TGameStatus.Playing);
			}
		}

		private void Playing()
		{
		}

		private void Playing(float dt)
		{
			// Score grows by 30 points per second survived; 10 seconds of Playing, for example,
			// adds 300.
			mPlayerControllers[0].Player.Score += dt * 30.0f;

			if (mGameWorld.IsTeamDefeated(0))
			{
				SetGameStatus(TGameStatus.JustEnded);
			}
		}

		private void JustEnded()
		{
			mGameWorld.OnGameStop();

			mGameWorld.Messenger.AddMessage(
				TRects.TRectType.GameOver, 
				3.0f, 
				new Vector2(TStatics.sCenter.X+1000, TStatics.sCenter.Y),
				new Vector2(TStatics.sVCenter.X, TStatics.sVCenter.Y - 70),
				0.5f,
				1.0f,
				0.0f,
				1.0f);

			TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Lose);
		}

		private void JustEnded(float dt)
		{
			// The wait matches the 3-second GameOver message added on entry.
			if (mStateDuration > 3f)
			{
				SetGameStatus(TGameStatus.Ended);
			}
		}

		private void Ended()
		{
			// Slower blend ratios make the camera ease into the orbit view.
			mCamera.PositionBlendRatio = 0.05f;
			mCamera.LookAtPositionBlendRatio = 0.1f;

			mGameWorld.OnGameEnded(1);

			// One slot per result type plus one for time.
			mBlendValues = new float[TStatics.sResultType.Length + 1];
			
			// Falls back to the first team-0 character when no player controller exists.
			TCharacter player = null;
			if (mPlayerControllers.Count > 0)
			{
				player = mPlayerControllers[0].Player;
			}
			else
			{
				player = mGameWorld.GetCharacter(0, 0);
			}
			
			if (player != null)
			{
				mBattleRecord = player.BattleRecord;
				// Score is added to the battle record only after the record is calculated.
				TBattleResult.CalculateRecord(mBattleRecord);
				mBattleRecord.AddRecord(TBattleResultType.Score, player.Score);

				// Starts the orbit from the player's yaw minus π. With the yaw of 0 set in
				// SetupScene, theta is -π, so the camera sits along negative Z from the player.
				mTheta = player.Yaw - MathHelper.Pi;
			}
		}

		private void Ended(float dt)
		{
			UpdateSphericalCamera(dt);

			if (mIsBlendStarted)
				UpdateBlendValues(dt);
		}

		private void UpdateSphericalCamera(float dt)
		{
			Vector3 targetPosition = Vector3.Zero;
			float cosTheta = (float)Math.Cos(mTheta);
			float sinTheta = (float)Math.Sin(mTheta);
			float cosPhi = (float)Math.Cos(mPhi);

			targetPosition.X = mRadius * sinTheta * cosPhi;
			// Height is taken from -phi directly rather than its sine, and the offset is then
			// rescaled to length mRadius. With phi = -π/4 and radius 4, the raw offset is about
			// (0, 3.14, 2.83) horizontally, length 4.23, which is then scaled back to 4.
			targetPosition.Y = mRadius * -mPhi;
			targetPosition.Z = mRadius * cosTheta * cosPhi;

			TCharacter player = mPlayerControllers[0].Player;
			Vector3 lookAt = player.WorldObject.SceneNode.Position;
			// The camera looks at 60% of the player's height above the ground plane, not at the
			// scene node's own Y.
			lookAt.Y = player.Height * 0.6f;
			mCamera.LookAtTargetPosition = lookAt;

			targetPosition.X += lookAt.X;
			targetPosition.Y += lookAt.Y;
			targetPosition.Z += lookAt.Z;

			Vector3 direction = (targetPosition - lookAt);
			if (direction.LengthSquared() > 0)
			{
				direction.Normalize();
				targetPosition.X = lookAt.X + direction.X * mRadius;
				targetPosition.Y = lookAt.Y + direction.Y * mRadius;
				targetPosition.Z = lookAt.Z + direction.Z * mRadius;
			}

			// Keeps the camera at least 0.4 units up.
			if (targetPosition.Y < 0.4f)
			{
				targetPosition.Y = 0.4f;
			}
			
			mCamera.TargetPosition = targetPosition;
		}

		#endregion Game Update Logic

		#region Draw Code

		private void DrawScoreBoard(SpriteBatch sb)
		{
			// Board and text fade in over two seconds from the moment the state was entered.
			float val = Math.Min(mStateDuration * 0.5f, 1.0f);
			Color color = new Color(Color.White, val);

			// Draw back
			Vector2 pos = new Vector2(340, 220);
			int height = 30;
			int offsetY = 5;
			int sumHeight = height + offsetY;
			// The backing panel grows with the number of rows, 35 pixels per row plus padding.
			sb.Draw(
				mSkin,
				new Rectangle((int)pos.X-offsetY*2, (int)pos.Y-offsetY, 600+offsetY*4, sumHeight*mBlendValues.Length + offsetY*6),
				TRects.sRect[(int)TRects.TRectType.SemiBlack],
				new Color(Color.Black, val)
			);

			// Draw categories
			Vector2 catPos = Vector2.Zero;
			catPos.X = pos.X;
			catPos.Y = pos.Y;
			color = new Color(Color.Orange, val); ;

			TGUIManager.DrawStringWithOutline(sb, mFont, "Time", ref catPos, color, 2.0f, 0.85f);
			catPos.Y += sumHeight;
			// The last result row is drawn in green, and an extra 10-pixel gap is added before it.
			// The value loop below adds the same gap, so the values line up.
			for (int i = 0; i < TStatics.sResultType.Length; i++)
			{
				if (i == TStatics.sResultType.Length - 1)
				{
					TGUIManager.DrawStringWithOutline(sb, mFont, TStatics.sResultType[i], ref catPos, new Color(Color.SpringGreen, val), 2.0f, 0.85f);
				}
				else
				{
					TGUIManager.DrawStringWithOutline(sb, mFont, TStatics.sResultType[i], ref catPos, color, 2.0f, 0.85f);
				}
				catPos.Y += sumHeight;

				if (i == TStatics.sResultType.Length - 2)
				{
					catPos.Y += offsetY*2;
				}
			}

			// Draw values
			catPos.X = 800;
			catPos.Y = pos.Y;
			color = new Color(Color.White, val); ;
			TGUIHelper.DrawNumber(sb, mSkin, (int)mBlendValues[0], (int)catPos.X, (int)catPos.Y, color);
			catPos.Y += sumHeight;
			for (int i = 1; i < mBlendValues.Length; i++)
			{
				int value = (int)mBlendValues[i];
				TGUIHelper.DrawNumber(sb, mSkin, value, (int)catPos.X, (int)catPos.Y, color);
				// Row 6 is shown with a percent sign placed after the number using 25 pixels per
				// digit. For 42, for example, the sign is drawn 50 pixels to the right.
				if (i == 6)
				{
					Vector2 v = new Vector2(catPos.X, catPos.Y);
					int charSize = 25;
					if (value > 99)
					{
						v.X += charSize * 3;
					}
					else if (value > 9)
					{
						v.X += charSize * 2;
					}
					else
					{
						v.X += charSize;
					}
					TGUIManager.DrawStringWithOutline(sb, mFont, "%", ref v, color, 2.0f, 0.85f);
				}
				catPos.Y += sumHeight;

				if (i == mBlendValues.Length - 2)
				{
					catPos.Y += offsetY*2;
				}
			}
		}

		private void UpdateBlendValues(float dt)
		{
			// Each frame moves every value toward its target at 100 units per second.
			// mIsBlendEnded stays true only if every BlendFloat call returns true.
			if (!mIsBlendEnded)
			{
				mIsBlendEnded = true;
				float blendVelocity = dt*100.0f;
				mIsBlendEnded &= TBlendButtonGroup.BlendFloat(ref mBlendValues[0], mBlendValues[0], mTimer, blendVelocity);

				if (mBattleRecord != null)
				{
					// Records 0 to 7 go into slots 1 to 8, so mBlendValues needs at least nine
					// entries.
					for (int i = 0; i < 8; i++)
					{
						mIsBlendEnded &= TBlendButtonGroup.BlendFloat(ref mBlendValues[i+1], mBlendValues[i+1], mBattleRecord.GetRecord(i), blendVelocity);
					}
				}
			}
		}

		/// <summary>
		/// Sets every counter to its final value at once when the player skips the count-up.
		/// </summary>
		private void EndBlendValue()
		{
			mBlendValues[0] = mTimer;

			for (int i = 0; i < 8; i++)
			{
				mBlendValues[i+1] = mBattleRecord.GetRecord(i);
			}
		}
		#endregion Draw Code
	}
}
