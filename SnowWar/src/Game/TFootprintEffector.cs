/*
 * Draws fading footprints for one foot. Each instance owns its own billboard system, textured once
 * in the constructor with either a left or a right print. AddFootprint lays an upward-facing
 * billboard and starts a three-second timer for it. Update counts every timer down, fades the
 * print's alpha with the time left and deletes the billboard when its timer runs out. The timer
 * and billboard lists are parallel, so entry i of one always belongs to entry i of the other, and
 * both must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Burst;
using Burst.Game;
using Burst.Graphics;

namespace SnowWar.Game
{
    /// <summary>
    /// 足跡エフェクタ
    /// </summary>
    class TFootprintEffector
    {
        /// <summary>
        /// ベースゲームインスタンス
        /// </summary>
        TBaseGame mBaseGame;

        /// <summary>
        /// 足跡ビルボードマネージャ
        /// </summary>
        TBillboardSystem mBillboardSystem;

        /// <summary>
        /// ビルボードリスト
        /// </summary>
        List<TBillboard> mBillboards = new List<TBillboard>();

        /// <summary>
        /// 最大生存時間
        /// </summary>
        static float sMaxTimer = 3.0f;

        /// <summary>
        /// 生存時間
        /// </summary>
        List<float> mTimers = new List<float>();

        /// <summary>
        /// このエフェクタが左足のものかどうか
        /// </summary>
        bool mIsLeft;

        /// <summary>
        /// サイズ
        /// </summary>
        static Vector2 sSize = new Vector2(0.4f);

        /// <summary>
        /// 初期色
        /// </summary>
        static Vector4 sStartColor = new Vector4(0.2f, 0.2f, 0.35f, 1.0f);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="baseGame"></param>
        public TFootprintEffector(TBaseGame baseGame, bool isLeft)
        {
            mBaseGame = baseGame;
            mIsLeft = isLeft;
            // One billboard system per effector, because the texture is set on the whole system
            // and left and right prints differ.
            mBillboardSystem = new TBillboardSystem(baseGame.GraphicsDevice, baseGame.Content);
            if (mIsLeft)
            {
                mBillboardSystem.BillboardTexture = baseGame.Content.Load<Texture2D>("Texture/Particle/Footprint_L");
            }
            else
            {
                mBillboardSystem.BillboardTexture = baseGame.Content.Load<Texture2D>("Texture/Particle/Footprint_R");
            }
            // NormalAlign works with the per-billboard normal that AddFootprint writes into
            // mNormalAndRotation.
            mBillboardSystem.AlignMode = TAlignMode.NormalAlign;
            // Standard alpha blending, so the alpha that Update lowers makes the prints fade out.
            mBillboardSystem.SrcBlend = Blend.SourceAlpha;
            mBillboardSystem.DestBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// 描画
        /// </summary>
        /// <param name="view">ビュー行列</param>
        /// <param name="projection">プロジェクション行列</param>
        public void Draw(ref Matrix view, ref Matrix projection)
        {
            mBillboardSystem.Draw(ref view, ref projection);
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="dt">時間</param>
        public void Update(float dt)
        {
            int i = 0;
            while (i < mTimers.Count)
            {
                // Timers count down in seconds from sMaxTimer.
                mTimers[i] -= dt;
                if (mTimers[i] <= 0.0f)
                {
                    // ビルボードを削除
                    mTimers.RemoveAt(i);
                    // mBillboards has not shifted yet, so index i still names the expired print;
                    // both lists then lose the same index and stay aligned.
                    mBillboardSystem.RemoveBillboard(mBillboards[i]);
                    mBillboards.RemoveAt(i);
                }
                else
                {
                    // Alpha falls linearly with the time left, e.g. 1.5 s of 3.0 s gives 0.5; i
                    // advances only when nothing was removed at this index.
                    mBillboards[i].mColor.W = mTimers[i] / sMaxTimer;
                    ++i;
                }
            }
        }

        /// <summary>
        /// 足跡を追加
        /// </summary>
        /// <param name="position">位置</param>
        /// <param name="rotation">回転</param>
        public void AddFootprint(ref Vector3 position, float rotation)
        {
            TBillboard billboard = mBillboardSystem.AddBillboard(ref position, ref sSize);
            // The normal (0, 1, 0) points straight up; W carries the rotation passed by the
            // caller.
            billboard.mNormalAndRotation.X = 0.0f;
            billboard.mNormalAndRotation.Y = 1.0f;
            billboard.mNormalAndRotation.Z = 0.0f;
            billboard.mNormalAndRotation.W = rotation;
            // Every print starts at sStartColor; afterwards Update changes only its W.
            billboard.mColor = sStartColor;
            mBillboards.Add(billboard);
            // Added together with the billboard so the two lists keep matching indices.
            mTimers.Add(sMaxTimer);
        }
    }
}
