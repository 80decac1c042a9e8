using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Burst.Game
{
    public class TImageShower
    {
        enum TState
        {
            Hide,
            Entering,
            Normal,
            Leaving,
        }

        TState mState;

        /// <summary>
        /// 画像スキン
        /// </summary>
        Texture2D mSkin;

        /// <summary>
        /// 左上座標
        /// </summary>
        Vector2 mLeftTop;

        /// <summary>
        /// 入る時の開始左上座標
        /// </summary>
        Vector2 mStartLeftTop;
        /// <summary>
        /// 入る時の到達左上座標
        /// </summary>
        Vector2 mTargetLeftTop;

        /// <summary>
        /// 目標の左上座標と開始の左上座標の符号
        /// </summary>
        Vector2 mSign;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="skin">スキン</param>
        /// <param name="startLeftTop">入る時の開始左上座標</param>
        /// <param name="targetLeftTop">入る時の到達左上座標</param>
        public TImageShower(Texture2D skin, Vector2 startLeftTop, Vector2 targetLeftTop)
        {
            mSkin = skin;
            SetLeftTops(startLeftTop, targetLeftTop);
        }

        public void SetLeftTops(Vector2 startLeftTop, Vector2 targetLeftTop)
        {
            mStartLeftTop = startLeftTop;
            mTargetLeftTop = targetLeftTop;

            // These differences are overwritten straight away by the sign tests below; only -1, 0
            // or 1 remains.
            mSign.X = mTargetLeftTop.X - mStartLeftTop.X;
            mSign.Y = mTargetLeftTop.Y - mStartLeftTop.Y;
            if (mTargetLeftTop.X > mStartLeftTop.X) { mSign.X = 1.0f; }
            else if (mTargetLeftTop.X < mStartLeftTop.X) { mSign.X = -1.0f; }
            else { mSign.X = 0.0f; }

            if (mTargetLeftTop.Y > mStartLeftTop.Y) { mSign.Y = 1.0f; }
            else if (mTargetLeftTop.Y < mStartLeftTop.Y) { mSign.Y = -1.0f; }
            else { mSign.Y = 0.0f; }
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="dt">時間</param>
        public void Update(float dt, TInputManager inputManager)
        {
            if (mSkin == null) { return;  }

            switch (mState)
            {
                case TState.Hide:
                    break;
                case TState.Entering:
                    // Each frame moves the panel halfway toward the target, giving an ease-out.
                    mLeftTop = (mLeftTop + mTargetLeftTop) / 2.0f;
                    if (mSign.X > 0)
                    {
                        // The panel reaches Normal only on exact arrival or overshoot. Halving
                        // approaches the target asymptotically and relies on float rounding to
                        // reach it; with no move in X, Y decides.
                        if (mLeftTop.X >= mTargetLeftTop.X)
                        {
                            mState = TState.Normal;
                        }
                    }
                    else if (mSign.X < 0)
                    {
                        if (mLeftTop.X <= mTargetLeftTop.X)
                        {
                            mState = TState.Normal;
                        }
                    }
                    else if (mSign.Y > 0 ? mLeftTop.Y >= mTargetLeftTop.Y : mLeftTop.Y <= mTargetLeftTop.Y)
                    {
                        mState = TState.Normal;
                    }
                    break;
                case TState.Leaving:
                    // Leaving goes on in the entering direction, twice as far from the target each
                    // frame, an ease-in.
                    mLeftTop.X += mSign.X * MathHelper.Max(MathHelper.Distance(mLeftTop.X, mTargetLeftTop.X), 1.0f);
                    if (mSign.X > 0)
                    {
                        // The panel counts as gone once X reaches 1500 to the right, or the skin
                        // width plus 50 off the left edge.
                        if (mLeftTop.X >= 1500)
                        {
                            mState = TState.Hide;
                        }
                    }
                    else if (mSign.X < 0)
                    {
                        if (mLeftTop.X <= -mSkin.Width - 50)
                        {
                            mState = TState.Hide;
                        }
                    }
                    break;
                case TState.Normal:
                    ProcessInput(inputManager);
                    break;
            }
        }

        /// <summary>
        /// 入力処理
        /// </summary>
        void ProcessInput(TInputManager inputManager)
        {
            // Input source: when any gamepad is connected, the keyboard is ignored.
            if (inputManager.GetConnectedGamePadCount() > 0)
            {
                if (inputManager.HasButtonPressedForAll(Buttons.A) ||
                    inputManager.HasButtonPressedForAll(Buttons.B))
                {
                    Hide();
                }
            }
            else
            {
                if (inputManager.HasKeyPressed(Keys.Escape) ||
                    inputManager.HasKeyPressed(Keys.Enter))
                {
                    Hide();
                }
            }
        }

        /// <summary>
        /// 描画
        /// </summary>
        /// <param name="spriteBatch"></param>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (mSkin != null)
            {
                spriteBatch.Draw(mSkin, mLeftTop, Color.White);
            }
        }


        /// <summary>
        /// 表示
        /// </summary>
        public void Show()
        {
            mLeftTop = mStartLeftTop;
            mState = TState.Entering;
        }

        /// <summary>
        /// 非表示
        /// </summary>
        public void Hide()
        {
            mState = TState.Leaving;
        }

        /// <summary>
        /// アクティブかどうか
        /// </summary>
        /// <returns></returns>
        public bool IsActive()
        {
            return mState != TState.Hide;
        }

        /// <summary>
        /// スキン
        /// </summary>
        public Texture2D Skin
        {
            get { return mSkin; }
            set { mSkin = value; }
        }
    }
}
