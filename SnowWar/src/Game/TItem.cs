/*
 * Models one pickup dropped into the world and, once it is picked up, the timed effect it gives
 * its holder. While unclaimed, Update lets it fall to rest, sizes its ground shadow by height,
 * expires it after ten seconds with a blink in the last two, and tests for a touching, non-frozen
 * character of the target team. A pickup goes through Consume, which in a network game only the
 * host runs and broadcasts, and then Equip, which applies an effect by type. Enhancement and skill
 * effects are toggles on mItemFlag, so UnEquip calls the same function to reverse them; food and
 * score effects run through UpdateEffect.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using Burst;
using Burst.Graphics;

namespace SnowWar.Game
{
    /// <summary>
    /// アイテム
    /// </summary>
    class TItem
    {
        /// <summary>
        /// Used to reach the game world for characters, particle billboards and networking.
        /// </summary>
        TItemManager mItemManager;

        /// <summary>
        /// 道具のID
        /// </summary>
        int mItemID;

        /// <summary>
        /// 道具の位置
        /// </summary>
        Vector3 mPosition;

        /// <summary>
        /// アイテムインジケータ
        /// </summary>
        TBillboard mItemBillboard;

        /// <summary>
        /// 拾われたかどうか
        /// </summary>
        bool mIsConsumed;

        /// <summary>
        /// 鉛直方向速度
        /// </summary>
        float mVerticalSpeed;

        /// <summary>
        /// 効果を適用するキャラクターのチームID
        /// </summary>
        int mTargetTeamID;

        /// <summary>
        /// アイテムの道具のタイプ
        /// </summary>
        TItemType mItemType;

        /// <summary>
        /// サブタイプ
        /// </summary>
        int mSubType;

        /// <summary>
        /// 道具の効果時間
        /// </summary>
        float mEffectLife;

        /// <summary>
        /// 拾われた道具の汎用フラグ
        /// </summary>
        bool mItemFlag;

        /// <summary>
        /// 効果を適用する時間間隔
        /// </summary>
        static float sEffectInterval = 1.0f;

        /// <summary>
        /// 効果が切れるまでの時間
        /// </summary>
        static float sMaxEffectLife = 15.0f;

        /// <summary>
        /// パワーアップ系道具の効果が切れるまでの時間
        /// </summary>
        static float sMaxEnhancementEffectLife = 30.0f;

        /// <summary>
        /// 効果の適用タイマー
        /// </summary>
        float mEffectTimer;

        /// <summary>
        /// パワーアップ道具のEquip関数
        /// </summary>
        delegate void TEquipFunction(TItem item, TCharacter character);

        /// <summary>
        /// 道具のEquip関数リスト
        /// </summary>
        static TEquipFunction[] sEnhancementEquipFunctions =
            {
                PowerUp,
                MoveSpeed,
                MakeSnowBallSpeed,
                GatherPowerSpeed,
                SnowBallCount
            };

        /// <summary>
        /// 道具の影
        /// </summary>
        TBillboard mShadow;

        /// <summary>
        /// 道具の影の大きさ
        /// </summary>
        static Vector2 sShadowSize = new Vector2(2.0f);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="itemManager">アイテムマネージャインスタンス</param>
        /// <param name="itemID">道具のID</param>
        /// <param name="position">道具の位置</param>
        /// <param name="itemBillboard">道具表現用のビルボード</param>
        /// <param name="targetTeamID">効果を適用するキャラクターのチームID</param>
        /// <param name="itemType">道具のタイプ</param>
        /// <param name="subType">道具のサブタイプ</param>
        public TItem(TItemManager itemManager,
            int itemID,
            Vector3 position,
            TBillboard itemBillboard,
            int targetTeamID,
            TItemType itemType,
            int subType)
        {
            // Ten seconds before an unclaimed item expires; Update consumes it once this drops
            // below zero.
            mLife = 10.0f;
            mItemManager = itemManager;
            mItemID = itemID;
            mPosition = position;
            mItemType = itemType;
            mSubType = subType;
            mTargetTeamID = targetTeamID;
            mItemBillboard = itemBillboard;
            // The shadow lives in the shared shadow billboard system and leaves it only through
            // OnRemove.
            mShadow = itemManager.GameWorld.ParticleEffectManager
                .GetBillboardSystem(TBillboardType.Shadow).AddBillboard(ref mPosition, ref sShadowSize);
            // Setting the normal's Y to 1 makes the shadow face up from the ground.
            mShadow.mNormalAndRotation.Y = 1.0f;
        }


        /// <summary>
        /// 道具の残り時間
        /// </summary>
        float mLife;

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="dt">時間</param>
        public void Update(float dt)
        {
            // A consumed item does nothing here; its held effect runs through UpdateEffect
            // instead.
            if (!mIsConsumed)
            {
                // The item falls only while above sItemRadius, its resting height; once there, its
                // height, billboard and shadow stop changing.
                if (mPosition.Y > TStatics.sItemRadius)
                {
                    // 重力を適用
                    mVerticalSpeed += TStatics.sGravity * dt;
                    mPosition.Y += mVerticalSpeed * dt;
                    // Clamping sets the item exactly at resting height, which also ends the fall
                    // next frame because the test above is strict.
                    if (mPosition.Y < TStatics.sItemRadius)
                    {
                        mPosition.Y = TStatics.sItemRadius;
                    }
                    // Only the billboard's height follows the item here; its X and Z are not
                    // touched.
                    mItemBillboard.mPosition.Y = mPosition.Y;
                    UpdateShadow();

                }

                mLife -= dt;
                if (mLife < 0.0f)
                {
                    // Expiry uses the same Consume as a pickup, so the shadow is removed and
                    // updates stop, but nothing is equipped.
                    Consume();
                }
                else if (mLife < 2.0f)
                {
                    // |sin(10 * life)| repeats every pi/10, about 0.31 s, giving roughly six
                    // blinks in the last two seconds; e.g. life 1.5 gives |sin 15|, about 0.65.
                    float alpha = Math.Abs((float)Math.Sin(mLife * 10.0f));
                    mItemBillboard.mColor.W = alpha;
                }
                // Runs every frame while unclaimed, even mid-fall; the height test in the
                // collision check keeps a high item from being caught.
                UpdateCollisionWithPlayers();
            }
        }

        /// <summary>
        /// 影の更新
        /// </summary>
        void UpdateShadow()
        {
            mShadow.mPosition.X = mPosition.X;
            mShadow.mPosition.Z = mPosition.Z;

            // The shadow stays at a fixed height whatever the item's height.
            mShadow.mPosition.Y = TStatics.sShadowHeight;
            // The shadow shrinks and fades with height: at 0.5, near is 0.25 and far 0.75, giving
            // a 1.5 by 1.5 shadow at 0.75 of the alpha factor; from height 2 up, size and alpha
            // are 0.
            float nearDistance = Math.Min(mPosition.Y / 2.0f, 1.0f);
            float farDistance = 1.0f - nearDistance;
            mShadow.mColor.W = farDistance * TStatics.sShadowAlphaFactor;
            mShadow.mSize.X = sShadowSize.X * farDistance;
            mShadow.mSize.Y = sShadowSize.Y * farDistance;
        }

        /// <summary>
        /// 道具が拾われた時の処理
        /// </summary>
        public void Consume()
        {
            // The flag makes expiry, pickup or repeated calls run OnRemove only once.
            if (!mIsConsumed)
            {
                mIsConsumed = true;
                OnRemove();
            }
        }

        /// <summary>
        /// 消えた時の処理
        /// </summary>
        public void OnRemove()
        {
            if (mShadow != null)
            {
                mItemManager.GameWorld.ParticleEffectManager
                .GetBillboardSystem(TBillboardType.Shadow).RemoveBillboard(mShadow);
                // Nulling the reference turns any later call into a no-op.
                mShadow = null;
            }
        }
        /// <summary>
        /// キャラクターが拾う
        /// </summary>
        /// <param name="character">キャラクター</param>
        public void Consume(TCharacter character)
        {
            TGameWorld gameWorld = mItemManager.GameWorld;
            // In a network game only the host applies the pickup and broadcasts it; other clients
            // do nothing here and apply it when the broadcast arrives.
            if (gameWorld.IsNetworkGame)
            {
                if (gameWorld.IsHost)
                {
                    ProcessGetItem(character);
                    // The broadcast carries the picker's gamer ID and this item's ID so receivers
                    // can find both.
                    gameWorld.NetworkGameMessageHandler.BroadcastGetItem(character.GamerID, mItemID);
                }
            }
            else
            {
                // Offline games apply the pickup at once.
                ProcessGetItem(character);
            }
        }

        /// <summary>
        /// Itemゲットの処理の記述
        /// </summary>
        /// <param name="character"></param>
        public void ProcessGetItem(TCharacter character)
        {
            // 道具が拾われる
            Consume();

            // 拾った道具を装備する
            Equip(character);
        }
        /// <summary>
        /// 装備する
        /// </summary>
        /// <param name="character">キャラクター</param>
        public void Equip(TCharacter character)
        {
            // Enhancements last 30 s and every other type 15 s; UpdateEffect counts this down but
            // does not end the effect itself.
            mEffectLife = (mItemType == TItemType.Enhancement) ? sMaxEnhancementEffectLife : sMaxEffectLife;

            if (mItemType == TItemType.Enhancement)
            {
                // mSubType indexes the five-entry table, so it must be 0 to 4; mItemFlag is still
                // false here, so the call adds the bonus.
                sEnhancementEquipFunctions[mSubType](this, character);
                // Enhancement subtypes map directly onto TEventMessageType values.
                character.AddEventMessage((TEventMessageType)mSubType);
                TAudioHelper.PlayCue3D(TAudioHelper.TCue3DType.GetEnhancement, ref mPosition);
            }
            else if (mItemType == TItemType.Skill)
            {
                SetBulletType(this, character);
                // Skill subtypes map to the TEventMessageType value six places past their own
                // number.
                character.AddEventMessage((TEventMessageType)mSubType + 6);
                TAudioHelper.PlayCue3D(TAudioHelper.TCue3DType.GetSkill, ref mPosition);
            }

            else if (mItemType == TItemType.Food)
            {
                character.AddEventMessage(TEventMessageType.Delicious);
                // Food subtype 0 plays the drink cue, and any other subtype plays the eat cue.
                if (mSubType == 0)
                {
                    TAudioHelper.PlayCue3D(TAudioHelper.TCue3DType.Drink, ref mPosition);
                }
                else
                {
                    TAudioHelper.PlayCue3D(TAudioHelper.TCue3DType.Eat, ref mPosition);
                }
            }
            else if (mItemType == TItemType.Score)
            {
                character.AddEventMessage(TEventMessageType.Surprise);
                TAudioHelper.PlayCue3D(TAudioHelper.TCue3DType.GetPresent, ref mPosition);
            }

            // Skill items fill the character's single SkillItem slot; every other type, food and
            // score included, goes through AddItem.
            if (mItemType == TItemType.Skill)
            {
                character.SkillItem = this;
            }
            else
            {
                character.AddItem(this);
            }
        }

        /// <summary>
        /// 解除
        /// </summary>
        /// <param name="character">キャラクター</param>
        public void UnEquip(TCharacter character)
        {
            // Calls the same toggle as Equip; mItemFlag is true after equipping, so this subtracts
            // the bonus or restores Normal bullets. Food and score items have nothing to reverse.
            if (mItemType == TItemType.Enhancement)
            {
                sEnhancementEquipFunctions[mSubType](this, character);
            }
            else if (mItemType == TItemType.Skill)
            {
                SetBulletType(this, character);
            }
        }

        /// <summary>
        /// キャラクターと衝突してるかどうかチェック
        /// </summary>
        void UpdateCollisionWithPlayers()
        {
            TGameWorld gameWorld = mItemManager.GameWorld;

            // Only characters of the target team can pick the item up.
            int characterCount = gameWorld.GetCharacterCount(mTargetTeamID);
            // This holds the squared sum of radii, so the distance test can avoid a square root.
            float totalRadiusSquared = TStatics.sItemRadius + TStatics.sCharacterRadius;
            // E.g. radii summing to 1.5 give 2.25, so a horizontal gap of 1.4 (1.96 squared)
            // counts as touching.
            totalRadiusSquared *= totalRadiusSquared;
            for (int i = 0; i < characterCount; ++i)
            {
                TCharacter character = gameWorld.GetCharacter(mTargetTeamID, i);
                // Frozen characters cannot pick items up.
                if (character.State != TCharacterState.Freezed)
                {
                    Vector3 position = character.WorldObject.Position;

                    Vector3 diff = position - mPosition;
                    // Height is zeroed so the overlap test is on the ground plane; height is
                    // checked separately below.
                    diff.Y = 0.0f;
                    if (diff.LengthSquared() <= totalRadiusSquared)
                    {
                        // The item must be no higher than the character's height plus its own
                        // radius, with 0.01 of slack for rounding.
                        if (mPosition.Y <= character.Height + TStatics.sItemRadius + 0.01f)
                        {
                            // Skill items are taken even when CanEquipItem refuses, since they go
                            // to the separate SkillItem slot.
                            if ((mItemType == TItemType.Skill) || character.CanEquipItem())
                            {
                                Consume(character);
                                // Only the first qualifying character in team order gets the item.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 時間具の効果を適用したかどうかのフラグ
        /// </summary>
        /// <returns>効果を適用する時間間隔</returns>
        private bool IsCastEffectTime()
        {
            // True once at least one sEffectInterval (1 s) has built up in mEffectTimer.
            return mEffectTimer >= sEffectInterval;
        }

        /// <summary>
        /// 時間具の効果の更新
        /// </summary>
        public void UpdateEffect(float dt, TCharacter character)
        {
            // Both counters are in seconds; mEffectLife is not checked here, so ending the effect
            // is left to the caller.
            mEffectLife -= dt;
            mEffectTimer += dt;

            // 食品
            if (mItemType == TItemType.Food)
            {
                // AddHP must run before the reset below, because it reads the same timer test.
                AddHP(this, character);
            }
            // スコア上げ
            else if (mItemType == TItemType.Score)
            {
                // Score accrues every frame in proportion to dt, not once per interval.
                AddScore(this, character, dt);
            }

            // 効果適用タイマーをリセット
            if (IsCastEffectTime())
            {
                // Subtracting rather than zeroing keeps the remainder, e.g. 1.02 s becomes 0.02 s,
                // so ticks stay one second apart on average.
                mEffectTimer -= sEffectInterval;
            }
        }

        /// <summary>
        /// パワーアップ
        /// </summary>
        /// <param name="item">道具インスタンス</param>
        /// <param name="character">キャラクター</param>
        static void PowerUp(TItem item, TCharacter character)
        {
            // The first call adds the bonus and sets the flag, and the second subtracts it and
            // clears the flag, so calls must alternate as Equip and UnEquip do; the other toggles
            // follow the same pattern.
            if (!item.mItemFlag)
            {
                item.mItemFlag = true;
                // Index 0 of sEnhancementValues matches this function's place in
                // sEnhancementEquipFunctions, and each toggle below uses its own index the same
                // way.
                character.Damage += TStatics.sEnhancementValues[0];
            }
            else
            {
                item.mItemFlag = false;
                character.Damage -= TStatics.sEnhancementValues[0];
            }
        }

        /// <summary>
        /// 移動スピードアップ
        /// </summary>
        /// <param name="item">道具インスタンス</param>
        /// <param name="character">キャラクター</param>
        static void MoveSpeed(TItem item, TCharacter character)
        {
            if (!item.mItemFlag)
            {
                item.mItemFlag = true;
                character.MoveSpeed += TStatics.sEnhancementValues[1];
            }
            else
            {
                item.mItemFlag = false;
                character.MoveSpeed -= TStatics.sEnhancementValues[1];
            }
        }

        /// <summary>
        /// 雪玉作成速度アップ
        /// </summary>
        /// <param name="item">道具インスタンス</param>
        /// <param name="character">キャラクター</param>
        static void MakeSnowBallSpeed(TItem item, TCharacter character)
        {
            if (!item.mItemFlag)
            {
                item.mItemFlag = true;
                character.MakeSnowBallSpeed += TStatics.sEnhancementValues[2];
            }
            else
            {
                item.mItemFlag = false;
                character.MakeSnowBallSpeed -= TStatics.sEnhancementValues[2];
            }
        }

        /// <summary>
        /// パワー蓄積量アップ
        /// </summary>
        /// <param name="item">道具インスタンス</param>
        /// <param name="character">キャラクター</param>
        static void GatherPowerSpeed(TItem item, TCharacter character)
        {
            if (!item.mItemFlag)
            {
                item.mItemFlag = true;
                character.PowerDelta += TStatics.sEnhancementValues[3];
            }
            else
            {
                item.mItemFlag = false;
                character.PowerDelta -= TStatics.sEnhancementValues[3];
            }
        }

        /// <summary>
        /// 雪玉所持数アップ
        /// </summary>
        /// <param name="item">道具インスタンス</param>
        /// <param name="character">キャラクター</param>
        static void SnowBallCount(TItem item, TCharacter character)
        {
            if (!item.mItemFlag)
            {
                item.mItemFlag = true;
                // The bonus is truncated to int, e.g. 2.9 adds 2.
                character.MaxSnowBallCount += (int)TStatics.sEnhancementValues[4];
            }
            else
            {
                item.mItemFlag = false;
                character.MaxSnowBallCount -= (int)TStatics.sEnhancementValues[4];
            }
        }

        /// <summary>
        /// 道具設定
        /// </summary>
        /// <param name="item">道具</param>
        /// <param name="character">キャラクター</param>
        static void SetBulletType(TItem item, TCharacter character)
        {
            if (!item.mItemFlag)
            {
                item.mItemFlag = true;
                // The skill subtype is offset by 1 because Normal occupies the first
                // slot of TBulletType.
                character.BulletType = (TBulletType)item.mSubType + 1;
            }
            else
            {
                item.mItemFlag = false;
                character.BulletType = TBulletType.Normal;
            }
        }

        /// <summary>
        /// HPを回復
        /// </summary>
        /// <param name="item">道具インスタンス</param>
        /// <param name="character">キャラクター</param>
        static void AddHP(TItem item, TCharacter character)
        {
            if (item.IsCastEffectTime()){ 
                // Adds the subtype's food value once per interval, about once a second while
                // UpdateEffect is called.
                character.HP += TStatics.sFoodValues[item.mSubType];
            }
            
        }

        /// <summary>
        /// スコアを回復
        /// </summary>
        /// <param name="item">道具インスタンス</param>
        /// <param name="character">キャラクター</param>
        static void AddScore(TItem item, TCharacter character, float dt)
        {
            // The score value is a per-second rate, e.g. 10 over a 0.016 s frame adds 0.16.
            character.AddScoreFromItem(TStatics.sScoreValues[item.mSubType] * dt);
        }

        /// <summary>
        /// 道具のID
        /// </summary>
        public int ItemID
        {
            get { return mItemID; }
        }

        /// <summary>
        /// アイテムインジケータ
        /// </summary>
        public TBillboard ItemBillboard
        {
            get { return mItemBillboard; }
        }

        /// <summary>
        /// 拾われたかどうか
        /// </summary>
        public bool IsConsumed
        {
            get { return mIsConsumed;  }
        }

        /// <summary>
        /// 道具の位置
        /// </summary>
        public Vector3 Position
        {
            get { return mPosition; }
        }

        /// <summary>
        /// 効果を適用するキャラクターのチームID
        /// </summary>
        public int TargetTeamID
        {
            get { return mTargetTeamID; }
        }

        /// <summary>
        /// 道具の効果時間
        /// </summary>
        public float EffectLife
        {
            get { return mEffectLife; }
        }

        /// <summary>
        /// 道具の効果時間の割合
        /// </summary>
        public float EffectLifeRatio
        {
            get 
            {
                if (mItemType == TItemType.Enhancement)
                {
                    // E.g. 12 s left on an enhancement gives 0.4; other types divide by 15 s.
                    return mEffectLife / sMaxEnhancementEffectLife;
                }
                else
                {
                    return mEffectLife / sMaxEffectLife;
                }
            }
        }

        /// <summary>
        /// 道具の汎用フラグ
        /// </summary>
        public bool ItemFlag
        {
            get { return mItemFlag; }
        }

        /// <summary>
        /// アイテムのタイプ
        /// </summary>
        public TItemType ItemType
        {
            get { return mItemType; }
        }

        /// <summary>
        /// アイテムのサブタイプ
        /// </summary>
        public int SubType
        {
            get { return mSubType; }
        }
    }
}
