/*
 * Holds game-wide constants, tuning tables, display names and per-player state in static fields,
 * plus helpers that read and reset that state. The per-player arrays have four slots indexed by
 * player position, and helpers such as GetTeamCounts, ClearCachedData and the network-gamer
 * queries walk those same slots. The static constructor builds one avatar expression per animation
 * state, which SetAvatarAnimation applies when an animation starts. Music playback records the
 * current track in sMusicIndex so PlayRandomMusic can avoid repeating it, and unlock thresholds
 * map points to positions in sItemUnlocked in steps of 3000.
 */
namespace SnowWar.Game
{
    using Burst.Avatar;
    using Burst.Game;
    using Burst.System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Net;
    using System;

    internal class TStatics
    {
        /// <summary>
        /// Tracks with a fixed use, as indices into sMusicPath.
        /// </summary>
        public enum TMusicType
        {
            Title = 0,
        }

        public static float sGravity = -9.8f;
        public static float sMaxScore = 999999999f;
        public static float sCharacterRadius = 0.45f;
        public static float sItemRadius = 0.6f;
        public static float sShadowHeight = 0.168f;
        public static float sShadowAlphaFactor = 0.5f;
        public static float sNearPlaneDistance = 0.5f;
        public static float sFarPlaneDistance = 1000f;
        public static float sCameraPositionBlendRatio = 0.08f;
        public static float sCameraLookAtPositionBlendRatio = 0.08f;
        public static float sArcadeTotalScore;
        public static Vector3 sUpVector = Vector3.Up;
        /// <summary>
        /// One color per player slot, in the same order as sPlayerIndexName; the third entry equals
        /// sScoreColor.
        /// </summary>
        public static Color[] sPlayerColors = new Color[] { new Color(0x11, 0x32, 0xfc), Color.Red, new Color(0xff, 0xcd, 10), new Color(13, 0xe7, 7) };
        public static Color sScoreColor = new Color(0xff, 0xcd, 10);
        /// <summary>
        /// Indexed by the team number stored in sTeams, with 0 as the first team; GetTeamCounts
        /// counts any non-zero value as the second team.
        /// </summary>
        public static Color[] sTeamColors = new Color[] { Color.Blue, Color.Red };
        public static string[] sTeamNames = new string[] { "Blue Team", "Red Team" };
        public static string[] sPlayerIndexName = new string[] { "1P", "2P", "3P", "4P" };
        public static float[] sEnhancementValues = new float[] { 5f, 1f, 0.25f, 0.25f, 2f };
        /// <summary>
        /// Eight entries, one per name in sFoodNames; sScoreValues likewise has one entry per name
        /// in sScoreNames.
        /// </summary>
        public static float[] sFoodValues = new float[] { 0.5f, 1f, 1.5f, 0.8f, 0.7f, 1.2f, 1.3f, 2f };
        public static float[] sScoreValues = new float[] { 1f, 2f, 2.3f, 5f, 10f };
        public static GamerProfile[] sGamerProfiles = new GamerProfile[4];
        public static TAvatarEntity[] sAvatarEntities = new TAvatarEntity[4];
        public static PlayerIndex sPlayerIndex;
        public static string[] sGamerTags = new string[4];
        public static AvatarBodyType[] sRandomBodyType = new AvatarBodyType[4];
        public static bool[] sIsRandomBody = new bool[4];
        public static int[] sWinCount = new int[4];
        public static int[] sTeams = new int[4];
        public static TParticipationType[] sParticipationTypes = new TParticipationType[4];
        /// <summary>
        /// Every slot starts at TAIValue.Medium.
        /// </summary>
        public static TAIValue[] sVersusCPULevels = new TAIValue[] { TAIValue.Medium, TAIValue.Medium, TAIValue.Medium, TAIValue.Medium };
        public static int sGamerIndex;
        /// <summary>
        /// ClearNetworkMultiplayData sets every slot to -1.
        /// </summary>
        public static int[] sNetworkGamerIndex = new int[4];
        public static NetworkGamer[] sNetworkGamers = new NetworkGamer[4];
        public static byte[][] sAvatarDescriptions = new byte[4][];
        /// <summary>
        /// Computed once at type initialization by creating a random avatar description and reading
        /// the length of its byte array.
        /// </summary>
        public static int sAvatarDataLength = AvatarDescription.CreateRandom().Description.Length;
        public static TRankingData[] sMultiplayRecord = new TRankingData[4];
        /// <summary>
        /// The same point as sVCenter, kept in integer form.
        /// </summary>
        public static Point sCenter = new Point(640, 360);
        public static Vector2 sVCenter = new Vector2(640f, 360f);
        public static string[] sResultType = new string[] { "Heat Loss Caused", "Own Heat Loss", "Points From Item", "Snowball Thrown", "Snowball Hit Target", "Accuracy", "Max Combo", "Total Points" };
        public static float[] sArcadeScores = new float[7];
        public static string[] sItemTypeName = new string[] { "Enhancement", "Skill", "Food", "Present", "", "Misc" };
        public static string[] sMiscItemTypeName = new string[] { "", "Snow", "Music", "???" };
        public static string[] sSnowNames = new string[] { "None", "Snow", "Point Star", "Snowflake A", "Heart", "Star", "Snowflake B", "Flower" };
        public static string[] sSkillNames = new string[] { "Shaking", "Split", "Enlarge", "Speed Change", "Disappear", "Fake Split" };
        public static string[] sFoodNames = new string[] { "Coffee", "Burger", "Pizza", "Fries", "Pop Corn", "Pudding", "Log Cake", "Chicken" };
        public static string[] sScoreNames = new string[] { "Stick", "Bell", "Gingerbread Man", "Teddy Bear", "Gift" };
        public static string[] sMusicNames = new string[] { "Ding Dong Merrily On High", "Jingle Bells", "Christmas Time", "Techno Bells", "Good King Wenceslas", "Christmas Joy", "Auld Lang Syne", "Away In A Manger", "O Come All Ye Faithful", "Silent Night", "The Holly And The Ivy" };
        public static string[] sMusicPath = new string[] { "Audio/BGM/BGM_001", "Audio/BGM/BGM_002", "Audio/BGM/BGM_003", "Audio/BGM/BGM_004", "Audio/BGM/BGM_005", "Audio/BGM/BGM_006", "Audio/BGM/BGM_007", "Audio/BGM/BGM_008", "Audio/BGM/BGM_009", "Audio/BGM/BGM_010", "Audio/BGM/BGM_011" };
        /// <summary>
        /// Index into sMusicPath of the track last started through PlayMusic. PlayRandomMusic reads
        /// it to avoid picking the same track twice in a row.
        /// </summary>
        public static int sMusicIndex;
        /// <summary>
        /// Twenty-two rewards with UnlockIndex values 0 to 21 in array order, so the array position
        /// equals the value GetUnlockIndex returns. Within each category the levels climb by one
        /// from entry to entry. For example, entry 2 sets MaxMusicIndex to 6, letting
        /// PlayRandomMusic choose among tracks 0 to 6.
        /// </summary>
        public static TItemUnlocked[] sItemUnlocked = new TItemUnlocked[] { new TItemUnlocked(0, TItemType.Food, 3), new TItemUnlocked(1, TMiscItemType.Snow, 3), new TItemUnlocked(2, TMiscItemType.Music, 6), new TItemUnlocked(3, TItemType.Skill, 3), new TItemUnlocked(4, TItemType.Food, 4), new TItemUnlocked(5, TMiscItemType.Snow, 4), new TItemUnlocked(6, TItemType.Score, 1), new TItemUnlocked(7, TMiscItemType.Music, 7), new TItemUnlocked(8, TItemType.Skill, 4), new TItemUnlocked(9, TItemType.Food, 5), new TItemUnlocked(10, TMiscItemType.Snow, 5), new TItemUnlocked(11, TItemType.Score, 2), new TItemUnlocked(12, TMiscItemType.Music, 8), new TItemUnlocked(13, TItemType.Skill, 5), new TItemUnlocked(14, TItemType.Food, 6), new TItemUnlocked(15, TMiscItemType.Snow, 6), new TItemUnlocked(16, TItemType.Score, 3), new TItemUnlocked(17, TMiscItemType.Music, 9), new TItemUnlocked(18, TMiscItemType.Snow, 7), new TItemUnlocked(19, TItemType.Food, 7), new TItemUnlocked(20, TItemType.Score, 4), new TItemUnlocked(21, TMiscItemType.Music, 10) };
        /// <summary>
        /// Two first-name lists indexed by AvatarBodyType cast to int, so only body type values 0
        /// and 1 have names.
        /// </summary>
        public static string[][] sCommonPlayerNames = new string[][] { new string[] { 
            "Mary", "Patricia", "Linda", "Barbara", "Elizabeth", "Jennifer", "Maria", "Susan", "Margaret", "Dorothy", "Lisa", "Nancy", "Karen", "Betty", "Helen", "Sandra", 
            "Donna", "Carol", "Ruth", "Sharon", "Michelle", "Laura", "Sarah", "Kimberly", "Deborah"
         }, new string[] { 
            "James", "John", "Robert", "Michael", "William", "David", "Richard", "Charles", "Joseph", "Thomas", "Christopher", "Daniel", "Paul", "Mark", "Donald", "George", 
            "Kenneth", "Steven", "Edward", "Brian", "Ronald", "Anthony", "Kevin", "Jason", "Matthew"
         } };
        public static string[] sCommonPlayerSurnames = new string[] { 
            "Smith", "Clark", "Wright", "Mitchell", "Johnson", "Thomas", "Lopez", "Perez", "Williams", "Jackson", "Lewis", "Hill", "Roberts", "Jones", "White", "Lee", 
            "Scott", "Turner", "Brown", "Harris", "Walker", "Green", "Phillips", "Davis", "Martin", "Hall", "Adams", "Campbell", "Miller", "Allen", "Baker", "Parker", 
            "Wilson", "Garcia", "Young", "Evans", "Moore", "Nelson", "Edwards", "Taylor", "King", "Carter", "Collins"
         };
        /// <summary>
        /// One expression per TAnimationState value, filled in by the static constructor.
        /// </summary>
        public static AvatarExpression[] sAvatarExpressions = new AvatarExpression[(int)TAnimationState.TypeCount];

