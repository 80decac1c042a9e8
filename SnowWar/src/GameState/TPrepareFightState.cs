/*
 * Runs the entrance sequence before a match: it places every occupied avatar slot on one of two
 * team lines at opposite Z, then pans the camera target along Z until the camera passes the
 * mirrored start point or a player presses Enter or Start. OnEnter must run first, since it loads
 * the textures and builds the camera and characters, creating a new world only when none was
 * passed in. Each Update handles input, updates the world, moves the camera and then checks the
 * end flag; once the flag is set, the same world is passed to TVersusState.
 */
#region 引用名前空間
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Burst.Audio;
using Burst.Game;
using Burst.Graphics;
using Burst.Scene;
using Burst.GUI;
using Burst.Avatar;
using SnowWar.Game;
#endregion

namespace SnowWar.GameState
{
    /// <summary>
    /// 入場パフォーマンスを表示する。
    /// </summary>
    /// <remarks>
    /// 全てのアバターのスタート地点 / チームが表示されて、撮影終了。
    /// 対戦開始ステートへ。
    /// </remarks>

    class TPrepareFightState : TGameState
    {
        /// <summary>
        /// Start of the pan; its Z mirrored (-10.70) is also the point where the sequence ends by
        /// itself.
        /// </summary>
        private static Vector3 sCameraStartPosition = new Vector3(6.05f, 2.00f, 10.70f);

        //----------------------------------------------------------
        // メンバ変数
        //----------------------------------------------------------

        private SpriteFont mFont;
        private Texture2D mSkin;
        private Texture2D mInGameSkin;
        private Texture2D mItemSkin;

        private TGameWorld mGameWorld;
        private TTargetCamera mCamera;
        /// <summary>
        /// Value pushed to the camera's TargetPosition each frame; the end test reads
        /// mCamera.Position, not this field.
        /// </summary>
        private Vector3 mCameraPosition;

        /// <summary>
        /// Set by either skip input or the camera reaching its end point, and read only by
        /// CheckGameEnd.
        /// </summary>
        private bool mIsTransitionEnded;

        //----------------------------------------------------------
        // コンストラクタ
        //----------------------------------------------------------

        public TPrepareFightState()
        {
        }

        /// <summary>
        /// TPrepareFightState クラスの新しいインスタンスを初期化します。
        /// </summary>
        public TPrepareFightState(TGameWorld gameWorld)
        {
            // A world handed over by the previous state keeps its scene; the parameterless
            // constructor leaves this null, so OnEnter resets and SetupScene builds a new world.
            mGameWorld = gameWorld;

            return;
        }

        //----------------------------------------------------------
        // TGameState
        //----------------------------------------------------------

