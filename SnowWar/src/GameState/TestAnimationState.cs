/*
 * Provides an interactive viewer for avatar animation and rendering: it builds a fresh world with
 * one character whose scene node is hidden and whose shadow is fully transparent, plus a free
 * camera driven by the keyboard and the first gamepad. Both input handlers run every frame and
 * share the yaw, pitch and animation index, so the gamepad's rotation is applied after and on top
 * of the keyboard's. The keyboard also switches snow effects, pause, HDR and emissive rendering,
 * while the gamepad steps facial expression parts and can load the signed-in player's avatar. A
 * text overlay shows frame rate, animation, camera position and expression.
 */
#region 引用名前空間
using System.Text;   // for StringBuilder
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Burst.Game;
using Burst.Graphics;
using Burst.Scene;
using Burst.Avatar;
using SnowWar.Game;
#endregion

namespace SnowWar.GameState
{
    class TestAnimationState : TGameState
    {
        /// <summary>
        /// フォント。
        /// </summary>
        private SpriteFont mFont;

        /// <summary>
        /// カメラ。
        /// </summary>
        private TCamera mCamera;

        /// <summary>
        /// Radians, accumulated without limit; the keyboard adds dt per frame (1 radian per second)
        /// and the gamepad adds stick/10 per frame.
        /// </summary>
        private float mYaw;
        private float mPitch;

        private TGameWorld mGameWorld;
        private TCharacter mPlayer;
        private TAvatarEntity mAvatarEntity;

        /// <summary>
        /// Starts at 0 and is shared by both input paths; after any change it is wrapped into 0 to
        /// AnimationCount - 1.
        /// </summary>
        private int mAnimationIndex;
        /// <summary>
        /// Index into TSnowEffectorType, kept between None and TypeCount - 1 after any change.
        /// </summary>
        private int mSnowType;

        /// <summary>
        /// Edited only by the gamepad handler and written to the avatar entity every frame.
        /// </summary>
        private AvatarExpression mExpression;

        /// <summary>
        /// ゲームステートに入ったときに呼び出されます。
        /// </summary>
        public override void OnEnter(TGameStateManager gameStateManager)
        {
            base.OnEnter(gameStateManager);

            TBaseGame baseGame = base.BaseGame;
            ContentManager content = baseGame.Content;

            //----------------------------------------
            // フォントをロードする

            mFont = content.Load<SpriteFont>(@"Arial");

            //----------------------------------------
            // ゲームワールドを作成・設定

            mGameWorld = new TGameWorld(baseGame);
            mGameWorld.SetupScene();

            // キャラクターを作成

            mPlayer = mGameWorld.CreateCharacter(new Vector2(0.0f, 3.0f), 0, 0);
            mAvatarEntity = mPlayer.AvatarEntity;
            // Hides the character's scene node and makes its shadow billboard fully transparent.
            mPlayer.WorldObject.SceneNode.Visible = false;
            mPlayer.ShadowBillboard.mColor.W = 0.0f;

            //----------------------------------------
            // カメラを作成・設定

            mCamera = new TCamera();
            baseGame.SetCamera(mCamera);

            Viewport viewport = baseGame.Viewport;
            mCamera.SetFOV(MathHelper.PiOver4, viewport.AspectRatio, TStatics.sNearPlaneDistance, TStatics.sFarPlaneDistance);

            // Starts 7 units back on Z at height 2; yaw and pitch start at 0, so the first
            // rotation built in input handling is identity.
            mCamera.Position = new Vector3(0.0f, 2.0f, 7.0f);

            //----------------------------------------
            // 初期設定・全ステート共通

            // ゲーム開始フラグを設定
            base.IsGameStarted = true;

            //----------------------------------------

            return;
        }

        public override void OnExit()
        {
            base.OnExit();

            return;
        }

        /// <summary>
        /// ゲームステートを更新します。
        /// </summary>
        /// <param name="dt">前フレームからの経過時間。</param>
        public override void Update(float dt)
        {
            base.Update(dt);

            ProcessInput(dt);

            mGameWorld.Update(dt);

            return;
        }

        /// <summary>
        /// ゲームステートを描画します。
        /// </summary>
        /// <param name="dt">前フレームからの経過時間。</param>
        public override void Draw(float dt)
        {
            base.Draw(dt);

            mGameWorld.Draw(dt);

            return;
        }