        /// <summary>
        /// Fills every slot with a random expression first, then overwrites the throw, hurt,
        /// warm-up and win states with fixed ones; reversing the order would let the random fill
        /// replace the fixed faces. States left random keep the expression drawn here for the life
        /// of the process rather than getting a fresh one per play.
        /// </summary>
        static TStatics()
        {
            for (int i = 0; i < sAvatarExpressions.Length; i++)
            {
                sAvatarExpressions[i] = CreateRandomExpression();
            }
            sAvatarExpressions[(int)TAnimationState.ThrowPrepare] = CreateAvatarExpression(AvatarEyebrow.Angry, AvatarEye.Neutral, AvatarMouth.PhoneticW);
            sAvatarExpressions[(int)TAnimationState.ThrowReleaseLight] = CreateAvatarExpression(AvatarEyebrow.Angry, AvatarEye.Neutral, AvatarMouth.Shocked);
            sAvatarExpressions[(int)TAnimationState.ThrowReleaseNormal] = CreateAvatarExpression(AvatarEyebrow.Angry, AvatarEye.Neutral, AvatarMouth.Shocked);
            sAvatarExpressions[(int)TAnimationState.ThrowReleaseHeavy] = CreateAvatarExpression(AvatarEyebrow.Angry, AvatarEye.Neutral, AvatarMouth.Shocked);
            sAvatarExpressions[(int)TAnimationState.HurtA] = CreateAvatarExpression(AvatarEyebrow.Confused, AvatarEye.LookRight, AvatarMouth.Confused);
            sAvatarExpressions[(int)TAnimationState.HurtB] = CreateAvatarExpression(AvatarEyebrow.Confused, AvatarEye.LookRight, AvatarMouth.Confused);
            sAvatarExpressions[(int)TAnimationState.HurtC] = CreateAvatarExpression(AvatarEyebrow.Confused, AvatarEye.LookRight, AvatarMouth.Confused);
            sAvatarExpressions[(int)TAnimationState.HurtD] = CreateAvatarExpression(AvatarEyebrow.Confused, AvatarEye.Yawning, AvatarMouth.PhoneticEe);
            sAvatarExpressions[(int)TAnimationState.WarmUp_A] = CreateAvatarExpression(AvatarEyebrow.Raised, AvatarEye.Laughing, AvatarMouth.PhoneticL);
            sAvatarExpressions[(int)TAnimationState.WarmUp_B] = CreateAvatarExpression(AvatarEyebrow.Raised, AvatarEye.Neutral, AvatarMouth.PhoneticL);
            sAvatarExpressions[(int)TAnimationState.WarmUp_C] = CreateAvatarExpression(AvatarEyebrow.Raised, AvatarEye.LookRight, AvatarMouth.Neutral);
            sAvatarExpressions[(int)TAnimationState.WarmUp_D] = CreateAvatarExpression(AvatarEyebrow.Confused, AvatarEye.Neutral, AvatarMouth.Laughing);
            sAvatarExpressions[(int)TAnimationState.Win_A] = CreateAvatarExpression(AvatarEyebrow.Angry, AvatarEye.Happy, AvatarMouth.Laughing);
            sAvatarExpressions[(int)TAnimationState.Win_B] = CreateAvatarExpression(AvatarEyebrow.Angry, AvatarEye.Sleeping, AvatarMouth.Confused);
            sAvatarExpressions[(int)TAnimationState.Win_C] = CreateAvatarExpression(AvatarEyebrow.Angry, AvatarEye.Blink, AvatarMouth.Laughing);
            sAvatarExpressions[(int)TAnimationState.Win_D] = CreateAvatarExpression(AvatarEyebrow.Angry, AvatarEye.Happy, AvatarMouth.PhoneticW);
            sAvatarExpressions[(int)TAnimationState.Win_E] = CreateAvatarExpression(AvatarEyebrow.Angry, AvatarEye.Happy, AvatarMouth.PhoneticW);
            sAvatarExpressions[(int)TAnimationState.Win_F] = CreateAvatarExpression(AvatarEyebrow.Neutral, AvatarEye.Sad, AvatarMouth.PhoneticDth);
            sAvatarExpressions[(int)TAnimationState.Win_G] = CreateAvatarExpression(AvatarEyebrow.Raised, AvatarEye.Laughing, AvatarMouth.Happy);
            sAvatarExpressions[(int)TAnimationState.Win_H] = CreateAvatarExpression(AvatarEyebrow.Raised, AvatarEye.LookDown, AvatarMouth.PhoneticEe);
        }

