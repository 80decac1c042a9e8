/*
 * Runs a model-viewer game state. On entry it loads a font, installs a free-fly camera and an
 * empty scene node, then shows the first test mesh. Each update reads keyboard and then gamepad
 * input, and both write the shared yaw, pitch and camera position. The keyboard pass also cycles
 * the displayed mesh and toggles pause, HDR and emissive rendering, while the HUD draws a
 * frame-rate readout. OnEnter must run before Update, since the input handlers use the camera and
 * scene node it creates.
 */
using System;
using Burst.Scene;
using Burst.Graphics;
using Burst.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SnowWar.Game;

namespace SnowWar.GameState
{
	/// <summary>
	/// 演示模型设置
	/// </summary>
	class TTestModelState : TGameState
	{
		#region 演示模型设置

		/// <summary>
		/// Meshes chosen by mMeshIndex; index 4 (Length - 3) and the last index, 6, also get every
		/// light mesh below attached.
		/// </summary>
		static string[] sMeshFileID = new string[] {
			 "Model/Test/Arcade_barrel",
			 "Model/Test/Arcade_chair", 
			 "Model/Test/Arcade_crate", 
			 "Model/Test/Arcade_house", 
			 "Model/Test/Arcade_Lamp", 
			 "Model/Test/Arcade_Snowman", 
			 "Model/Test/Arcade_Tree" };

		static string[] sLightMeshFileID = new string[] {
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
			"Model/WhiteLight2",
			"Model/HouseGroup" };

		#endregion

		#region 成员变量

		private SpriteFont mFont;
		private TCamera mCamera;
		/// <summary>
		/// Accumulated camera angles in radians, shared by the keyboard and gamepad handlers and
		/// rebuilt into a quaternion on each pass.
		/// </summary>
		private float mYaw;
		private float mPitch;

		private TSceneNode mSceneNode;
		private int mMeshIndex;

		#endregion

		public override void OnEnter(
			TGameStateManager gameStateManager)
		{
			base.OnEnter(gameStateManager);

			TBaseGame baseGame = BaseGame;

			mFont = baseGame.Content.Load<SpriteFont>("Arial");

			mCamera = new TCamera();
			baseGame.SetCamera(mCamera);

			Viewport viewport = baseGame.Viewport;
			// 45-degree vertical field of view using the viewport's aspect ratio.
			mCamera.SetFOV(
				(float)Math.PI / 4.0f,
				viewport.AspectRatio,
				SnowWar.Game.TStatics.sNearPlaneDistance,
				SnowWar.Game.TStatics.sFarPlaneDistance);
			mCamera.Position = new Vector3(0, 2, 3);

			// A single node holds every displayed entity; SetMesh replaces its contents.
			mSceneNode = baseGame.SceneManager.CreateSceneNode("");
			SetMesh(0);

			baseGame.RenderManager.IsEmissiveEnabled = true;
			TRenderManager.sClearColor = Color.Black;

			IsGameStarted = true;
 		}

		/// <summary>
		/// Clears the node and adds the mesh at index, plus the lights for indexes 4 and 6, each
		/// with the scene effect and dark-gray specular. The index must lie in 0..6, which the
		/// caller's wrap-around keeps.
		/// </summary>
		private void SetMesh(int index)
		{
			TBaseGame baseGame = BaseGame;

			TMeshEntity meshEntity = new TMeshEntity(
				baseGame.ContentManager.Load<Model>(sMeshFileID[index]));
			meshEntity.SetMaterial(baseGame.MaterialManager,
				sMeshFileID[index], "Effect/SnowWarScene");

			mSceneNode.ClearEntities();
			mSceneNode.AddEntity(meshEntity);
			meshEntity.GetMaterial(0).SpecularColor = Color.DarkGray;

			// 附加灯光效果
			if (index == sMeshFileID.Length - 1 ||
				index == sMeshFileID.Length - 3)
			{
				for (int i = 0; i < sLightMeshFileID.Length; i++)
				{
					meshEntity = new TMeshEntity(
						baseGame.ContentManager.Load<Model>(sLightMeshFileID[i]));
					meshEntity.SetMaterial(baseGame.MaterialManager,
						sLightMeshFileID[i], "Effect/SnowWarScene");
					meshEntity.GetMaterial(0).SpecularColor = Color.DarkGray;
					mSceneNode.AddEntity(meshEntity);
				}
			}
		}

		public override void OnExit()
		{
			base.OnExit();
 		}

		public override void Update(float dt)
		{
			base.Update(dt);
			ProcessInput(dt);
		}

		public override void Draw(float dt)
		{
			base.Draw(dt);
		}

