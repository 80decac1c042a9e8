/*
 * Drives one snowball-fighting avatar through a state machine. Public action methods (Move,
 * MakeSnowBall, ThrowPrepare, Throw, Dodge, Hurt, Freezed, Win, Lose) switch the state and
 * animation in response to input, hits or game events, and each frame runs the update function
 * indexed by the integer value of mState. Update then applies movement, rotation, held-snowball
 * placement, item effects and shadow tracking, and finally smooths the HP, snowball count and
 * score values used for display. Throws are aimed at mTargetCharacter along a computed arc and
 * handed to the world's bullet manager. Hits come back through Hurt, which updates HP, combos and
 * both characters' battle records; in a network game only a character that is not
 * network-controlled applies damage, spawns bullets and broadcasts. SetupSnowMesh must run before
 * the first Update, because Update and many actions touch the two hand snowball nodes.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using Burst.Game;
using Burst.Graphics;
using Burst.Scene;
using Burst.Avatar;
using Burst.GUI;


using Burst.System;

namespace SnowWar.Game
{
    /// <summary>
    /// Each instance owns one avatar entity, its physics world object, a shadow billboard and two
    /// hand snowball scene nodes.
    /// </summary>
    internal class TCharacter
    {
        #region Delegate

        /// <summary>
        /// Signature shared by every per-state update; InitStates builds an array of these that
        /// UpdateState indexes by the current state.
        /// </summary>
        private delegate void TUpdateFunction(float dt);

        #endregion

        #region Static Data

        /// <summary>
        /// Cap on entries in mItems checked by CanEquipItem; the skill item in mSkillItem is held
        /// separately and does not count toward it.
        /// </summary>
        static private int sMaxItemCount = 6;
        static private Vector2 sShadowSize = new Vector2(1);

        /// <summary>
        /// Mesh and effect asset identifiers passed to SetMaterial for both hand snowball meshes in
        /// SetupSnowMesh.
        /// </summary>
        static private string sMeshFileID = "Primitive/Sphere";
        static private string sEffectFileID = "Effect/SnowBall";
        /// <summary>
        /// ProcessHurt compares a hit's powerFactor with these two thresholds: at 0.85 or above the
        /// character is knocked flying, from 0.4 up to that the HurtC flinch plays, and below 0.4
        /// HurtA or HurtB is picked at random.
        /// </summary>
        static public float sHeavyPowerFactor = 0.85f;
        static public float sMediumPowerFactor = 0.4f;
        /// <summary>
        /// Seconds each event message lives before UpdateEventMessages drops it.
        /// </summary>
        static public float sMaxEventMessageLife = 3.0f;

        #endregion

        #region Data

        //---------------------------------------------------------
        //      Attribute
        //---------------------------------------------------------

        private TGameWorld mGameWorld;
        /// <summary>
        /// Physics body plus scene node; the body moves in a 2D plane whose X and Y carry the world
        /// X and Z axes, as every velocity call in this class shows.
        /// </summary>
        private TFarseerWorldObject mWorldObject;
        private AvatarDescription mAvatarDescription;
        private TAvatarEntity mAvatarEntity;
        /// <summary>
        /// Taken from the avatar entity; once SetupAvatarEntity has loaded it, clip index i matches
        /// TAnimationState value i.
        /// </summary>
        private TAvatarAnimationController mAnimationController;

        private int mTeamID;                // 팀 아이디. 서로 적의 관계에 놓이는 팀이라면
                                            // 팀아이디값은 달라져야 한다.

        private int mTeamIndex;
        private int mCharacterIndex;        // 게임메니져 배열에서 나의 인덱스.
        private int mPlayerIndex;           // 컨트롤러 플레이어 인덱스.

        private string mName;               // 캐릭터 또는 플레이어 이름.

        /// <summary>
        /// Base tuning: mMoveSpeed sets Run velocity (Dodge uses 1.75 times it), mPowerDelta is how
        /// fast throw power rises and falls per second, and mMakeSnowBallSpeed is progress per
        /// second toward one snowball, so 1 means one ball per second.
        /// </summary>
        private float mMoveSpeed = 3;
        private float mPowerDelta = 1.5f;
        private float mThrowSpeed = 20;         // 눈덩이 발사 속도.
        private float mMakeSnowBallSpeed = 1;
        /// <summary>
        /// mHP is capped at mHPMax by the HP setter; mBlendHP trails mHP for display.
        /// </summary>
        private float mHPMax = 100;
        private float mHP = 100;
        private float mBlendHP = 100;
        private float mDamage = 5;

        /// <summary>
        /// MakeSnowBall() will not start at this count, and MakeSnowBall(dt) returns to Idle when
        /// the count reaches it.
        /// </summary>
        private int mMaxSnowBallCount = 3;      // 들 수 있는 눈 최대갯수

        //---------------------------------------------------------
        //      FSM
        //---------------------------------------------------------

        private TCharacterState mState;
        /// <summary>
        /// Seconds in the current state; TransitToState resets it and only UpdateState advances it,
        /// so it stands still while frozen.
        /// </summary>
        private float mStateDuration;
        /// <summary>
        /// Length in seconds of each clip in the controller, read once in InitStates;
        /// IsAnimationEnded indexes it by the current state's integer value.
        /// </summary>
        private float[] mAnimationDurations;
        /// <summary>
        /// Entry i runs while (int)mState equals i, so the array order has to follow
        /// TCharacterState's values.
        /// </summary>
        private TUpdateFunction[] mStateUpdateFunctions;

        //---------------------------------------------------------
        //      State variables.
        //---------------------------------------------------------

        private bool mStateFlag;                // 상태에 따라서 다른 의미. 플래그로 사용됨.
        /// <summary>
        /// Only ProcessHurt and HurtFly use it, to hold the knock-back velocity, with world Z
        /// stored in its Y component.
        /// </summary>
        private Vector3 mStateVector;           // 상태에 따라서 다른 의미. 벡터값으로 사용됨.
        /// <summary>
        /// The Y component carries the world Z direction.
        /// </summary>
        private Vector2 mMoveDirection;         // Move, Dodge 에 의해설정된 값의 보존.

        private float mYaw;                     // 현재 y축 회전각도.
        private float mTargetYaw;               // 목표 회전각도.
        /// <summary>
        /// Rebuilt from mYaw by UpdateRotation, Dodge and SetYaw; Dodge() also overwrites it from
        /// mTargetYaw to derive its forward direction.
        /// </summary>
        private Matrix mRotation;               // 현재 월드 행렬에 적용된 회전 매트릭스.

        /// <summary>
        /// Ranges from 0 to 1 while ThrowPrepare charges; it picks the release clip and scales the
        /// ball speed.
        /// </summary>
        private float mPower;                   // 눈뭉치를 던질 때 파워.

        /// <summary>
        /// Ordinary item effects, capped at sMaxItemCount; UpdateItem removes each one once it
        /// expires.
        /// </summary>
        private List<TItem> mItems = new List<TItem>();

        //---------------------------------------------------------
        //      눈뭉치 만들기 관련.
        //---------------------------------------------------------

        private float mMakeSnowBallProgress;    // 눈뭉치를 만드는 진행율.
        
        //---------------------------------------------------------
        //      눈뭉이 던지기 관련.
        //---------------------------------------------------------

        private bool mIsPowerIncreasing;        // 눈뭉이를 던질 때 파워 증가 상태이면 true
        private int mSnowBallCount;             // 현재 가지고 있는 눈뭉이 갯수
        /// <summary>
        /// Display value trailing mSnowBallCount, blended every frame in BlendValues.
        /// </summary>
        private float mBlendSnowBallCount;

        /// <summary>
        /// mBlendScore trails mScore at dt * 50 for display.
        /// </summary>
        private float mScore;
        private float mBlendScore;

        /// <summary>
        /// Raised by AddCombo for each hit this character lands, and zeroed by BreakCombo whenever
        /// this character is hit.
        /// </summary>
        private int mComboCount;                // 콤보 카운트
        private int mMaxComboCount;             // 최대 콤보 카운트.

        //---------------------------------------------------------
        //      공격처리, 회피처리
        //---------------------------------------------------------

        private TCharacter mTargetCharacter;    // 공격할 대상.

        /// <summary>
        /// Set by ReleaseThrowButton, or when power drops off in ThrowPrepare(dt); it decides
        /// whether the prepare phase ends in a throw or a cancel.
        /// </summary>
        private bool mIsThrowReleased;
        /// <summary>
        /// Set when ThrowPrepare() is called during Throw; Throw(dt) then chains another throw at
        /// 70 percent of the previous power.
        /// </summary>
        private bool mHasNextThrowBall;         // 다음에 던질 눈덩이 만듬.
        /// <summary>
        /// Set by ReleaseMakeSnowball; MakeSnowBall(dt) leaves the state on release only after 0.5
        /// seconds have passed.
        /// </summary>
        private bool mIsMakeSnowballReleased;

        //---------------------------------------------------------
        //      My hands (몸과 함께 움직이는 장식)
        //---------------------------------------------------------
        
        private TSceneNode mLeftSnowBall;
        /// <summary>
        /// The right node is the ball about to be thrown; the left one is shown while further balls
        /// are carried.
        /// </summary>
        private TSceneNode mRightSnowBall;
        /// <summary>
        /// World-space hand points recomputed each frame in UpdateHandPositions; the right one is
        /// also the bullet spawn point and where the snowball effects appear.
        /// </summary>
        private Vector3 mLeftHandPosition;
        private Vector3 mRightHandPosition;
        /// <summary>
        /// Offsets from each lower-arm bone, transformed by that bone's world matrix to place the
        /// held ball.
        /// </summary>
        private Vector3 mLeftSnowballOffset = new Vector3(0.05f, -0.1f, 0.05f);
        private Vector3 mRightSnowballOffset = new Vector3(-0.05f, -0.1f, 0.05f);
        
        /// <summary>
        /// Throw(dt) takes the bullet type from mSkillItem, not from this field.
        /// </summary>
        private TBulletType mBulletType;
        
        //---------------------------------------------------------
        //      Share Items...
        //---------------------------------------------------------
        
        // 아이템 스킬. 눈 던지기 스킬.
        private TItem mSkillItem;
        
        /// <summary>
        /// Short-lived on-screen notices such as combo counts, aged out in UpdateEventMessages.
        /// </summary>
        private List<TEventMessage> mEventMessages = new List<TEventMessage>();
        
        //---------------------------------------------------------
        //      Battle record for result panel..
        //---------------------------------------------------------
        
        private TBattleRecord mBattleRecord;
        
        //---------------------------------------------------------
        //      Is Ghost
        //---------------------------------------------------------
        
        private bool mIsGhost;
        /// <summary>
        /// Flat billboard under the character, created in InitStates and removed in OnRemove;
        /// Update and SetPosition keep its X and Z on the body.
        /// </summary>
        private TBillboard mShadow;
        /// <summary>
        /// Flips after each footprint, so footprints alternate between the left and right footprint
        /// effectors.
        /// </summary>
        private bool mIsLeftFootPrint;
        
        //---------------------------------------------------------
        //      For Networkable character
        //---------------------------------------------------------
        
        private bool mIsNetworkControlled;
        /// <summary>
        /// Identifier sent with broadcasts; Hurt sends the attacker's value rather than this
        /// character's own.
        /// </summary>
        private int mGamerID;
        /// <summary>
        /// Count down to the next footprint (every 0.2 s) and the next running footstep sound
        /// (every 0.7 s).
        /// </summary>
        private float mFootprintTimer;
        private float mRunSoundTimer;

        #endregion

        #region Create & Destruction..

        //---------------------------------------------------------
        //      Create & Destroy
        //---------------------------------------------------------

        public TCharacter(TGameWorld gameWorld, TFarseerWorldObject worldObject,
            AvatarDescription avatarDescription,
            int teamID, int teamIndex)
        {
            //***
            mGameWorld = gameWorld;
            mWorldObject = worldObject;
            mAvatarDescription = avatarDescription;
            mTeamID = teamID;
            mTeamIndex = teamIndex;
            mRotation = Matrix.Identity;

            //***
            TBaseGame game = mGameWorld.BaseGame;


            // The entity is built here, so SetupAnimations has to load its clips before InitStates
            // reads their lengths from this entity's controller.
            mAvatarEntity = new TAvatarEntity(game.Content, mAvatarDescription, game.LineManager);
            
            // 씬 노드에 추가.
            mWorldObject.SceneNode.AddEntity(mAvatarEntity);

            // 애니메이션 컨트롤러 초기화.
            mAnimationController = mAvatarEntity.AnimationController;

            // 객체에 필요한 애니메이션 셋업.
            SetupAnimations();

            // 상태 초기화 
            InitStates();
        }

        /// <summary>
        /// Reuses an existing entity and loads no clips, so the entity should already have been
        /// through SetupAvatarEntity; otherwise InitStates caches no durations and IsAnimationEnded
        /// has nothing to index.
        /// </summary>
        public TCharacter(TGameWorld gameWorld, TFarseerWorldObject worldObject, TAvatarEntity avatarEntity,
            int teamID, int teamIndex)
        {
            //***
            mGameWorld = gameWorld;
            mWorldObject = worldObject;
            mAvatarDescription = avatarEntity.Description;
            mAvatarEntity = avatarEntity;
            mRotation = Matrix.Identity;
            mTeamID = teamID;
            mTeamIndex = teamIndex;

            // 씬 노드에 추가.
            mWorldObject.SceneNode.AddEntity(mAvatarEntity);

            // 애니메이션 컨트롤러 초기화.
            mAnimationController = mAvatarEntity.AnimationController;

            // 상태 초기화 
            InitStates();
        }

        /// <summary>
        /// Wires the state table, caches clip lengths, starts the Idle pose, creates the battle
        /// record and places the shadow. It must run after mAnimationController is set, and before
        /// Name or PlayerIndex is assigned, because those setters write into mBattleRecord.
        /// </summary>
        private void InitStates()
        {
            // 상태 함수 맵 초기화.
            mStateUpdateFunctions = new TUpdateFunction[]
            {
                new TUpdateFunction(Idle),
                new TUpdateFunction(Move),
                new TUpdateFunction(MakeSnowBall),
                new TUpdateFunction(ThrowPrepare),
                new TUpdateFunction(Throw),
                new TUpdateFunction(Dodge),
                new TUpdateFunction(Hurt),
                new TUpdateFunction(HurtFly),
                new TUpdateFunction(GetUp),
                new TUpdateFunction(Freezed),
                new TUpdateFunction(WarmUp),
                new TUpdateFunction(Win),
                new TUpdateFunction(Lose),
            };

            // 애니메이션 지속시간 저장.
            mAnimationDurations = new float[mAnimationController.AnimationCount];
            // Lengths are cached once, so the per-frame IsAnimationEnded check is only a
            // comparison.
            for (int i = 0; i < mAnimationDurations.Length; i++)
            {
                mAnimationDurations[i] = mAnimationController.GetAnimation(i).GetLengthInSecond();
            }

            // 초기 애니메이션을 Idle 모션과.으로 설정.
            TStatics.SetAvatarAnimation(mAvatarEntity, (int)TAnimationState.Idle);

            mBattleRecord = new TBattleRecord();


            // 그림자 빌보드 설정.
            Vector3 pos = mWorldObject.SceneNode.Position;
            // The billboard lies flat with its normal along +Y, sits at the fixed shadow height
            // and is half opaque, scaled by the global shadow alpha factor; only its X and Z
            // change afterward.
            mShadow = mGameWorld.ParticleEffectManager.GetBillboardSystem(TBillboardType.Shadow).
                AddBillboard(ref pos, ref sShadowSize);
            mShadow.mNormalAndRotation.Y = 1.0f;
            mShadow.mPosition.Y = TStatics.sShadowHeight;
            mShadow.mColor.W = 0.5f * TStatics.sShadowAlphaFactor;
        }

        /// <summary>
        /// Detaches the shadow and both hand snowball nodes; the null check means the shadow is
        /// removed only once, even if this is called again.
        /// </summary>
        public void OnRemove()
        {
            if (mShadow != null)
            {
                mGameWorld.ParticleEffectManager.GetBillboardSystem(TBillboardType.Shadow).
                    RemoveBillboard(mShadow);
                mShadow = null;
            }

            mGameWorld.BaseGame.SceneManager.RemoveSceneNode(mLeftSnowBall);
            mGameWorld.BaseGame.SceneManager.RemoveSceneNode(mRightSnowBall);
        }

        #endregion

        #region Initialisation

        //---------------------------------------------------------
        //      Initialisation
        //---------------------------------------------------------

        private void SetupAnimations()
        {
            // 아바타 객체가 필요한 애니메이션 셋업. 
            SetupAvatarEntity(mAvatarEntity);
        }

        /// <summary>
        /// Loads one clip per TAnimationState value, in enum order, from "Animation/" plus that
        /// value's name; for example, the Run clip comes from "Animation/Run". This keeps clip
        /// index i equal to TAnimationState value i, which SetAnimation and SetState rely on.
        /// </summary>
        static public void SetupAvatarEntity(TAvatarEntity avatarEntity)
        {
            // 애니메이션 추가 로드.
            ContentManager content = avatarEntity.ContentManager;
            // One builder is reused across iterations to assemble each asset path.
            StringBuilder sb = new StringBuilder();
            TAvatarAnimationController ac = avatarEntity.AnimationController;
            for (int i = 0; i < (int)TAnimationState.TypeCount; i++)
            {
                THelper.ClearStringBuilder(sb);
                sb.Append("Animation/");
                sb.Append(((TAnimationState)i).ToString());
                ac.AddAnimation(content.Load<AvatarAnimationEx>(sb.ToString()));
            }

            // 반복 애니메이션 설정.
            ac.GetAnimation((int)TAnimationState.Idle).IsLooping = true;
            // Idle, running, snowball making, warm-up and the end-of-match poses loop until
            // another call replaces them; throw, hurt, dodge and get-up clips are left to play
            // once.
            ac.GetAnimation((int)TAnimationState.Run).IsLooping = true;
            ac.GetAnimation((int)TAnimationState.MakeSnowBall).IsLooping = true;
            ac.GetAnimation((int)TAnimationState.Idle_SnowBall).IsLooping = true;
            ac.GetAnimation((int)TAnimationState.Run_SnowBall).IsLooping = true;
            ac.GetAnimation((int)TAnimationState.WarmUp_A).IsLooping = true;
            ac.GetAnimation((int)TAnimationState.WarmUp_B).IsLooping = true;
            ac.GetAnimation((int)TAnimationState.WarmUp_C).IsLooping = true;
            ac.GetAnimation((int)TAnimationState.WarmUp_D).IsLooping = true;
            ac.GetAnimation((int)TAnimationState.Win_A).IsLooping = true;
            ac.GetAnimation((int)TAnimationState.Win_B).IsLooping = true;
            ac.GetAnimation((int)TAnimationState.Win_C).IsLooping = true;
            ac.GetAnimation((int)TAnimationState.Win_F).IsLooping = true;
            ac.GetAnimation((int)TAnimationState.Win_H).IsLooping = true;
            ac.GetAnimation((int)TAnimationState.Lose_A).IsLooping = true;
            ac.GetAnimation((int)TAnimationState.Lose_B).IsLooping = true;
            ac.GetAnimation((int)TAnimationState.Lose_C).IsLooping = true;
            ac.GetAnimation((int)TAnimationState.Lose_D).IsLooping = true;
            ac.GetAnimation((int)TAnimationState.Lose_F).IsLooping = true;
            ac.GetAnimation((int)TAnimationState.Lose_G).IsLooping = true;
            ac.GetAnimation((int)TAnimationState.Lose_H).IsLooping = true;

            // 애니메이션 초기화.
            TStatics.SetAvatarAnimation(avatarEntity, (int)TAnimationState.Idle);
        }

        // 눈 메쉬 초기화.
        public void SetupSnowMesh(TSceneManager sceneManager, Model model)
        {
            // material manager.
            TMaterialManager mm = mGameWorld.BaseGame.MaterialManager;

            // left snow ball.
            mLeftSnowBall = sceneManager.CreateSceneNode("");
            // Each hand gets its own TMeshEntity over the same Model; both nodes start hidden at a
            // tenth of the model's size.
            TMeshEntity meshEntity = new TMeshEntity(model);
            mLeftSnowBall.AddEntity(meshEntity);
            mLeftSnowBall.Visible = false;
            mLeftSnowBall.SetScale(0.1f);

            // material setup.
            meshEntity.SetMaterial(mm, sMeshFileID, sEffectFileID);
            // 눈덩이의 재질 설정.
            TMaterial mat = meshEntity.GetMaterial(0);
            // These material overrides are set only on the left ball's mesh here.
            mat.MaterialType = TMaterialType.Specular;
            mat.DiffuseColor = Color.LightGray;
            mat.SpecularColor = Color.Black;

            // right snow ball
            // 한 모델을 공유해서 사용하게 된다.
            mRightSnowBall = sceneManager.CreateSceneNode("");
            meshEntity = new TMeshEntity(model);
            mRightSnowBall.AddEntity(meshEntity);
            mRightSnowBall.Visible = false;
            mRightSnowBall.SetScale(0.1f);

            // material setup.
            meshEntity.SetMaterial(mm, sMeshFileID, sEffectFileID);
        }

        #endregion

        #region Update
        //-------------------------------------------------------------
        //      Update
        //-------------------------------------------------------------

        public void Update(float dt)
        {
            // A frozen character skips the state machine, movement, rotation, hand tracking, items
            // and shadow; only Freezed(dt) runs, and its state duration does not advance. Blending
            // and event messages below still update.
            if (mState != TCharacterState.Freezed)
            {
                // 상태에 따른 처리.
                UpdateState(dt);

                // 입력(터치 또는 게임패드)처리에 따른 캐릭터 동작 수행 및 애니메이션 처리.
                UpdateMovement(dt);

                // 캐릭터 방향을 회전 처리.
                UpdateRotation(dt);

                // Runs after the state function, so a node made visible by this frame's state
                // change is moved to the hand in the same update.
                UpdateHandPositions();

                // Item effects stop ticking once the match has ended, so they neither expire nor
                // apply.
                if (!mGameWorld.IsGameEnded)
                {
                    UpdateItem(dt);
                }

                // 그림자 업데이트.
                Vector3 pos = mWorldObject.SceneNode.Position;
                // The shadow follows only X and Z; its Y stays at the fixed shadow height.
                mShadow.mPosition.X = pos.X;
                mShadow.mPosition.Z = pos.Z;
            }
            else
            {
                // 캐릭터를 동결시킨 상태에서는 상태업데이트를 하지 않고 
                // Freeze 상태를 계속 설정 해준다.
                // 일종의 State 함수를 이용한 가드. 
                // 다른 state 함수에서 Freeze 상태를 새로 갱신해 주는 코드를 막고있다.
                Freezed(dt);
            }

            // 속성값 블렌딩 처리.
            BlendValues(dt);

            // 짧은 이벤트 메시지 업데이트.
            UpdateEventMessages(dt);
        }

        /// <summary>
        /// Only the Run state drives velocity here; other states set or stop velocity themselves.
        /// </summary>
        private void UpdateMovement(float dt)
        {
            // 이동 입력에 따른 객체의 움직임 수행.
            if (mState == TCharacterState.Run)
            {
                // constant velocity.
                float vlen2 = mMoveDirection.LengthSquared();
                // A zero direction leaves the body's velocity unchanged.
                if (vlen2 > 0.0f)
                {
                    // The stored direction is normalized unless its squared length already lies
                    // between 0.9 and 1.0, so any non-zero tilt runs at full speed: (0.5, 0)
                    // becomes (1, 0), giving a velocity of (3, 0) with the default speed.
                    if (vlen2 > 1.0f || vlen2 < 0.9f)
                    {
                        mMoveDirection.Normalize();
                    }

                    mWorldObject.SetVelocity(mMoveDirection.X * mMoveSpeed, mMoveDirection.Y * mMoveSpeed);
                }
                
                // footprint update.
                mFootprintTimer -= dt;
                // Every 0.2 seconds of running, one footprint is stamped at ground height, facing
                // the current yaw.
                if (mFootprintTimer <= 0)
                {
                    mFootprintTimer = 0.2f;
                    
                    Vector3 pos = mWorldObject.SceneNode.Position;
                    pos.Y = TStatics.sShadowHeight;
                    if (mIsLeftFootPrint)
                    {
                        mGameWorld.LeftFootprintEffector.AddFootprint(ref pos, mYaw);
                    }
                    else
                    {
                        mGameWorld.RightFootprintEffector.AddFootprint(ref pos, mYaw);
                    }
                    mIsLeftFootPrint = !mIsLeftFootPrint;
                }
            }
        }

        /// <summary>
        /// Turns toward mTargetYaw through BlendYaw at rate dt * 8; the matrix is rebuilt and
        /// pushed to the node only while the two angles differ.
        /// </summary>
        private void UpdateRotation(float dt)
        {
            // 캐릭터의 회전 처리.
            if (mYaw != mTargetYaw)
            {
                mYaw = THelper.BlendYaw(mYaw, mTargetYaw, dt * 8.0f);

                // update rotation.
                mRotation = Matrix.CreateFromYawPitchRoll(mYaw, 0, 0);

                // 씬 노드에 회전 매트릭스 갱신.
                mWorldObject.SceneNode.Rotation = mRotation;
            }
        }

        /// <summary>
        /// Places each held ball by transforming a fixed offset through the lower-arm bone's world
        /// matrix, so the ball follows the animated arm.
        /// </summary>
        private void UpdateHandPositions()
        {
            // right hand snowball
            Matrix m = mAvatarEntity.GetWorldMatrix(AvatarBone.RightLowerarm);
            Vector3.Transform(ref mRightSnowballOffset, ref m, out mRightHandPosition);

            // left hand snowball
            m = mAvatarEntity.GetWorldMatrix(AvatarBone.LeftLowerarm);
            Vector3.Transform(ref mLeftSnowballOffset, ref m, out mLeftHandPosition);

            // 씬노드에 손위치의 눈뭉치 갱신.
            mLeftSnowBall.Position = mLeftHandPosition;
            mRightSnowBall.Position = mRightHandPosition;
        }

        /// <summary>
        /// Duration is advanced before dispatch, so on a state's first update it already equals dt;
        /// Dodge(dt) relies on this to apply its impulse on that first update.
        /// </summary>
        private void UpdateState(float dt)
        {
            // 상태 지속시간 증가.
            mStateDuration += dt;
            
            // 현재 상태에 따른 updatefunction 호출
            mStateUpdateFunctions[(int)mState](dt);
        }

        /// <summary>
        /// Compares time in state with the cached length of the clip whose index equals the state's
        /// integer value, not necessarily the clip chosen through SetAnimation.
        /// </summary>
        private bool IsAnimationEnded()
        {
            return mStateDuration >= mAnimationDurations[(int)mState];
        }

        /// <summary>
        /// HP and score are blended only when the display value differs from the real one, while
        /// the snowball count is blended every frame; score moves at dt * 50, the other two at dt *
        /// 8.
        /// </summary>
        private void BlendValues(float dt)
        {
            float vel = dt * 8.0f;

            // HP 값 블렌딩.
            if (mBlendHP != mHP)
            {
                TBlendButtonGroup.BlendFloat(ref mBlendHP, mBlendHP, mHP, vel);
            }

            // 눈덩이 갯수 값 블렌딩.
            TBlendButtonGroup.BlendFloat(ref mBlendSnowBallCount, mBlendSnowBallCount, mSnowBallCount, vel);

            // 스코어 블렌딩.
            if (mBlendScore != mScore)
            {
                TBlendButtonGroup.BlendFloat(ref mBlendScore, mBlendScore, mScore, dt * 50.0f);
            }
        }

        /// <summary>
        /// Changes state without touching the animation, and resets the clock and the per-state
        /// flag so the new state's one-shot logic can run again.
        /// </summary>
        private void TransitToState(TCharacterState state)
        {
            // 상태 전이.
            mState = state;
            mStateDuration = 0;
            mStateFlag = false;
        }

        private void SetAnimation(TAnimationState animationState)
        {
            TStatics.SetAvatarAnimation(mAvatarEntity, (int)animationState);
        }

        // TransitToState 함수와 SetAnimation 함수를 인라인화 시킴.
        private void SetState(TCharacterState state)
        {
            // The animation index used is the state's own integer value, so the clip played is the
            // TAnimationState with the same number as the state.
            TransitToState(state);
            // 상태에 상응하는 애니메이션 설정.
            TStatics.SetAvatarAnimation(mAvatarEntity, (int)mState);
        }

        /// <summary>
        /// Halts the body and clears the stored direction, so UpdateMovement has nothing to reapply
        /// while in Run.
        /// </summary>
        public void StopMovement()
        {
            mWorldObject.StopMovement();
            mMoveDirection.X = 0;
            mMoveDirection.Y = 0;
        }

        /// <summary>
        /// Moving means any non-zero linear velocity; many state functions call StopMovement
        /// whenever this is true, to pin the character.
        /// </summary>
        public bool IsMoving()
        {
            return mWorldObject.Body.LinearVelocity.LengthSquared() > 0.0f;
        }

        #endregion

        #region Idle

        //--------------------------------------------------------------
        //      Idle 
        //--------------------------------------------------------------

        public void Idle()
        {
            // Entering Idle happens once: it stops the body, picks the holding or empty-handed
            // pose by snowball count, drops any queued follow-up throw and partial snowball, and
            // broadcasts Idle only for a local character in a network game.
            if (mState != TCharacterState.Idle)
            {
                StopMovement();
            
                TransitToState(TCharacterState.Idle);
                SetAnimation((mSnowBallCount > 0) ? TAnimationState.Idle_SnowBall : TAnimationState.Idle);
                mLeftSnowBall.Visible = (mSnowBallCount > 0);
                mHasNextThrowBall = false;
                mMakeSnowBallProgress = 0;
                // Zeroing the footstep timer makes the first Move update play a footstep at once.
                mRunSoundTimer = 0;

                if (mGameWorld.IsNetworkGame)
                {
                    if (!mIsNetworkControlled)
                    {
                        mGameWorld.NetworkGameMessageHandler.BroadcastCommonAction((int)TCharacterState.Idle);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps an idle body still, and hides the right-hand ball after 0.25 seconds, which covers
        /// a ball left showing when ThrowPrepare cancels into Idle.
        /// </summary>
        private void Idle(float dt)
        {
            if (mWorldObject.Body.LinearVelocity.LengthSquared() > 0.0f)
            {
                StopMovement();
            }

            if (mRightSnowBall.Visible && mStateDuration > 0.25f)
            {
                mRightSnowBall.Visible = false;
            }
        }

        #endregion

        #region Move

        //-------------------------------------------------------
        //      Move
        //-------------------------------------------------------
        
        public bool CanMove()
        {
            // True only in Idle and Run.
            return (mState == TCharacterState.Idle || mState == TCharacterState.Run);
        }

        //-------------------------------------------------------
        //      Move to desitination.
        //-------------------------------------------------------

        public void Move(float directionX, float directionZ)
        {
            // 이동 벡터 저장.
            mMoveDirection.X = directionX;
            // The Z input is kept in the Y component of the 2D move vector.
            mMoveDirection.Y = directionZ;
            
            // y 회전 각도 계산.
            if (mMoveDirection.LengthSquared() > 0.0f)
            {
                // Facing changes only for a non-zero direction, so a zero input keeps the last
                // heading.
                mTargetYaw = THelper.GetYawFromDirection(ref mMoveDirection);
            }

            // Calling Move while already running only updates the direction, so the run clip and
            // state clock are not restarted on every frame of input.
            if (mState != TCharacterState.Run)
            {
                TransitToState(TCharacterState.Run);
                SetAnimation(mSnowBallCount > 0 ? TAnimationState.Run_SnowBall : TAnimationState.Run); 
            }
        }

        /// <summary>
        /// Hides the right-hand ball while running, and plays a 3D footstep at the body every 0.7
        /// seconds.
        /// </summary>
        private void Move(float dt)
        {
            if (mRightSnowBall.Visible)
            {
                mRightSnowBall.Visible = false;
            }

            mRunSoundTimer -= dt;
            if (mRunSoundTimer < 0)
            {
                mRunSoundTimer = 0.7f;
                Vector3 pos = mWorldObject.SceneNode.Position;
                TAudioHelper.PlayCue3D(TAudioHelper.TCue3DType.RunFootStep, ref pos);
            }
        }

        #endregion

        #region Make snowball

        //-------------------------------------------------------------
        //      Make snowball
        //-------------------------------------------------------------

        public bool CanPerformAction()
        {
            // Same rule as CanMove: actions can start only from Idle or Run.
            return (mState == TCharacterState.Idle || mState == TCharacterState.Run);
        }

        /// <summary>
        /// Starts crouching to make snowballs unless already doing so or already at
        /// mMaxSnowBallCount; progress and the release flag are reset so each new hold starts from
        /// zero.
        /// </summary>
        public void MakeSnowBall()
        {
            if (mState != TCharacterState.MakeSnowBall && mSnowBallCount < mMaxSnowBallCount)
            {
                SetState(TCharacterState.MakeSnowBall);
                StopMovement();
                // make snowball progress 초기화. 
                mMakeSnowBallProgress = 0;
                mIsMakeSnowballReleased = false;

                Vector3 pos = mWorldObject.SceneNode.Position;
                TAudioHelper.PlayCue3D(TAudioHelper.TCue3DType.MakeSnowball, ref pos);

                if (mGameWorld.IsNetworkGame)
                {
                    if (!mIsNetworkControlled)
                    {
                        mGameWorld.NetworkGameMessageHandler.BroadcastCommonAction((int)TCharacterState.MakeSnowBall);
                    }
                }
            }
        }

        public void ReleaseMakeSnowball()
        {
            mIsMakeSnowballReleased = true;
        }

        /// <summary>
        /// Progress grows by dt * mMakeSnowBallSpeed, and each time it reaches 1 one ball is added
        /// and progress restarts. The state ends when the count reaches the maximum, or once the
        /// button has been released and 0.5 seconds have passed; holding on keeps producing balls.
        /// </summary>
        private void MakeSnowBall(float dt)
        {
            mMakeSnowBallProgress += dt * mMakeSnowBallSpeed;
            if (mMakeSnowBallProgress >= 1.0f)
            {
                // 눈뭉치 열 생성
                mSnowBallCount++;
                // make snowball progress 초기화. 
                mMakeSnowBallProgress = 0;
                
                // 눈이 모두 만들어졌으면 Idle 상태로 전환.
                if (mSnowBallCount >= mMaxSnowBallCount)
                {
                    // Reaching the maximum drops to Idle at once; the effect and sound below still
                    // play for this last ball.
                    Idle();
                }

                // 눈 파티클 이펙트 출력.
                mGameWorld.ParticleEffectManager.AddMakeSnowEffect(ref mRightHandPosition);

                // Picks the finish cue by count: the first ball plays FinishSnowball1, the second
                // the cue after it, and the third or any later one is clamped to FinishSnowball3.
                int index = (int)TAudioHelper.TCue3DType.FinishSnowball1 + mSnowBallCount - 1;
                if (index > (int)TAudioHelper.TCue3DType.FinishSnowball3)
                {
                    index = (int)TAudioHelper.TCue3DType.FinishSnowball3;
                }
                TAudioHelper.PlayCue3D((TAudioHelper.TCue3DType)index, ref mRightHandPosition);
            }

            if (IsMoving())
            {
                StopMovement();
            }
            
            // A release shorter than 0.5 seconds still keeps the character crouched until that
            // time has passed.
            if (mIsMakeSnowballReleased && mStateDuration > 0.5f)
            {
                Idle();
            }
        }

        #endregion

        #region Throw

        //--------------------------------------------------------
        //      Throw
        //--------------------------------------------------------
        
        public bool CanThrow()
        {
            // Throw is allowed as well, so a press during a throw can queue the next ball through
            // ThrowPrepare().
            return (mState == TCharacterState.Idle ||
                mState == TCharacterState.Run ||
                mState == TCharacterState.Throw);
        }

        // 이벤트를 일으킨 한 캐릭터를 대상으로 설정한다.
        public void ThrowPrepare()
        {
            // 눈이 한 개 이상이어야 합니다.
            if (mSnowBallCount > 0 && mState != TCharacterState.ThrowPrepare && 
                mState != TCharacterState.Throw)
            {
                // 파워 초기화.
                mPower = 0;
                // Power restarts at 0 and rising; the world assigns a target through
                // AssignNearestTarget before the ball appears in the right hand.
                mIsPowerIncreasing = true;

                SetState(TCharacterState.ThrowPrepare);
                StopMovement();
                mIsThrowReleased = false;

                mGameWorld.AssignNearestTarget(this);
                mRightSnowBall.Visible = true;
                // With only one ball, the left-hand ball is hidden, since the right hand now holds
                // it.
                if (mSnowBallCount == 1)
                {
                    mLeftSnowBall.Visible = false;
                }

                if (mGameWorld.IsNetworkGame)
                {
                    if (!mIsNetworkControlled)
                    {
                        mGameWorld.NetworkGameMessageHandler.BroadcastCommonAction((int)TCharacterState.ThrowPrepare);
                    }
                }
            }
            else if (mState == TCharacterState.Throw && mSnowBallCount > 0)
            {
                // 다음 발사준비 상태로 변경.
                mHasNextThrowBall = true;
            }
        }

        /// <summary>
        /// Power changes only after the prepare clip has finished. It then climbs by dt *
        /// mPowerDelta up to 1 and falls back, and below 0.1 the throw fires on its own; with the
        /// default delta of 1.5, reaching full power takes about 0.67 s and falling to 0.1 about
        /// 0.6 s.
        /// </summary>
        private void ThrowPrepare(float dt)
        {
            // 모션이 끝낫는지 체크.
            bool isAnimationEnded = IsAnimationEnded();

            // 모션이 끝났으면 파워 변화.
            if (isAnimationEnded)
            {
                // 파워 증가 상태이면.
                if (mIsPowerIncreasing)
                {
                    mPower += dt * mPowerDelta;
                    if (mPower > 1.0f)
                    {
                        mPower = 1.0f;
                        mIsPowerIncreasing = false;
                    }
                }
                else
                {
                    mPower -= dt * mPowerDelta;

                    // 파워가 최소값 아래로 떨어지면 자동으로 던짐.
                    if (mPower < 0.1f)
                    {
                        mIsThrowReleased = true;
                    }
                }
            }


            // release 하였으면 던짐.
            if (mIsThrowReleased)
            {
                // A release after the clip has ended throws. A release before that cancels to Idle
                // once 0.25 s have passed, keeping the ball; a release within those 0.25 s waits
                // until one of the two happens.
                if (isAnimationEnded)
                {
                    Throw();
                }
                else if (mStateDuration > 0.25f)
                {
                    Idle();

                    // When the throw is cancelled, a single ball moves back to the left hand.
                    if (mSnowBallCount == 1)
                    {
                        mLeftSnowBall.Visible = true;
                    }

                    if (mGameWorld.IsNetworkGame)
                    {
                        if (!mIsNetworkControlled)
                        {
                            mGameWorld.NetworkGameMessageHandler.BroadcastCommonAction((int)TCharacterState.Idle);
                        }
                    }
                }
            }

            if (IsMoving())
            {
                StopMovement();
            }
        }

        // 던지기 버튼을 release 시킴. 이벤트에서 호출.
        public void ReleaseThrowButton()
        {
            mIsThrowReleased = true;
        }

        /// <summary>
        /// Uses up a ball immediately and starts the release clip; the bullet itself is spawned
        /// later by Throw(dt). Power picks the clip: below 0.3 light, above 0.7 heavy, otherwise
        /// normal, so 0.5 gives the normal release. With no balls nothing happens.
        /// </summary>
        public void Throw()
        {
            if (mSnowBallCount > 0)
            {
                mSnowBallCount--;

                TransitToState(TCharacterState.Throw);
                
                // 애니메이션량에 따라 애니메이션 선택.각도랑은 관계없다.
                if (mPower < 0.3f)
                {
                    SetAnimation(TAnimationState.ThrowReleaseLight);
        
                }
                else if (mPower > 0.7f)
                {
                    SetAnimation(TAnimationState.ThrowReleaseHeavy);
          
                }
                else
                {
                    SetAnimation(TAnimationState.ThrowReleaseNormal);

                }

                // 씬 노드 월드 위치 얻기.
                Vector3 pos = mWorldObject.SceneNode.Position;

                // 사운드 재생.
                TAudioHelper.PlayCue3D(TAudioHelper.TCue3DType.Throw, ref pos);

                if (mGameWorld.IsNetworkGame)
                {
                    if (!mIsNetworkControlled)
                    {
                        mGameWorld.NetworkGameMessageHandler.BroadcastCommonAction((int)TCharacterState.Throw);
                    }
                }
            }
        }

        /// <summary>
        /// Fires once per Throw state, 0.2 seconds in, guarded by mStateFlag; CanDodge blocks
        /// dodging until that flag is set.
        /// </summary>
        private void Throw(float dt)
        {
            if (!mStateFlag && mStateDuration > 0.2f)
            {
                mStateFlag = true;

                // 눈뭉치를 발포함.
                Vector3 throwDirection = Vector3.Forward;

                // Speed runs from 10 at zero power to 30 at full power; power 0.5 gives 20.
                float ballSpeed = mThrowSpeed * mPower + 10;

                // With no target, or with the target at the same spot, the ball goes along
                // Vector3.Forward at unit length instead of a computed velocity.
                if (mTargetCharacter != null)
                {   
                    Vector3 delta;
                    delta = mTargetCharacter.WorldObject.Position - mWorldObject.Position;
                    if (delta.LengthSquared() > 0.0f)
                    {
                        // Aims at 90 percent of the distance and caps the rise at half of that.
                        // For distance 10 and speed 20: rangeH 9, rangeV 4.5, flightTimeH 0.45,
                        // flightTimeV 0.225; the rise VECH is -sGravity * 0.050625, capped at 4.5,
                        // and the vertical speed is VECH / 0.225, while X and Z are the unit
                        // horizontal direction times 20.
                        float maxRange = delta.Length();

                        float rangeH = maxRange * 0.9f;
                        float rangeV = rangeH * 0.5f;

                        float flightTimeH = rangeH / ballSpeed;
                        float flightTimeV = flightTimeH * 0.5f;

                        float VECH = -TStatics.sGravity * flightTimeV * flightTimeV;

                        if (VECH > rangeV)
                        {
                            VECH = rangeV;
                        }

                        throwDirection.Y = (VECH / flightTimeV);
                        throwDirection.X = delta.X / maxRange * ballSpeed;
                        throwDirection.Z = delta.Z / maxRange * ballSpeed;
                    }
                }

                // Bullet type
                TBulletType bulletType = TBulletType.Normal;
                int shuffle = 0;
                if (mSkillItem != null)
                {
                    // The skill item's SubType plus one is cast to the bullet type; without a
                    // skill item the bullet stays Normal.
                    bulletType = (TBulletType)(mSkillItem.SubType + 1);
                }

                if (bulletType == TBulletType.FakeSplit)
                {
                    // Next(0, 100) returns 0 to 99, so shuffle is 1 for 51 to 99, a chance of 49
                    // in 100.
                    shuffle = THelper.sRandom.Next(0, 100) > 50 ? 1 : 0;
                }

                // In a network game only a locally controlled character spawns and broadcasts the
                // bullet; a network-controlled one spawns nothing here.
                if (mGameWorld.IsNetworkGame)
                {
                    if (!mIsNetworkControlled)
                    {
                        mGameWorld.BulletManager.CreateBullet(this, ref mRightHandPosition, ref throwDirection,
                            bulletType, shuffle, mPower);
                        mGameWorld.NetworkGameMessageHandler.BroadcastCreateBullet(mGamerID,
                            ref mRightHandPosition, ref throwDirection, (int)bulletType, shuffle, mPower);
                    }
                }
                else
                {
                    mGameWorld.BulletManager.CreateBullet(this, ref mRightHandPosition, ref throwDirection,
                        bulletType, shuffle, mPower);
                }

                // 오른쪽 손에 있는 눈뭉치 비활성화.
                mRightSnowBall.Visible = false;
                mLeftSnowBall.Visible = (mSnowBallCount > 0);

                // 눈뭉치 던지는 파티클 효과 추가. 날리는 손 위치에서 터짐.
                mGameWorld.ParticleEffectManager.AddThrowSnowballEffect(ref mRightHandPosition);
                // Split and FakeSplit bullets count as three thrown snowballs in the battle
                // record, all others as one; every throw adds 5 points.
                if (bulletType == TBulletType.Split || bulletType == TBulletType.FakeSplit)
                {
                    mBattleRecord.AddRecord(TBattleResultType.SnowballThrown, 3);
                }
                else
                {
                    mBattleRecord.AddRecord(TBattleResultType.SnowballThrown, 1);
                }

                AddScore(5.0f);
            }

            // 이 애니메이션일 경우 움직이지 못하게.
            if (IsMoving())
            {
                StopMovement();
            }
            
            // 모션이 끝낫는지 체크.
            if (IsAnimationEnded())
            {
                // When the clip ends, a queued press chains another throw at 70 percent of this
                // power (0.8 becomes 0.56, which picks the normal clip). If no ball is left,
                // Throw() changes nothing and the next update returns to Idle; without a queued
                // press, the character returns to Idle now.
                if (mHasNextThrowBall)
                {
                    // 다음 눈 던지기
                    mHasNextThrowBall = false;
                    mPower *= 0.7f;
                    Throw();
                }
                else
                {
                    Idle();
                }
            }
        }

        #endregion

        #region Dodge

        //--------------------------------------------------------
        //      Dodge
        //--------------------------------------------------------
        
        public bool CanDodge()
        {
            // A dodge cannot restart itself, and during Throw it stays blocked until the bullet
            // has left, which is when mStateFlag is set at 0.2 s.
            bool canDodge = mState != TCharacterState.Dodge;
            if (mState == TCharacterState.Throw && !mStateFlag)
            {
                canDodge = false;
            }

            return canDodge;
        }

        public void Dodge()
        {
            // Dodges toward the heading the character is turning to: forward (0, 0, -1) rotated by
            // mTargetYaw, with its X and Z passed on.
            mRotation = Matrix.CreateFromYawPitchRoll(mTargetYaw, 0, 0);
            Vector3 dir = Vector3.Forward;
            Vector3.TransformNormal(ref dir, ref mRotation, out dir);

            Dodge(dir.X, dir.Z);

            mRightSnowBall.Visible = false;
        }

        public void Dodge(float directionX, float directionZ)
        {
            // Ignored while already dodging. Velocity is set to 1.75 times the move speed (5.25
            // with the default 3), and the facing snaps to the dodge direction at once instead of
            // blending.
            if (mState != TCharacterState.Dodge)
            {
                SetState(TCharacterState.Dodge);

                // 고속이동.
                float speed = mMoveSpeed * 1.75f;
                mWorldObject.SetVelocity(directionX * speed, directionZ * speed);

                // 이동 벡터 저장.
                mMoveDirection.X = directionX;
                mMoveDirection.Y = directionZ;
                
                mRightSnowBall.Visible = false;
                
                float yaw = THelper.GetYawFromDirection(directionX, directionZ);
                mTargetYaw = yaw;
                mYaw = yaw;

                // update rotation.
                mRotation = Matrix.CreateFromYawPitchRoll(mYaw, 0, 0);

                // 씬 노드에 회전 매트릭스 갱신.
                mWorldObject.SceneNode.Rotation = mRotation;

                Vector3 pos = mWorldObject.SceneNode.Position;
                mGameWorld.ParticleEffectManager.AddMakeSnowEffect(ref pos);
                TAudioHelper.PlayCue3D(TAudioHelper.TCue3DType.MakeSnowball, ref pos);

                if (mGameWorld.IsNetworkGame)
                {
                    if (!mIsNetworkControlled)
                    {
                        mGameWorld.NetworkGameMessageHandler.BroadcastDodge(
                            mWorldObject.SceneNode.Position, mMoveDirection);
                    }
                }
            }
        }

        /// <summary>
        /// On the first update the body gets a single impulse of 200 times the direction, with a
        /// snow puff 0.4 above the body position. After 0.35 s the velocity is scaled by 0.85 each
        /// frame, so it decays per frame rather than per second; the state ends when the clip
        /// length runs out.
        /// </summary>
        private void Dodge(float dt)
        {
            if (mStateDuration > 0 && !mStateFlag)
            {
                mStateFlag = true;

                Vector2 impulse = new Vector2(mMoveDirection.X, mMoveDirection.Y);
                float magnitude = 200;
                impulse.X *= magnitude;
                impulse.Y *= magnitude;
                mWorldObject.Body.ApplyImpulse(ref impulse);

                // 눈 파티클 이펙트 출력.
                Vector3 pos = mWorldObject.SceneNode.Position;
                pos.Y = pos.Y + 0.4f;
                mGameWorld.ParticleEffectManager.AddMakeSnowEffect(ref pos);
            }

            if (mStateDuration > 0.35f)
            {
                float damper = 0.85f;
                mWorldObject.SetVelocity(mWorldObject.Body.LinearVelocity.X * damper,
                    mWorldObject.Body.LinearVelocity.Y * damper);
            }

            // 모션이 끝낫는지 체크.
            if (IsAnimationEnded())
            {
                Idle();
            }
        }

        #endregion

        #region Combo

        /// <summary>
        /// Counts a landed hit: combo 1 adds 2 points, while combo n above 1 adds 2n points and
        /// posts a Combo message, so a third straight hit adds 6. The best run is recorded once it
        /// exceeds 1.
        /// </summary>
        private void AddCombo()
        {
            mComboCount++;

            // 최대 콤보 카운팅.
            mMaxComboCount = Math.Max(mComboCount, mMaxComboCount);
            if (mMaxComboCount > 1)
            {
                mBattleRecord.SetRecord(TBattleResultType.MaxCombo, mMaxComboCount);
            }

            if (mComboCount > 1)
            {
                AddScore(2.0f * mComboCount);
                AddEventMessage(TEventMessageType.Combo, mComboCount);
            }
            else
            {
                AddScore(2.0f);
            }
        }

        /// <summary>
        /// Called only when this character is hit, so a combo lasts until its owner takes a hit.
        /// </summary>
        private void BreakCombo()
        {
            mComboCount = 0;
        }

        #endregion

        #region Hurt

        //-------------------------------------------------------
        //      Hurt
        //-------------------------------------------------------

        public bool CanHurt()
        {
            // Knock-back and getting up are invulnerable; every other state passes this check,
            // including Freezed, although ProcessHurt ignores frozen characters.
            return (mState != TCharacterState.HurtFly) && (mState != TCharacterState.GetUp);
        }

        /// <summary>
        /// In a network game damage is applied only when this character is not network-controlled,
        /// and it is then broadcast with the attacker's gamer ID; for a network-controlled
        /// character this call does nothing. Offline, damage is applied directly.
        /// </summary>
        public void Hurt(TCharacter attacker, float damage, float powerFactor, ref Vector3 velocity)
        {
            if (mGameWorld.IsNetworkGame)
            {
                // 피해 계산은 여기서만 할 수 있다.
                if (!mIsNetworkControlled)
                {
                    ProcessHurt(attacker, damage, powerFactor, ref velocity);
                    mGameWorld.NetworkGameMessageHandler.BroadcastHurt(attacker.mGamerID, damage, powerFactor, velocity);
                }
            }
            else
            {
                ProcessHurt(attacker, damage, powerFactor, ref velocity);
            }
        }

        /// <summary>
        /// Ignored after the match ends or while frozen. A ghost loses no HP, but the loss is still
        /// recorded; the victim's combo resets, and a non-null attacker gains records and a combo
        /// step. At zero HP or below the character freezes and the world is told of the defeat;
        /// otherwise the hit strength picks the reaction.
        /// </summary>
        public void ProcessHurt(TCharacter attacker, float damage, float powerFactor, ref Vector3 velocity)
        {
            if (mGameWorld.IsGameEnded || mState == TCharacterState.Freezed)
            {
                return;
            }

            // The world is notified with the victim's team before any HP change.
            mGameWorld.OnCharacterHurt(mTeamID);

            StopMovement();
            mRightSnowBall.Visible = false;

            if (!mIsGhost)
            {
                mHP -= damage;
            }
            mBattleRecord.AddRecord(TBattleResultType.HeatLoss, damage);
            BreakCombo();

            if (attacker != null)
            {
                attacker.mBattleRecord.AddRecord(TBattleResultType.HeatLowered, damage);
                attacker.mBattleRecord.AddRecord(TBattleResultType.SnowballHit, 1);
                attacker.AddCombo();
            }

            if (mHP <= 0)
            {
                Freezed();
                mGameWorld.OnCharacterDefeated(attacker);
            }
            else
            {
                // Hurt is entered first; the heavy branch then replaces it with HurtFly.
                TransitToState(TCharacterState.Hurt);

                if (powerFactor >= sHeavyPowerFactor)
                {
                    HurtFly();

                    // 나라가는 요소가 있는경우.
                    if (velocity.LengthSquared() > 0.0f)
                    {
                        // velocity.
                        velocity.Normalize();
                        // The knock-back is the hit direction scaled to 10, with world Z in the
                        // vector's Y, and the character turns to face back along the hit: a hit
                        // moving along +X gives a knock-back of (10, 0) and a facing toward -X.
                        // The caller's velocity is normalized in place.
                        float strongness = 10.0f;
                        mStateVector.X = velocity.X * strongness;
                        mStateVector.Y = velocity.Z * strongness;
                        mTargetYaw = THelper.GetYawFromDirection(-velocity.X, -velocity.Z);
                    }
                }
                else if (powerFactor >= sMediumPowerFactor)
                {
                    SetAnimation(TAnimationState.HurtC);
                }
                else
                {
                    // A or B
                    if (THelper.sRandom.NextDouble() > 0.5)
                    {
                        SetAnimation(TAnimationState.HurtB);
                    }
                    else
                    {
                        SetAnimation(TAnimationState.HurtA);
                    }
                }
            }
        }

        /// <summary>
        /// Pins the character until the flinch clip length runs out, then returns to Idle.
        /// </summary>
        private void Hurt(float dt)
        {
            // 이 애니메이션일 경우 움직이지 못하게.
            if (IsMoving())
            {
                StopMovement();
            }

            // 모션이 끝낫는지 체크.
            if (IsAnimationEnded())
            {
                Idle();
            }
        }

        /// <summary>
        /// Entered only from ProcessHurt's heavy branch; CanHurt refuses new hits from here until
        /// GetUp has finished.
        /// </summary>
        private void HurtFly()
        {
            TransitToState(TCharacterState.HurtFly);
            SetAnimation(TAnimationState.HurtD);
        }

        /// <summary>
        /// Sets the body's velocity straight from the knock-back vector and shrinks it by 0.9 each
        /// frame, so 10 drops to about 3.5 after ten frames; when the clip ends the character gets
        /// up.
        /// </summary>
        private void HurtFly(float dt)
        {
            // 뒤로 날아감.
            float damper = 0.9f;
            mStateVector.X *= damper;
            mStateVector.Y *= damper;
            mWorldObject.Body.LinearVelocity.X = mStateVector.X;
            mWorldObject.Body.LinearVelocity.Y = mStateVector.Y;

            // 모션이 끝낫는지 체크.
            if (IsAnimationEnded())
            {
                GetUp();
            }
        }

        private void GetUp()
        {
            TransitToState(TCharacterState.GetUp);
            SetAnimation(TAnimationState.GetUp);
        }

        /// <summary>
        /// Pinned until the get-up clip ends; CanHurt still refuses hits meanwhile.
        /// </summary>
        private void GetUp(float dt)
        {
            // 이 애니메이션일 경우 움직이지 못하게.
            if (IsMoving())
            {
                StopMovement();
            }

            // 모션이 끝낫는지 체크.
            if (IsAnimationEnded())
            {
                Idle();
            }
        }

        #endregion

        #region Freezed & Warm Up

        //--------------------------------------------------------
        //      Freezed & Warm Up
        //--------------------------------------------------------
        
        public void Freezed()
        {
            // Defeat state: HP is forced to 0, both balls are hidden, the body is made static and
            // the avatar is tinted blue through its light colours. Afterwards Update calls only
            // Freezed(dt), and ProcessHurt, Win and Lose ignore the character.
            TransitToState(TCharacterState.Freezed);
            SetAnimation(TAnimationState.Freezed);
            mLeftSnowBall.Visible = false;
            mRightSnowBall.Visible = false;
            mHP = 0;
            mWorldObject.Body.IsStatic = true;

            // 캐릭터의 라이트 값을 조정해서 시각적으로 효과를 준다.
            mAvatarEntity.Renderer.LightColor = new Vector3(0, 0, 1);
            mAvatarEntity.Renderer.AmbientLightColor = new Vector3(0.3f, 0.3f, 0.5f);
        }

        /// <summary>
        /// Keeps a frozen body still; this is all that runs for a frozen character each frame.
        /// </summary>
        private void Freezed(float dt)
        {
            if (IsMoving())
            {
                StopMovement();
            }
        }

        /// <summary>
        /// Picks one of four looping warm-up clips with equal chance: below 0.25 B, below 0.5 C,
        /// below 0.75 D, otherwise A.
        /// </summary>
        public void WarmUp()
        {
            TransitToState(TCharacterState.WarmUp);
            float sel = (float)THelper.sRandom.NextDouble();
            if (sel < 0.25f)
            {
                SetAnimation(TAnimationState.WarmUp_B);
            }
            else if (sel < 0.50f)
            {
                SetAnimation(TAnimationState.WarmUp_C);
            }
            else if (sel < 0.75f)
            {
                SetAnimation(TAnimationState.WarmUp_D);
            }
            else
            {
                SetAnimation(TAnimationState.WarmUp_A);
            }
        }

        /// <summary>
        /// Warm-up, Win and Lose only hold the body still; their looping clips play until another
        /// call changes the state.
        /// </summary>
        private void WarmUp(float dt)
        {
            if (IsMoving())
            {
                StopMovement();
            }
        }

        #endregion

        #region Win & Lose

        //-------------------------------------------------
        //      Win & Lose
        //-------------------------------------------------
        
        public void Win()
        {
            // A frozen character keeps its frozen pose instead of celebrating.
            if (mState != TCharacterState.Freezed)
            {
                TransitToState(TCharacterState.Win);
                mLeftSnowBall.Visible = false;
                mRightSnowBall.Visible = false;

                // Win animation
                float sel = (float)THelper.sRandom.NextDouble();
                // Eight equal slices of [0, 1) pick the clip: 0.3 falls below 3/8 and plays Win_D,
                // and anything from 7/8 upward plays Win_A.
                float div = 1.0f / 8;	// number of ending animation.
                if (sel < div)
                {
                    SetAnimation(TAnimationState.Win_B);
                }
                else if (sel < div * 2)
                {
                    SetAnimation(TAnimationState.Win_C);
                }
                else if (sel < div * 3)
                {
                    SetAnimation(TAnimationState.Win_D);
                }
                else if (sel < div * 4)
                {
                    SetAnimation(TAnimationState.Win_E);
                }
                else if (sel < div * 5)
                {
                    SetAnimation(TAnimationState.Win_F);
                }
                else if (sel < div * 6)
                {
                    SetAnimation(TAnimationState.Win_G);
                }
                else if (sel < div * 7)
                {
                    SetAnimation(TAnimationState.Win_H);
                }
                else
                {
                    SetAnimation(TAnimationState.Win_A);
                }
            }
        }

        private void Win(float dt)
        {
            if (IsMoving())
            {
                StopMovement();
            }
        }

        public void Lose()
        {
            if (mState != TCharacterState.Freezed)
            {
                // Unlike Win, this goes through SetState, so the clip played is the one whose
                // index equals the Lose state's value.
                SetState(TCharacterState.Lose);
                mLeftSnowBall.Visible = false;
                mRightSnowBall.Visible = false;
            }
        }

        private void Lose(float dt)
        {
            if (IsMoving())
            {
                StopMovement();
            }
        }

        #endregion

        #region Item

        //------------------------------------------------
        //      Item effect update
        //------------------------------------------------

        private void UpdateItem(float dt)
        {
            // 스킬 아이템 업데이트.
            if (mSkillItem != null)
            {
                // The skill item ticks first and is unequipped once its EffectLife goes below
                // zero; at exactly 0 it gets one more update.
                mSkillItem.UpdateEffect(dt, this);

                // 아이템 지속시간 끝나면 착용 해제.
                if (mSkillItem.EffectLife < 0)
                {
                    mSkillItem.UnEquip(this);
                    mSkillItem = null;
                }
            }

            // 일반 아이템 업데이트.
            int index = 0;
            // After a removal the index stays put, so the element shifted into this slot is still
            // updated this frame.
            while (index < mItems.Count)
            {
                TItem item = mItems[index];
                item.UpdateEffect(dt, this);

                // 아이템 지속시간 끝나면 착용 헤제.
                if (item.EffectLife < 0)
                {
                    item.UnEquip(this);
                    mItems.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            }
        }

        public bool CanEquipItem()
        {
            // Counts only ordinary items, not the skill item.
            return mItems.Count < sMaxItemCount;
        }

        /// <summary>
        /// The index must be below ItemCount, or List indexing throws.
        /// </summary>
        public TItem GetItem(int index)
        {
            return mItems[index];
        }

        public void AddItem(TItem item)
        {
            // Adds without checking sMaxItemCount; that check is done by CanEquipItem.
            mItems.Add(item);
        }

        #endregion

        #region EventMessage

        //------------------------------------------------
        //      EventMessage
        //------------------------------------------------

        private void UpdateEventMessages(float dt)
        {
            // Ages every message by dt and removes each one whose life has run out, using the same
            // in-place removal as UpdateItem; messages last sMaxEventMessageLife, 3 seconds by
            // default.
            int index = 0;
            while(index < mEventMessages.Count)
            {
                TEventMessage message = mEventMessages[index];
                message.Life -= dt;
                if (message.Life <= 0)
                {
                    mEventMessages.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            }
        }

        /// <summary>
        /// Message without a value; the overload below also stores one, as AddCombo does with the
        /// combo count.
        /// </summary>
        public void AddEventMessage(TEventMessageType messageType)
        {
            TEventMessage message = new TEventMessage();
            message.MessageType = messageType;
            message.Life = sMaxEventMessageLife;
            mEventMessages.Add(message);
        }

        public void AddEventMessage(TEventMessageType messageType, int value)
        {
            TEventMessage message = new TEventMessage();
            message.MessageType = messageType;
            message.Life = sMaxEventMessageLife;
            message.Value = value;
            mEventMessages.Add(message);
        }

        public TEventMessage GetEventMessage(int index)
        {
            return mEventMessages[index];
        }

        #endregion

        #region Misc

        //-----------------------------------------------
        //      Misc function
        //-----------------------------------------------

        public void UpdateTargetYaw()
        {
            // Points the target yaw at the target character through GetYawFromDirection, and the
            // turn itself happens gradually in UpdateRotation; overlapping positions leave the yaw
            // unchanged.
            if (mTargetCharacter != null)
            {
                Vector3 delta;
                delta = mTargetCharacter.WorldObject.Position - mWorldObject.Position;
                if (delta.LengthSquared() > 0.0f)
                {
                    delta.Normalize();
                    mTargetYaw = THelper.GetYawFromDirection(ref delta);
                }
            }
        }

        /// <summary>
        /// Snaps the facing at once, without the blend UpdateRotation applies.
        /// </summary>
        public void SetYaw(float yaw)
        {
            mYaw = yaw;
            mTargetYaw = yaw;

            // update rotation.
            mRotation = Matrix.CreateFromYawPitchRoll(mYaw, 0, 0);

            // 씬 노드에 회전 매트릭스 갱신.
            mWorldObject.SceneNode.Rotation = mRotation;
        }

        /// <summary>
        /// Both add to the raw score without the sMaxScore cap that the Score setter applies; they
        /// differ only in the battle-record category, PointGained for items and Score otherwise.
        /// </summary>
        public void AddScoreFromItem(float score)
        {
            mScore += score;
            mBattleRecord.AddRecord(TBattleResultType.PointGained, score);
        }

        public void AddScore(float score)
        {
            mScore += score;
            mBattleRecord.AddRecord(TBattleResultType.Score, score);
        }

        public void SetPosition(float x, float z)
        {
            // The shadow is moved as well, so it does not lag a frame behind a teleport.
            mWorldObject.SetPosition(x, z);

            if (mShadow != null)
            {
                mShadow.mPosition.X = x;
                mShadow.mPosition.Z = z;
            }
        }

        #endregion

        #region Property

        public TGameWorld GameWorld
        {
            get { return mGameWorld; }
        }

        public TFarseerWorldObject WorldObject
        {
            get { return mWorldObject; }
            set { mWorldObject = value; }
        }

        public TAvatarEntity AvatarEntity
        {
            get { return mAvatarEntity; }
            set { mAvatarEntity = value; }
        }

        public TBillboard ShadowBillboard
        {
            get { return mShadow; }
        }

        public int TeamID
        {
            get { return mTeamID; }
            set { mTeamID = value; }
        }

        public int TeamIndex
        {
            get { return mTeamIndex; }
            set { mTeamIndex = value; }
        }
        
        public int CharacterIndex
        {
            get { return mCharacterIndex; }
            set { mCharacterIndex = value; }
        }

        public string Name
        {
            get { return mName; }
            set 
            { 
                mName = value;
                // Mirrored into the battle record so both hold the same name; the same applies to
                // PlayerIndex below.
                mBattleRecord.PlayerName = value;
            }
        }

        public int PlayerIndex
        {
            get { return mPlayerIndex; }
            set 
            { 
                mPlayerIndex = value;
                mBattleRecord.PlayerIndex = value;
            }
        }
        
        //------------------------------------------------------
        //       FSM - State variables
        //------------------------------------------------------
        
        public TCharacterState State
        {
            get { return mState; }
            // Setting State directly skips TransitToState, leaving the state clock, flag and
            // animation as they were.
            set { mState = value; }
        }

        public Vector2 MoveDirection
        {
            get { return mMoveDirection; }
        }

        public float Yaw
        {
            get { return mYaw; }
        }

        public float TargetYaw
        {
            get { return mTargetYaw; }
            set { mTargetYaw = value; }
        }

        public bool StateFlag
        {
            get { return mStateFlag; }
        }

        public TCharacter TargetCharacter
        {
            get { return mTargetCharacter; }
            set 
            { 
                mTargetCharacter = value;
                // Assigning a target re-aims the target yaw at once.
                UpdateTargetYaw();
            }
        }

        public float Height
        {
            get { return mAvatarDescription.Height; }
        }

        public float HP
        {
            get { return mHP; }
            set 
            { 
                mHP = value;
                // Capped only from above; negative values pass through.
                mHP = Math.Min(mHP, mHPMax);
            }
        }

        public float HPRatio
        {
            // Ratio of current HP to mHPMax; BlendHPRatio gives the smoothed version.
            get { return mHP / mHPMax; }
        }
        
        public float MakeSnowBallSpeed
        {
            get { return mMakeSnowBallSpeed; }
            set { mMakeSnowBallSpeed = value; }
        }

        public int SnowBallCount
        {
            get { return mSnowBallCount; }
            // Writes bypass the mMaxSnowBallCount limit and do not update the hand snowball
            // visibility.
            set { mSnowBallCount = value; }
        }

        public int MaxSnowBallCount
        {
            get { return mMaxSnowBallCount; }
            set { mMaxSnowBallCount = value; }
        }

        public float Power
        {
            get { return mPower; }
        }

        public float PowerDelta
        {
            get { return mPowerDelta; }
            set { mPowerDelta = value; }
        }

        public float MakeSnowProgress
        {
            get { return mMakeSnowBallProgress; }
        }

        public float MoveSpeed
        {
            get { return mMoveSpeed; }
            set { mMoveSpeed = value; }
        }

        public float Damage
        {
            get { return mDamage; }
            set { mDamage = value; }
        }
        
        public TBulletType BulletType
        {
            get { return mBulletType; }
            set { mBulletType = value; }
        }

        public float Score
        {
            get { return mScore; }
            set 
            { 
                mScore = value;
                // Capped at TStatics.sMaxScore when set through this property.
                mScore = Math.Min(mScore, TStatics.sMaxScore);
            }
        }

        public TItem SkillItem
        {
            get { return mSkillItem; }
            set { mSkillItem = value; }
        }

        public int ItemCount
        {
            get { return mItems.Count; }
        }

        public float BlendHP
        {
            get { return mBlendHP; }
        }

        public float BlendHPRatio
        {
            get { return mBlendHP / mHPMax; }
        }
        
        public float BlendSnowBallCount
        {
            get { return mBlendSnowBallCount; }
        }

        public float BlendScore
        {
            get { return mBlendScore; }
        }

        public TBattleRecord BattleRecord
        {
            get { return mBattleRecord; }
        }

        public int MaxComboCount
        {
            get { return mMaxComboCount; }
        }

        public int EventMessageCount
        {
            get { return mEventMessages.Count; }
        }

        public bool IsGhost
        {
            get { return mIsGhost; }
            // A ghost still takes hits and has them recorded, but loses no HP.
            set { mIsGhost = value; }
        }

        public TSceneNode LeftSnowball
        {
            get { return mLeftSnowBall; }
        }

        public TSceneNode RightSnowball
        {
            get { return mRightSnowBall; }
        }

        public bool IsNetworkControlled
        {
            get { return mIsNetworkControlled; }
            // In a network game, true means this instance applies no damage, spawns no bullets and
            // broadcasts nothing.
            set { mIsNetworkControlled = value; }
        }

        public int GamerID
        {
            get { return mGamerID; }
            set { mGamerID = value; }
        }

        #endregion
    }
}
