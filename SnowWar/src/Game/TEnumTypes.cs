using System;
using Microsoft.Xna.Framework;
using Burst.Game;
using SnowWar.GameState;

namespace SnowWar.Game
{
  public delegate void TFunction();

  public delegate void TUpdateFunction( float dt );

  public enum TPacketType
  {
    // Game
    Movement = 2000,
    CommonAction,
    MakeSnowball,
    Dodge,
    Hurt,
    ChangeTarget,
    CreateBullet,
    CreateItem,
    GetItem,
    GameInfo,
    RequestGameInfo,
    RankingData,
    ChangeAnimation,

    ChangeTeam,

    AssignNetworkGamerIndex,

    AvatarData,

    TypeCount,
  } 

  /// <summary>
  /// The values index the avatar's animations, so reordering would play the wrong clip. New
  /// entries go before TypeCount.
  /// </summary>
  public enum TAnimationState
  {
    Idle = 0,
    Run,
    MakeSnowBall,
    ThrowPrepare,
    ThrowReleaseNormal,
    Dodge,
    HurtA,
    HurtD,
    GetUp,
    Freezed,
    WarmUp_A,
    Win_A,
    Lose_A,
    Idle_SnowBall,
    Lose_B,
    Run_SnowBall,
    ThrowReleaseLight,
    ThrowReleaseHeavy,
    HurtB,
    HurtC,
    WarmUp_B,
    WarmUp_C,
    WarmUp_D,
    Win_B,
    Win_C,
    Win_D,
    Win_E,
    Win_F,
    Win_G,
    Win_H,
    Lose_C,
    Lose_D,
    Lose_F,
    Lose_G,
    // TCharacter loads 37 clips (0..36), one slot short of a clip per name: Lose_H shares
    // Lose_G's slot.
    Lose_H = Lose_G,
    ArcadeWin_A,
    ArcadeWin_B,
    ArcadeWin_D,
    TypeCount,
  }

  // キャラクターの状態(Playerが選択した行動の種類を含む)
  public enum TCharacterState
  {
    Idle = 0,
    // Move
    Run,
    // Actions
    MakeSnowBall,
    ThrowPrepare,
    Throw,
    Dodge,
    // 被弾状態
    Hurt,
    HurtFly,
    GetUp,
    Freezed,
    WarmUp,
    // Win And Lose
    Win,
    Lose,
    
    TypeCount,
  }

  public enum TEnhancementType
  {
    PowerUp = 0,
    MoveSpeed,
    MakeSnowBallSpeed,
    GatherPowerSpeed,
    SnowBallCount,
    
    TypeCount,
  }

  public enum TSkillType
  {
    // === unique ===
    // disappear snow
    Shaking = 0,
    // snow devide into three
    Split,
    // snow enlarge
    Enlarge,
    // restore snow speed
    ChangeSpeed,
    // before snow hit opponent, snow disappear
    Disappear,
    // snow devide into three, and two snows will disappear
    FakeSplit,
    
    TypeCount,
  }

  public enum TItemType
  {
    Enhancement = 0,
    Skill,
    // === recover heat point ===
    Food,
    // === extra score point ===
    Score,
    
    /// <summary>
    /// Misc comes after TypeCount, so any loop up to TypeCount skips it.
    /// </summary>
    TypeCount,

    // === misc item ===
    // combine with game score
    Misc,
  }

  public enum TScoreType
  {
    Stick = 0,
    Bell,
    GingerBreadMan,
    TeddyBear,
    Gift,

    TypeCount
  }

  public enum TFoodType
  {
    Coffee = 0,
    Burger,
    Pizza,
    Fries,
    PopCorn,
    Pudding,
    LogCake,
    Chicken,
    
    TypeCount,
  }

  /// <summary>
  /// None, Snow and Music are new items. Unknown means a failed item.
  /// </summary>
  public enum TMiscItemType
  {
    // New Item
    None = 0,
    Snow,
    Music,

    // Fail Item
    Unknown,
  }

  // === ゲーム進行状態 ===
  public enum TGameStatus
  {
    None = 0,
    GetReady,
    Playing,
    JustEnded,
    Ended,
    /// <summary>
    /// The number of statuses above, which the match states keep a function table for.
    /// </summary>
    Length,
    ShowResult,
  }

  public enum TAIAttribute
  {
    SnowBallCount,
    Shoot,
    Power,
    Dodge,
    Smart,
    TypeCount,
  }

  public enum TAIValue
  {
    Low,
    Medium,
    High,
  }

  public enum TAIControllerState
  {
    Idle = 0,
    Move,
    MakeSnowBall,
    Throw,
    Dodge,
    GetItem
  }

  /// <summary>
  /// Groups are Enhancement, then Skill, then Item. The Skill group mirrors TSkillType in the same
  /// order.
  /// </summary>
  public enum TEventMessageType
  {
    // === Enhancement ===
    PowerUp = 0,
    Speed,
    GatherSnow,
    GatherPower,
    Snowball,
    UpSign,
    
    // === Skill ===
    Shake,
    Split,
    Enlarge,
    SpeedChange,
    Disappear,
    FakeSplit,

    // === Item ===
    KnockDown,
    Surprise,
    Delicious,
    Combo,
    
    TypeCount,    
  }
  
  public enum TBattleResultType
  {
    HeatLowered,
    HeatLoss,
    PointGained,
    SnowballThrown,
    SnowballHit,
    Accuracy,
    MaxCombo,
    Score,

    TypeCount,
  }

  public enum TValueType
  {
    Low = 0,
    Medium,
    High,
  }

  public enum TMusicPlaybackType
  {
    InOrder,
    Random,
    Repeat,
  }

  public enum TEditType
  {
    MusicVolume = 0,
    SEVolume,
  }

  /// <summary>
  /// Index into a network session's properties.
  /// </summary>
  public enum TSessionProperties
  {
    Region = 0,
  }

  /// <summary>
  /// Team ids in messages: blue is team 0 on the +Z side, red team 1 on the -Z side.
  /// </summary>
  public static class TMessageFormatConst
  {
    public const int TeamBlue = 0;
    public const int TeamRed = 1;
  }

  public enum TParticipationType
  {
    None = 0,
    Player,
    CPU,
  }

  public enum TBulletType
  {
    Normal = 0,
    Shaking,
    Split,
    Enlarge,
    ChangeSpeed,
    Disappear,
    FakeSplit,
    
    TypeCount,
  }

  public enum TBillboardType
  {
    Item = 0,
    Shadow,
    
    TypeCount,
  }

  public enum TEmitterType
  {
    GreenPointStar = 0,
    Star,
    Triangle,
    BlueBall,
    RedBall,
    YellowBall,
    GreenBall,
    SnowDust,
    ThrowSnowBall,
    SnowBallExplode,
    
    TypeCount,
  }

  public enum TParticleEffectType
  {
    PointStar = 0,
    Star,
    Triangle,
    Ball,
    Dust,
    
    TypeCount,
  }

  public enum TSnowEffectorType
  {
    None = 0,
    Snow,
    PointStar,
    SnowFlakeA,
    Heart,
    Star,
    SnowFlakeB,
    Flower,
    
    TypeCount,
  }
}
