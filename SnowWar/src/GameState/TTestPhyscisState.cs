/*
 * Builds a test scene for the Farseer-based physics world: a camera, one circle body steered with
 * the arrow keys and a row of five rectangles, the first of which has a collision handler
 * attached. OnEnter loads a font, builds the scene and marks the game started, in that order. Each
 * Update runs the base update and then reads the keyboard to set or stop the circle's velocity.
 * Drawing is left entirely to the base state.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Burst;
using Burst.Game;
using Burst.Graphics;
using Burst.Scene;

using SnowWar.Game;

namespace SnowWar.GameState
{
    class TTestPhyscisState : TGameState
    {
        TTargetCamera mCamera;

        SpriteFont mFont;

        TFarseerWorldManager mWorldManager;

        TFarseerWorldObject mWorldObject;

        /// <summary>
        /// ゲーム状態入り時の処理
        /// </summary>
        public override void OnEnter(TGameStateManager gameStateManager)
        {
            // The base entry runs first; IsGameStarted is set last, once resources and scene
            // exist.
            base.OnEnter(gameStateManager);
            LoadResources();
            SetupScene();
            IsGameStarted = true;
        }

        /// <summary>
        /// ゲーム状態出る時の処理
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
        }

        /// <summary>
        /// ゲームの更新
        /// </summary>
        /// <param name="dt">時間</param>
        public override void Update(float dt)
        {
            base.Update(dt);
            // Input is read after the base update on every frame.
            ProcessInput(dt);
        }

        /// <summary>
        /// ゲームを描画
        /// </summary>
        /// <param name="dt">時間</param>
        public override void Draw(float dt)
        {
            base.Draw(dt);
        }

        /// <summary>
        /// UIを描画
        /// </summary>
        /// <param name="dt">時間</param>
        public override void DrawInterface(float dt)
        {
            base.DrawInterface(dt);
        }

        /// <summary>
        /// リソースの読み込み
        /// </summary>
        void LoadResources()
        {
            TBaseGame baseGame = BaseGame;
            mFont = baseGame.ContentManager.Load<SpriteFont>("Arial");
        }

        /// <summary>
        /// シーンの作成
        /// </summary>
        void SetupScene()
        {
            TBaseGame baseGame = BaseGame;
            // The camera sits 20 up and 30 back, looking at a point just above the origin.
            mCamera = new TTargetCamera(new Vector3(0, 20, 30), new Vector3(0,0.5f,0));
            baseGame.SetCamera(mCamera);

            Viewport vp = baseGame.Viewport;
            // A 45-degree field of view at the viewport's aspect ratio.
            mCamera.SetFOV(MathHelper.PiOver4, vp.AspectRatio, TStatics.sNearPlaneDistance, TStatics.sFarPlaneDistance);


            mWorldManager = new TFarseerWorldManager(baseGame);

            // The circle is the only object the keyboard steers; the drag settings below damp its
            // motion and spin.
            mWorldObject = mWorldManager.CreateCircleWorldObject("Primitive/Sphere", 1.0f, 0.0f, 0.8f);
            mWorldObject.Body.RotationalDragCoefficient = 1.0f;
            mWorldObject.Body.QuadraticDragCoefficient = 1.0f;
            // Boxes are placed at x = 0, 3, 6, 9 and 12, all at y = 5.
            for (int i = 0; i < 5; i++)
            {
                TFarseerWorldObject worldObject = mWorldManager.CreateRectangleWorldObject("Primitive/Box", 0.0f);
                worldObject.SetPosition(i * 3.0f, 5.0f);
                // Only the first box gets the test handler.
                if (i == 0) { worldObject.Geom.OnCollision += OnCollisionTest; }
            }
        }

        /// <summary>
        /// 入力処理
        /// </summary>
        /// <param name="dt">時間[s]</param>
        void ProcessInput(float dt)
        {
            TInputManager inputManager = BaseGame.InputManager;
            ProcessKeyboardInput(inputManager, dt);
        }

        /// <summary>
        /// キーボードの入力処理
        /// </summary>
        /// <param name="inputManager">入力管理</param>
        /// <param name="dt">時間[s]</param>
        void ProcessKeyboardInput(TInputManager inputManager, float dt)
        {
            KeyboardState keyboardState = inputManager.CurrentKeyboardState;

            Vector2 moveVec = Vector2.Zero;
            // Left wins over Right and Up over Down when both are held; Up lowers Y.
            if (keyboardState.IsKeyDown(Keys.Left)) { moveVec.X -= 1.0f; }
            else if (keyboardState.IsKeyDown(Keys.Right)) { moveVec.X += 1.0f; }

            if (keyboardState.IsKeyDown(Keys.Up)) { moveVec.Y -= 1.0f; }
            else if (keyboardState.IsKeyDown(Keys.Down)) { moveVec.Y += 1.0f; }
            if (moveVec.LengthSquared() > 0)
            {
                // Normalising keeps diagonals at the same speed: (1, 1) becomes about (0.71,
                // 0.71), so each axis gets about 4.95 at speed 7.
                moveVec.Normalize();
                float speed = 7.0f;
                mWorldObject.SetVelocity(moveVec.X * speed, moveVec.Y * speed);
            }
            else
            {
                // With no arrow key held the circle is stopped every frame, so it does not coast.
                mWorldObject.StopMovement();
            }
        }

        bool OnCollisionTest(FarseerGames.FarseerPhysics.Collisions.Geom geom1, FarseerGames.FarseerPhysics.Collisions.Geom geom2,
            FarseerGames.FarseerPhysics.Collisions.ContactList contactList)
        {
            // Farseer treats a false return as cancelling the collision response for this contact.
            return false;
        }
    }
}