        /// <summary>
        /// Reads the profile of a signed-in gamer into the given slot. Any exception from
        /// GetProfile is swallowed, and the slot then keeps whatever it held before.
        /// </summary>
        public static void UpdateGamerProfile(int index, SignedInGamer gamer)
        {
            try
            {
                sGamerProfiles[index] = gamer.GetProfile();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resets the avatar, profile, tag, participation and random-body data for all four slots;
        /// sTeams, sWinCount and the network arrays are left as they are.
        /// </summary>
        public static void ClearCachedData()
        {
            for (int i = 0; i < 4; i++)
            {
                sAvatarEntities[i] = null;
                sGamerProfiles[i] = null;
                sGamerTags[i] = null;
                sParticipationTypes[i] = TParticipationType.None;
                sIsRandomBody[i] = false;
            }
        }

        /// <summary>
        /// Adds to the counters passed in rather than resetting them, so callers must start them at
        /// zero. Only slots with an avatar entity count: team 0 goes to teamACount and any other
        /// value to teamBCount. For example, teams {0,1,0,1} with avatars in slots 0, 1 and 2 give
        /// A 2 and B 1.
        /// </summary>
        public static void GetTeamCounts(ref int teamACount, ref int teamBCount)
        {
            for (int i = 0; i < sTeams.Length; i++)
            {
                if (sAvatarEntities[i] != null)
                {
                    if (sTeams[i] == 0)
                    {
                        teamACount++;
                    }
                    else
                    {
                        teamBCount++;
                    }
                }
            }
        }
        /// <summary>
        /// Marks every network index slot as -1, empties the gamer slots and zeroes the played and
        /// won counts of each multiplay record.
        /// </summary>
        public static void ClearNetworkMultiplayData()
        {
            for (int i = 0; i < sNetworkGamerIndex.Length; i++)
            {
                sNetworkGamerIndex[i] = -1;
            }
            for (int j = 0; j < sNetworkGamers.Length; j++)
            {
                sNetworkGamers[j] = null;
            }
            for (int k = 0; k < sMultiplayRecord.Length; k++)
            {
                sMultiplayRecord[k].MatchPlayed = 0;
                sMultiplayRecord[k].MatchWon = 0;
            }
        }

        /// <summary>
        /// Returns the first slot whose gamer is null, for example 2 when slots 0 and 1 are taken.
        /// When all four slots are filled it returns 0.
        /// </summary>
        public static int GetMinNetworkGamerIndex()
        {
            for (int i = 0; i < sNetworkGamers.Length; i++)
            {
                if (sNetworkGamers[i] == null)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Counts every non-null slot, so a gap left by an empty slot does not end the count early.
        /// </summary>
        public static int GetNetworkGamerCount()
        {
            int num = 0;
            for (int i = 0; i < sNetworkGamers.Length; i++)
            {
                if (sNetworkGamers[i] != null)
                {
                    num++;
                }
            }
            return num;
        }

        public static bool IsNetworkGamerExist(NetworkGamer gamer)
        {
            for (int i = 0; i < sNetworkGamers.Length; i++)
            {
                if (gamer == sNetworkGamers[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stores index before starting the track so sMusicIndex reflects the latest request; index
        /// must lie within sMusicPath.
        /// </summary>
        public static void PlayMusic(int index, TBaseGame baseGame)
        {
            sMusicIndex = index;
            baseGame.PlayMusic(sMusicPath[index]);
        }

        /// <summary>
        /// Draws uniformly from 0 to MaxMusicIndex inclusive, because Next's upper bound is
        /// exclusive, and redraws while the result equals the current track. With MaxMusicIndex 6
        /// and track 3 playing, the result is one of 0 to 2 or 4 to 6.
        /// </summary>
        public static void PlayRandomMusic(TBaseGame baseGame)
        {
            int index = THelper.sRandom.Next(0, TSaveData.OptionData.MaxMusicIndex + 1);
            while (index == sMusicIndex)
            {
                index = THelper.sRandom.Next(0, TSaveData.OptionData.MaxMusicIndex + 1);
            }
            PlayMusic(index, baseGame);
        }

        /// <summary>
        /// Truncates points to whole steps of 3000 and subtracts one, giving the highest
        /// sItemUnlocked position reached. For example, 2999 gives -1 (nothing unlocked), 3000
        /// gives 0, and 9500 gives 2.
        /// </summary>
        public static int GetUnlockIndex(float points)
        {
            return (int)(points / 3000f) - 1;
        }

        /// <summary>
        /// The inverse of GetUnlockIndex: item 0 needs 3000 points and item 2 needs 9000.
        /// </summary>
        public static int GetPointsToUnlock(int itemIndex)
        {
            return (itemIndex + 1) * 3000;
        }

        /// <summary>
        /// Picks body type value 0 or 1, matching the two first-name lists.
        /// </summary>
        public static string GetRandomName()
        {
            return GetRandomName((AvatarBodyType)THelper.sRandom.Next(0, 2));
        }

        /// <summary>
        /// Joins a random first name from the list for bodyType to a random surname with one space
        /// between them. Next's exclusive upper bound keeps both indices within their arrays.
        /// </summary>
        public static string GetRandomName(AvatarBodyType bodyType)
        {
            return sCommonPlayerNames[(int)bodyType][THelper.sRandom.Next(0, sCommonPlayerNames[(int)bodyType].Length)] + " " + sCommonPlayerSurnames[THelper.sRandom.Next(0, sCommonPlayerSurnames.Length)];
        }

        /// <summary>
        /// animationIndex is both the animation to play and the TAnimationState slot in
        /// sAvatarExpressions, so it must be below TypeCount.
        /// </summary>
        public static void SetAvatarAnimation(TAvatarEntity avatarEntity, int animationIndex)
        {
            avatarEntity.AnimationController.Play(animationIndex);
            avatarEntity.Expression = sAvatarExpressions[animationIndex];
        }

        /// <summary>
        /// Uses the same eyebrow and eye on both sides, giving a symmetric face.
        /// </summary>
        private static AvatarExpression CreateAvatarExpression(AvatarEyebrow eyeBrow, AvatarEye eye, AvatarMouth mouth)
        {
            return new AvatarExpression() { LeftEyebrow = eyeBrow, RightEyebrow = eyeBrow, LeftEye = eye, RightEye = eye, Mouth = mouth };
        }

        public static AvatarExpression CreateRandomExpression()
        {
            // Next's upper bound is exclusive, so the eyebrow value ranges from 0 to 4 and the eye
            // and mouth values from 0 to 13.
            return CreateAvatarExpression((AvatarEyebrow)THelper.sRandom.Next(0, 5), (AvatarEye)THelper.sRandom.Next(0, 14), (AvatarMouth)THelper.sRandom.Next(0, 14));
        }
    }
}
