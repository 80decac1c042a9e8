/*
 * Turns symbolic sound-effect kinds into cue names and hands them to TAudioManager, using each
 * enum value directly as an index into the matching name array, so enum order and array order must
 * stay in step. TCue2DType cues play without a position, while TCue3DType cues need a world
 * position. ProcessGuiSound reads the GUI manager's flags and can play several cues in the same
 * call.
 */
#region 引用名前空間
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Burst.Audio;
using Burst.GUI;
#endregion

namespace SnowWar.Game
{
    public sealed class TAudioHelper
    {
        //----------------------------------------------------------
        // 公開型
        //----------------------------------------------------------

        /// <summary>
        /// サウンド 2D を再生するときに使用するサウンド効果の列挙型。
        /// </summary>
        public enum TCue2DType
        {
            /// <summary>
            /// Each value is the index of its cue in sCue2DName, so inserting or reordering members
            /// shifts every later sound; the nine members match the nine names.
            /// </summary>
            FocusMove = 0,
            Confirm,
            Cancel,
            Change,
            Popup,
            Fight,
            Win,
            Lose,
            Clap,
        }

        public enum TCue3DType
        {
            /// <summary>
            /// Values index sCue3DName the same way; the twenty members line up with the twenty
            /// names, e.g. GetPresent = 10 gives "SE_016".
            /// </summary>
            Throw = 0,
            SnowballHit,
            SnowballHitBound,
            RunFootStep,
            RollOnSnow,
            MakeSnowball,
            GetEnhancement,
            Eat,
            Drink,
            GetSkill,
            GetPresent,
            FinishSnowball1,
            FinishSnowball2,
            FinishSnowball3,
            FinishSnowball4,
            FinishSnowball5,
            FinishSnowball6,
            FinishSnowball7,
            FinishSnowball8,
            FinishSnowball9,
        }

        //----------------------------------------------------------
        // 公開データ
        //----------------------------------------------------------

        public static string[] sCue2DName = {
            "SE_001",
            "SE_002",
            "SE_003",
            "SE_004",
            "SE_005",

            "SE_017",
            "SE_018",
            "SE_019",
            "SE_020"
        };

        public static string[] sCue3DName = {
            "SE_006",
            "SE_007",
            "SE_008",
            "SE_009",
            "SE_010",
            "SE_011",
            "SE_012",
            "SE_013",
            "SE_014",
            "SE_015",
            "SE_016",
            "SE_021",
            "SE_022",
            "SE_023",
            "SE_024",
            "SE_025",
            "SE_026",
            "SE_027",
            "SE_028",
            "SE_029",
        };

        //----------------------------------------------------------
        // コンストラクタ
        //----------------------------------------------------------

        /// <summary>
        /// TAudioHelper クラスの新しいインスタンスを初期化します。
        /// </summary>
        private TAudioHelper()
        {
            // The constructor is private, so the class is not instantiated from outside and is
            // used only through its static members.
            return;
        }

        //----------------------------------------------------------
        // 公開メソッド
        //----------------------------------------------------------

        /// <summary>
        /// GUIの都合でSEを切り替えることがある。このメソッドは
        /// GUIのイベントを取得してSEを鳴らすメソッド。
        /// </summary>
        /// <param name="guiManager">GUIマネージャー。</param>
        public static void ProcessGuiSound(TGUIManager guiManager)
        {
            if (guiManager.HasMoveFocus())
            {
                PlayCue2D(TCue2DType.FocusMove);
            }

            if (guiManager.mHasCancelAction)
            {
                PlayCue2D(TCue2DType.Cancel);
            }

            // Confirm sounds only when a layout is set; the three checks are independent, so
            // focus, cancel and confirm cues can all play in one call.
            if ((guiManager.mHasConfirmAction) && (guiManager.GUILayout != null))
            {
                PlayCue2D(TCue2DType.Confirm);
            }

            return;
        }

        /// <summary>
        /// 指定したキューを再生します。
        /// </summary>
        /// <param name="cueType">キューの種類。</param>
        public static void PlayCue2D(TCue2DType cueType)
        {
            // Win (6) reads sCue2DName[6], which is "SE_018"; a cast value outside 0 to 8 throws
            // IndexOutOfRangeException.
            TAudioManager.PlayCue2D(sCue2DName[(int)cueType]);

            return;
        }

        public static void PlayCue3D(TCue3DType cueType, ref Vector3 position)
        {
            TAudioManager.PlayCue3D(sCue3DName[(int)cueType], ref position);

            return;
        }
    }
}