		public override void DrawInterface(float dt)
		{
			base.DrawInterface(dt);

			TBaseGame baseGame = BaseGame;
			SpriteBatch spriteBatch = baseGame.SpriteBatch;
			spriteBatch.Begin();

			// Skipped when dt is zero, where 1/dt would be infinite; a dt of 0.02 shows 50.
			if (dt != 0.0f)
			{
				System.Text.StringBuilder buffer =
					new System.Text.StringBuilder();
				buffer.Append("FPS: ");
				buffer.Append(1.0f / dt);
				spriteBatch.DrawString(
					mFont,
					buffer,
					new Vector2(10, 10),
					Color.Orange);
			}

			spriteBatch.End();
		}

        private void ProcessInput(float dt)
        {
            ProcessKeyboardInput(dt);
            ProcessGamepadInput(dt);
        }

		private void ProcessKeyboardInput(float dt)
		{
			TInputManager inputManager = BaseGame.InputManager;
			KeyboardState keyboardState = inputManager.CurrentKeyboardState;

			// Angles change by dt radians per update while a key is held, one radian per second;
			// Left wins over Right and Up over Down.
			float scale = dt;
			if (keyboardState.IsKeyDown(Keys.Left))
                mYaw += scale;
			else if (keyboardState.IsKeyDown(Keys.Right))
                mYaw -= scale;
			if (keyboardState.IsKeyDown(Keys.Up))
                mPitch += scale;
			else if (keyboardState.IsKeyDown(Keys.Down))
                mPitch -= scale;
			Quaternion rotation = Quaternion.CreateFromYawPitchRoll(mYaw, mPitch, 0);
			mCamera.Rotation = rotation;

			Vector3 position = Vector3.Zero;
			if (keyboardState.IsKeyDown(Keys.W))
				position.Z -= 1;
			if (keyboardState.IsKeyDown(Keys.S))
				position.Z += 1;
			if (keyboardState.IsKeyDown(Keys.A))
				position.X -= 1;
			if (keyboardState.IsKeyDown(Keys.D))
				position.X += 1;
            if (keyboardState.IsKeyDown(Keys.Q))
                position.Y += 1;
            if (keyboardState.IsKeyDown(Keys.E))
                position.Y -= 1;
			// Turns the local direction into world space so W moves along the camera's view;
			// diagonal keys are not normalized, so W+D has length √2.
			Vector3.Transform(ref position, ref rotation, out position);

            // Speed is 10 units per second, or 40 with Shift held.
            if (keyboardState.IsKeyDown(Keys.LeftShift))
                position = position * 4;
            if (position.LengthSquared() > 0)
                mCamera.Position += position * dt * 10;

			if (inputManager.HasKeyPressed(Keys.T))
				IsGamePaused = !IsGamePaused;

			// PageUp at 0 gives -1, which resets to 6; PageDown at 6 gives 7, which resets to 0.
			if (inputManager.HasKeyPressed(Keys.PageUp))
				mMeshIndex--;
			if (inputManager.HasKeyPressed(Keys.PageDown))
				mMeshIndex++;
			int last = sMeshFileID.Length - 1;
			if (mMeshIndex > last)
				mMeshIndex = 0;
			else if (mMeshIndex < 0)
				mMeshIndex = last;
			// Runs on every keyboard pass, so the node's entities are cleared and rebuilt each
			// update, not only when the index changes.
			SetMesh(mMeshIndex);

			TRenderManager renderManager = BaseGame.RenderManager;
			if (inputManager.HasKeyPressed(Keys.H))
				renderManager.IsHDREnabled = !renderManager.IsHDREnabled;
			if (inputManager.HasKeyPressed(Keys.L))
				renderManager.IsEmissiveEnabled = !renderManager.IsEmissiveEnabled;
		}

		private void ProcessGamepadInput(float dt)
		{
			TInputManager inputManager = BaseGame.InputManager;
			GamePadState gamePadState = inputManager.GetGamePadState(0);

			// Not scaled by dt: full right-stick deflection turns 0.1 radian per update, and
			// pushing right lowers yaw like the Right key.
			mYaw -= gamePadState.ThumbSticks.Right.X / 10;
			mPitch += gamePadState.ThumbSticks.Right.Y / 10;
			Quaternion rotation = Quaternion.CreateFromYawPitchRoll(mYaw, mPitch, 0);
			mCamera.Rotation = rotation;

			Vector3 position = Vector3.Zero;
			position.Z -= gamePadState.ThumbSticks.Left.Y;
			position.X += gamePadState.ThumbSticks.Left.X;
			// LeftTrigger takes precedence when both triggers are held.
			if (inputManager.IsButtonDownForAll(Buttons.LeftTrigger))
				position.Y -= 1;
			else if (inputManager.IsButtonDownForAll(Buttons.RightTrigger))
				position.Y += 1;
			Vector3.Transform(ref position, ref rotation, out position);

			// B doubles movement to 20 units per second at full deflection.
			if (gamePadState.IsButtonDown(Buttons.B))
				position = position * 2;
			if (position.LengthSquared() > 0)
				mCamera.Position += position * dt * 10;
		}
	}
}