        /// <summary>
        /// GUIを描画します。
        /// </summary>
        /// <param name="dt">前フレームからの経過時間。</param>
        public override void DrawInterface(float dt)
        {
            base.DrawInterface(dt);

            TBaseGame baseGame = base.BaseGame;
            SpriteBatch spriteBatch = baseGame.SpriteBatch;

            spriteBatch.Begin();

            // A zero dt would make 1/dt infinite, so the overlay is skipped for that frame; for
            // example, dt = 0.016 shows 62.5.
            if (dt != 0.0f)
            {
                StringBuilder lineBuilder = new StringBuilder();

                lineBuilder.Append("FPS: ");
                lineBuilder.Append(1.0f / dt);

                lineBuilder.Append("\nAnimation: ");
                // Casting the index shows the TAnimationState member name; an index with no
                // matching member prints as the number.
                lineBuilder.Append((TAnimationState)mAnimationIndex);

                lineBuilder.Append("\nCamera: ");
                lineBuilder.Append(baseGame.ActiveCamera.Position);

                lineBuilder.Append("\nEyeBrow: ");
                // Only the left parts are shown, because the gamepad sets left and right to the
                // same value.
                lineBuilder.Append(mExpression.LeftEyebrow.ToString());

                lineBuilder.Append("\nEye: ");
                lineBuilder.Append(mExpression.LeftEye.ToString());

                lineBuilder.Append("\nMouth: ");
                lineBuilder.Append(mExpression.Mouth.ToString());

                spriteBatch.DrawString(mFont, lineBuilder, new Vector2(10, 10), Color.Orange);
            }

            spriteBatch.End();

            return;
        }

        private void ProcessInput(float dt)
        {
            ProcessKeyboardInput(dt);
            ProcessGamepadInput(dt);

            return;
        }

        private void ProcessKeyboardInput(float dt)
        {
            TInputManager inputManager = base.BaseGame.InputManager;

            KeyboardState keyState = inputManager.CurrentKeyboardState;

            float r = dt;
            // Left/Right and Up/Down are exclusive pairs; when both keys of a pair are held, the
            // first one wins.
            if (keyState.IsKeyDown(Keys.Left))
            {
                mYaw += r;
            }
            else if (keyState.IsKeyDown(Keys.Right))
            {
                mYaw -= r;
            }

            if (keyState.IsKeyDown(Keys.Up))
            {
                mPitch += r;
            }
            else if (keyState.IsKeyDown(Keys.Down))
            {
                mPitch -= r;
            }

            // Rebuilt from the accumulated angles every frame, even with no key held.
            Quaternion quaternion = Quaternion.CreateFromYawPitchRoll(mYaw, mPitch, 0.0f);
            mCamera.Rotation = quaternion;

            // Each axis is -1, 0 or +1; opposite keys cancel, and a diagonal is longer than 1 (up
            // to √3).
            Vector3 move = Vector3.Zero;
            if (keyState.IsKeyDown(Keys.W))
            {
                move.Z -= 1.0f;
            }
            if (keyState.IsKeyDown(Keys.S))
            {
                move.Z += 1.0f;
            }
            if (keyState.IsKeyDown(Keys.A))
            {
                move.X -= 1.0f;
            }
            if (keyState.IsKeyDown(Keys.D))
            {
                move.X += 1.0f;
            }
            if (keyState.IsKeyDown(Keys.Q))
            {
                move.Y += 1.0f;
            }
            if (keyState.IsKeyDown(Keys.E))
            {
                move.Y -= 1.0f;
            }

            // Rotating by the camera orientation makes W move along where the camera faces rather
            // than along world -Z.
            Vector3.Transform(ref move, ref quaternion, out move);

            // Base speed is 10 units per second (move * dt * 10); Shift makes it 40.
            if (keyState.IsKeyDown(Keys.LeftShift))
            {
                move *= 4.0f;
            }

            if (move.LengthSquared() > 0.0f)
            {
                mCamera.Position += move * dt * 10.0f;
            }

            int animationIndex = mAnimationIndex;
            TAvatarAnimationController animationController = mAvatarEntity.AnimationController;

            if (inputManager.HasKeyPressed(Keys.PageUp))
            {
                mAnimationIndex--;
            }
            else if (inputManager.HasKeyPressed(Keys.PageDown))
            {
                mAnimationIndex++;
            }
            // Wraps once at either end, so with 5 animations -1 becomes 4 and 5 becomes 0, then
            // plays the new index; no change means no Play call.
            if (animationIndex != mAnimationIndex)
            {
                int maxIndex = animationController.AnimationCount - 1;
                if (mAnimationIndex < 0)
                {
                    mAnimationIndex = maxIndex;
                }
                else if (mAnimationIndex > maxIndex)
                {
                    mAnimationIndex = 0;
                }

                animationController.Play(mAnimationIndex);
            }

            if (inputManager.HasKeyPressed(Keys.T))
            {
                // T pauses or resumes through the base state flag.
                base.IsGamePaused = !base.IsGamePaused;
            }

            int snowType = mSnowType;

            if (inputManager.HasKeyPressed(Keys.Subtract))
            {
                mSnowType--;
            }
            else if (inputManager.HasKeyPressed(Keys.Add))
            {
                mSnowType++;
            }
            if (snowType != mSnowType)
            {
                // Stepping down past None jumps to the last type, and stepping up to TypeCount wraps to None.
                // TypeCount itself is never applied.
                if (mSnowType < (int)TSnowEffectorType.None)
                {
                    mSnowType = (int)TSnowEffectorType.TypeCount - 1;
                }
                else if (mSnowType >= (int)TSnowEffectorType.TypeCount)
                {
                    mSnowType = (int)TSnowEffectorType.None;
                }

                // Applied only when the index changed.
                mGameWorld.SnowEffector.SetSnowType((TSnowEffectorType)mSnowType);
            }

            TRenderManager renderManager = base.BaseGame.RenderManager;

            if (inputManager.HasKeyPressed(Keys.H))
            {
                // H and L toggle the renderer's HDR and emissive switches.
                renderManager.IsHDREnabled = !renderManager.IsHDREnabled;
            }

            if (inputManager.HasKeyPressed(Keys.L))
            {
                renderManager.IsEmissiveEnabled = !renderManager.IsEmissiveEnabled;
            }

            return;
        }