        /// <summary>
        /// ゲームステートに入ったときに呼び出されます。
        /// </summary>
        public override void OnEnter(TGameStateManager gameStateManager)
        {
            base.OnEnter(gameStateManager);

            // Resetting only when no world was supplied keeps a handed-over world and its
            // resources intact.
            if (mGameWorld == null)
            {
                base.ResetWorldAndUnloadResources();
            }

            LoadResources();

            SetupScene();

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
        /// <param name="dt">経過時間（秒）</param>
        public override void Update(float dt)
        {
            base.Update(dt);

            // While the system Guide is open the sequence freezes: no input, world update, camera
            // move or end check runs, though the base update still does.
            if (Guide.IsVisible)
            {
                return;
            }

            ProcessInput(dt);

            mGameWorld.Update(dt);

            UpdateCamera(dt);

            CheckGameEnd();

            return;
        }

        /// <summary>
        /// ゲームステートを描画します。
        /// </summary>
        /// <param name="dt">経過時間（秒）</param>
        public override void Draw(float dt)
        {
            base.Draw(dt);

            mGameWorld.Draw(dt);

            return;
        }

        public override void DrawInterface(float dt)
        {
            base.DrawInterface(dt);

            SpriteBatch spriteBatch = base.BaseGame.SpriteBatch;

            spriteBatch.Begin();

            Vector2 buttonPosition = new Vector2(800.0f, 600.0f);
            // Labels the Start button as Skip, matching the button read in ProcessGamepadInput.
            TGUIHelper.DrawButtonInstruction(spriteBatch, mSkin, mFont, ref buttonPosition, TRects.TButtonRectType.Start, "Skip");

            spriteBatch.Draw(mSkin, new Vector2(128.0f, 590.0f), TRects.sRect[(int)TRects.TRectType.Logo], Color.White);

            spriteBatch.End();

            return;
        }

        //----------------------------------------------------------
        // メソッド
        //----------------------------------------------------------

        /// <summary>
        /// リソースを読み込みます。
        /// </summary>
        private void LoadResources()
        {
            TBaseGame baseGame = base.BaseGame;
            ContentManager content = baseGame.Content;

            mFont = content.Load<SpriteFont>(@"Arial");
            mSkin = content.Load<Texture2D>(@"Texture/AvatarSnowWar_GUI_export");
            mInGameSkin = content.Load<Texture2D>(@"Texture/AvatarSnowWar_inGame_export");
            mItemSkin = content.Load<Texture2D>(@"Texture/ASW_icons_export");

            return;
        }

        /// <summary>
        /// シーンを設定します。
        /// </summary>
        private void SetupScene()
        {
            TBaseGame baseGame = base.BaseGame;

            // ターゲットカメラを作成・設定
            mCamera = new TTargetCamera(sCameraStartPosition, new Vector3(0.0f, 2.0f, 0.0f));
            baseGame.SetCamera(mCamera);
            // The tracked position starts where the camera does, so the first UpdateCamera step
            // continues from the start point.
            mCameraPosition = sCameraStartPosition;
            mCamera.PositionBlendRatio = 0.5f;

            Viewport viewport = baseGame.Viewport;
            mCamera.SetFOV(MathHelper.PiOver4, viewport.AspectRatio, TStatics.sNearPlaneDistance, TStatics.sFarPlaneDistance);

            //----------------------------------------
            // ゲームワールドを作成・設定

            if (mGameWorld == null)
            {
                mGameWorld = new TGameWorld(baseGame);
                mGameWorld.SetupScene();
            }

            // A reused world may still hold characters from an earlier round, so they are cleared
            // before new ones are placed.
            mGameWorld.RemoveAllCharacters();

            // 各チームのキャラクターを作成する

            int teamACount = 0;
            int teamBCount = 0;
            TStatics.GetTeamCounts(ref teamACount, ref teamBCount);

            float x = 0.0f;
            // x is the same for everyone; z is the length along Z that each team's line is spread
            // over.
            float z = 4.0f;

            for (int i = 0; i < TStatics.sAvatarEntities.Length; i++)
            {
                // Empty slots get no character, and sTeams is not read for them.
                if (TStatics.sAvatarEntities[i] == null)
                {
                    continue;
                }

                TCharacter character = null;
                // Team 0 is placed on positive Z; any other team value goes to the mirrored
                // negative side.
                if (TStatics.sTeams[i] == 0)
                {
                    // With teamACount = 2, deltaZ is 2, so TeamAIndex 0 gives Z = 2 and 1 gives Z
                    // = 4; the +2 keeps the first character 2 units from the middle.
                    float deltaZ = z / (float)teamACount;
                    Vector2 position = new Vector2(x, deltaZ * (float)mGameWorld.TeamAIndex + 2.0f);

                    character = mGameWorld.CreateCharacter(position, TStatics.sTeams[i], i, TStatics.sAvatarEntities[i]);
                }
                else
                {
                    float deltaZ = z / (float)teamBCount;
                    Vector2 position = new Vector2(x, deltaZ * (float)mGameWorld.TeamBIndex + 2.0f);
                    // Flipping Y puts team B on the opposite side, e.g. at Z = -2 and -4.
                    position.Y = -position.Y;

                    character = mGameWorld.CreateCharacter(position, TStatics.sTeams[i], i, TStatics.sAvatarEntities[i]);
                }

                // All characters get the same yaw of -π/2 regardless of team.
                character.SetYaw(-MathHelper.PiOver2);
            }

            // Called once, after every character is placed.
            mGameWorld.OnGetReady();

            return;
        }

        /// <summary>
        /// 入力を処理します。
        /// </summary>
        private void ProcessInput(float dt)
        {
            TInputManager inputManager = base.BaseGame.InputManager;

            ProcessKeyboardInput(inputManager, dt);
            ProcessGamepadInput(inputManager, dt);

            return;
        }

        /// <summary>
        /// キーボードの入力を処理します。
        /// </summary>
        private void ProcessKeyboardInput(TInputManager inputManager, float dt)
        {
            //----------------------------------------
            // スキップには Enter キーを使用する

            if (inputManager.HasKeyPressed(Keys.Enter))
            {
                mIsTransitionEnded = true;
            }

            return;
        }

        /// <summary>
        /// ゲームパッドの入力を処理します。
        /// </summary>
        private void ProcessGamepadInput(TInputManager inputManager, float dt)
        {
            //----------------------------------------
            // スキップには Start ボタンを使用する

            if (inputManager.HasButtonPressedForAll(Buttons.Start))
            {
                // Start on any pad skips, not just on one controller.
                mIsTransitionEnded = true;
            }

            return;
        }

        /// <summary>
        /// カメラを更新します。
        /// </summary>
        private void UpdateCamera(float dt)
        {
            // At 1.3 units per second, going from Z 10.70 past -10.70 covers 21.4 units, about
            // 16.5 seconds for the target.
            float dz = dt * 1.3f;
            mCameraPosition.Z -= dz;
            mCamera.TargetPosition = mCameraPosition;

            // Compares the camera's own Position, not mCameraPosition, against the mirrored start
            // Z.
            if (mCamera.Position.Z < -sCameraStartPosition.Z)
            {
                mIsTransitionEnded = true;
            }

            return;
        }

        /// <summary>
        /// ゲームの終了を確認します。
        /// </summary>
        private void CheckGameEnd()
        {
            // No switch happens while the game is exiting or has exited; the new state receives
            // this same world, so the placed characters carry into the match.
            if ((!base.IsGameExiting) && (!base.IsGameExited))
            {
                if (mIsTransitionEnded == true)
                {
                    base.SetActiveGameState(new TVersusState(mGameWorld));
                }
            }

            return;
        }
    }
}