        private void ProcessGamepadInput(float dt)
        {
            TInputManager inputManager = base.BaseGame.InputManager;

            GamePadState padState = inputManager.GetGamePadState(0);

            // The right stick changes the angles per frame, not per second, so turning speed
            // depends on frame rate; full deflection moves 0.1 radians per frame.
            mYaw -= padState.ThumbSticks.Right.X / 10.0f;
            mPitch += padState.ThumbSticks.Right.Y / 10.0f;

            // Overwrites the rotation the keyboard handler set this frame, using the angles
            // updated by both handlers.
            Quaternion quaternion = Quaternion.CreateFromYawPitchRoll(mYaw, mPitch, 0.0f);
            mCamera.Rotation = quaternion;

            Vector3 move = Vector3.Zero;

            // Stick up (positive Y) maps to -Z, the same forward direction as the W key.
            move.Z -= padState.ThumbSticks.Left.Y;
            move.X += padState.ThumbSticks.Left.X;

            Vector3.Transform(ref move, ref quaternion, out move);

            // Holding B doubles the speed to 20 units per second; pressing it also steps the eye
            // value below.
            if (padState.IsButtonDown(Buttons.B))
            {
                move *= 2.0f;
            }

            if (move.LengthSquared() > 0.0f)
            {
                mCamera.Position += move * dt * 10.0f;
            }

            int animationIndex = mAnimationIndex;
            TAvatarAnimationController animationController = mAvatarEntity.AnimationController;

            if (inputManager.HasButtonPressed(Buttons.LeftShoulder))
            {
                mAnimationIndex--;
            }
            else if (inputManager.HasButtonPressed(Buttons.RightShoulder))
            {
                mAnimationIndex++;
            }

            // Uses the same wrap as the keyboard path, so either device can step past the ends.
            if (animationIndex != mAnimationIndex)
            {
                int maxIndex = animationController.AnimationCount - 1;

                if (mAnimationIndex < 0)
                {
                    mAnimationIndex = maxIndex;
                }
                else if (mAnimationIndex > maxIndex)
                {
                    mAnimationIndex = 0;
                }

                animationController.Play(mAnimationIndex);
            }

            int eyebrow = (int)mExpression.LeftEyebrow;

            if (inputManager.HasButtonPressed(Buttons.X))
            {
                eyebrow--;
            }
            else if (inputManager.HasButtonPressed(Buttons.Y))
            {
                eyebrow++;
            }
            // The eyebrow range is 0 to 4: X from 0 gives 4, and Y from 4 gives 0.
            eyebrow = WrapIndex(eyebrow, 0, 4);

            // Left and right are set to the same value.
            mExpression.LeftEyebrow = (AvatarEyebrow)eyebrow;
            mExpression.RightEyebrow = (AvatarEyebrow)eyebrow;

            int eye = (int)mExpression.LeftEye;

            if (inputManager.HasButtonPressed(Buttons.A))
            {
                eye--;
            }
            else if (inputManager.HasButtonPressed(Buttons.B))
            {
                eye++;
            }
            // Eye values run from 0 to 13 with the same wrap.
            eye = WrapIndex(eye, 0, 13);

            mExpression.LeftEye = (AvatarEye)eye;
            mExpression.RightEye = (AvatarEye)eye;

            int mouth = (int)mExpression.Mouth;

            if (inputManager.HasButtonPressed(Buttons.LeftTrigger))
            {
                mouth--;
            }
            else if (inputManager.HasButtonPressed(Buttons.RightTrigger))
            {
                mouth++;
            }
            // The mouth uses the same 0 to 13 range as the eye.
            mouth = WrapIndex(mouth, 0, 13);

            mExpression.Mouth = (AvatarMouth)mouth;

            // Assigned every frame, whether or not a button changed it.
            mAvatarEntity.Expression = mExpression;

            // Takes the avatar of the gamer signed in on controller one; with nobody signed in
            // there, the collection returns null and the avatar is kept.
            if (inputManager.HasButtonPressed(Buttons.Start) && SignedInGamer.SignedInGamers[PlayerIndex.One] != null)
            {
                mAvatarEntity.Description = SignedInGamer.SignedInGamers[PlayerIndex.One].Avatar;
            }

            return;
        }

        /// <summary>
        /// Not modular: any value below minIndex becomes maxIndex and any value above maxIndex
        /// becomes minIndex, e.g. WrapIndex(-3, 0, 4) gives 4; both bounds are inclusive.
        /// </summary>
        private int WrapIndex(int index, int minIndex, int maxIndex)
        {
            if (index < minIndex)
            {
                index = maxIndex;
            }
            else if (index > maxIndex)
            {
                index = minIndex;
            }

            return index;
        }
    }
}
