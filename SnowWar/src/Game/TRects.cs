/*
 * Holds fixed pixel rectangles (x, y, width and height, as XNA Rectangle values) in public static
 * arrays, with nested enums whose member order serves as indexes into those arrays. Most arrays
 * are filled by field initializers. The static constructor then computes the nation flag grid. The
 * runtime finishes both before any static member of the class is first used, so every array is
 * populated by the time callers read it. The arrays are never reassigned or edited in this file,
 * but they are public and mutable.
 */
using Microsoft.Xna.Framework;

namespace SnowWar.Game
{
    /// <summary>
    /// Pure static data: the class has no instances, methods or state beyond these tables and the
    /// enums that index them.
    /// </summary>
    public static class TRects
    {
        /// <summary>
        /// A member's position is its index into sRect, so Button is element 0, White is element 8
        /// and sessionItem is element 87.
        /// </summary>
        public enum TRectType
        {
            Button,
            FocusedButton,
            MiddleButton,
            FocusedMiddleButton,
            LargeButton,
            FocusedLargeButton,
            QuaterWhite,
            SemiWhite,
            White,
            Snowman,
            QuestionMark,
            BlackCircle,
            WhiteRim,
            Star,
            LevelMark,
            LevelMarkOverlay,
            YouAreHere,
            Clear,
            TalkBubble,
            Total,
            Time,
            AltarOfGems,
            BowlingX,
            Gamerbots,
            Logo,
            CopyRight,
            Overlay,
            Win,
            ThermometerFrame,
            ThermoHead,
            ThermoTail,
            SnowBall,
            GamerPictureOverlay,
            PowerbarFrame,
            Powerbar,
            SnowBallFrame,
            Pts,
            Ready,
            Fight,
            BlueTeam,
            RedTeam,
            Winner,
            GameOver,
            Continue,
            TargetMark,
            ItemUnlocked,
            Arcade,
            MyRecord,
            SnowballFight,
            Versus,
            Option,
            Credits,
            NowLoading,
            Game,
            Ranking,
            Traning,
            SnowballLogo,
            SnowballLight,
            FightLogo,
            AvatarWave,
            Avatar_man,
            BEnum,
            Black,
            ButtonDarkColor,
            Circle,
            Coin,
            CongraturationText,
            Crown,
            Flag,
            InstructionBar,
            MenuHeader,
            MenuPanelBlack,
            MultiplayTitle,
            Next,
            RectBlack,
            ResultP0,
            ResultTitle,
            Score,
            SemiBlack,
            TextBackground,
            TimerBg,
            TransDark,
            TryAgainText,
            WhiteSnow,
            border,
            green,
            home,
            sessionItem,
            /// <summary>
            /// Not a piece of its own: its value, 88, equals the length of sRect, so it works as
            /// the table size or a loop bound.
            /// </summary>
            TypeCount
        }
        
        /// <summary>
        /// Eleven members, as many as sButtonRect has entries, so casting any member to int gives
        /// an in-range index there, from A at 0 to Back at 10.
        /// </summary>
        public enum TButtonRectType
        {
            A, B, X, Y ,LB, RB, LT, RT, DPad, Start, Back
        }
        
        /// <summary>
        /// Order must match sRects[...][i]: the left (top), middle and right (bottom) pieces of a bar.
        /// </summary>
        public enum TSubRectType
        {
            LeftRect,
            MiddleRect,
            RightRect
        }

        /// <summary>
        /// Six members, as many as sRects has rows, so any member cast to int is a valid row index.
        /// Rows 2 and 4 (LargeFrame and PopupDialog by position) hold identical rectangles.
        /// </summary>
        public enum TRectsType
        {
            SmallFrame,
            MiddleFrame,
            LargeFrame,
            BlackFrame,
            PopupDialog,
            ItemUnlock
        }
        
        /// <summary>
        /// Indexed by TRectType, so entry order must match the enum exactly; the entries line up
        /// one-for-one with the members before TypeCount. Inserting or removing an enum member
        /// without adding or removing a rectangle at the same position shifts every later piece.
        /// </summary>
        public static Rectangle[] sRect=new Rectangle[]{
            new Rectangle(9, 452, 156, 28), 
            new Rectangle(9, 413, 177, 34), 
            new Rectangle(9, 374, 194, 34), 
            new Rectangle(9, 327, 221, 42), 
            new Rectangle(9, 289, 321, 34), 
            new Rectangle(9, 243, 347, 42), 
            new Rectangle(200, 425, 20, 20), 
            new Rectangle(255, 425, 20, 20), 
            new Rectangle(310, 425, 20, 20), 
            new Rectangle(89, 80, 64, 64), 
            new Rectangle(382, 330, 64, 64), 
            new Rectangle(438, 225, 64, 64), 
            new Rectangle(401, 212, 30, 30), 
            new Rectangle(391, 245, 35, 35), 
            new Rectangle(561, 242, 44, 44), 
            new Rectangle(508, 239, 49, 49), 
            new Rectangle(309, 154, 138, 54), 
            new Rectangle(309, 108, 90, 45), 
            new Rectangle(451, 292, 193, 109), 
            new Rectangle(464, 114, 53, 36), 
            new Rectangle(408, 114, 48, 36), 
            new Rectangle(506, 408, 82, 108), 
            new Rectangle(589, 408, 82, 108), 
            new Rectangle(589, 112, 82, 108), 
            new Rectangle(450, 155, 136, 66), 
            new Rectangle(540, 117, 28, 28), 
            new Rectangle(218, 375, 126, 29), 
            new Rectangle(617, 243, 49, 40), 
            new Rectangle(0, 0, 260, 39), 
            new Rectangle(0, 39, 32, 39), 
            new Rectangle(35, 54, 10, 9), 
            new Rectangle(106, 44, 22, 23), 
            new Rectangle(160, 44, 66, 66), 
            new Rectangle(229, 43, 19, 74), 
            new Rectangle(136, 45, 15, 15),
            new Rectangle(252, 40, 20, 81), 
            new Rectangle(347, 213, 46, 30), 
            new Rectangle(6, 405, 219, 131), 
            new Rectangle(276, 10, 231, 137), 
            new Rectangle(234, 291, 247, 113), 
            new Rectangle(4, 291, 227, 113), 
            new Rectangle(225, 405, 263, 130), 
            new Rectangle(5, 679, 350, 127), 
            new Rectangle(5, 544, 350, 127), 
            new Rectangle(414, 205, 28, 25), 
            new Rectangle(2, 1, 336, 68), 
            new Rectangle(247, 71, 162, 68), 
            new Rectangle(2, 71, 236, 68), 
            new Rectangle(2, 141, 345, 68), 
            new Rectangle(2, 211, 142, 68), 
            new Rectangle(149, 211, 162, 68), 
            new Rectangle(312, 211, 162, 68), 
            new Rectangle(2, 281, 332, 68), 
            new Rectangle(337, 281, 125, 68), 
            new Rectangle(2, 351, 183, 68), 
            new Rectangle(185, 351, 183, 68), 
            new Rectangle(0, 0, 445, 257), 
            new Rectangle(0, 257, 445, 232), 
            new Rectangle(0, 490, 212, 110), 
            new Rectangle(225, 510, 121, 73),
            new Rectangle(700, 600, 64, 64),
            new Rectangle(0, 620, 1024, 40),
            new Rectangle(700, 680, 20, 20),
            new Rectangle(730, 680, 20, 20),
            new Rectangle(770, 600, 66, 66),
            new Rectangle(840, 600, 40, 40),
            new Rectangle(0, 820, 640, 100),
            new Rectangle(890, 600, 48, 40),
            new Rectangle(940, 600, 50, 38),
            new Rectangle(0, 660, 1024, 40),
            new Rectangle(0, 930, 420, 45),
            new Rectangle(760, 680, 20, 20),
            new Rectangle(0, 980, 420, 68),
            new Rectangle(430, 930, 200, 60),
            new Rectangle(790, 680, 20, 20),
            new Rectangle(640, 820, 340, 90),
            new Rectangle(430, 980, 340, 68),
            new Rectangle(700, 710, 100, 36),
            new Rectangle(820, 680, 20, 20),
            new Rectangle(850, 680, 20, 20),
            new Rectangle(810, 710, 150, 60),
            new Rectangle(880, 680, 20, 20),
            new Rectangle(640, 920, 380, 100),
            new Rectangle(960, 680, 64, 64),
            new Rectangle(910, 680, 20, 20),
            new Rectangle(940, 680, 20, 20),
            new Rectangle(0, 700, 1024, 40),
            new Rectangle(970, 750, 20, 20)
        };
        
        /// <summary>
        /// Each row holds three pieces, ordered as TSubRectType. In rows 0 to 2 and row 4 the
        /// pieces are stacked vertically. In row 0 the top piece spans y 2 to 47, the middle spans
        /// 42 to 62 (overlapping the top by 5 pixels), and the bottom starts at 84. Row 3 instead
        /// sets three 20×34 pieces side by side at x 306, 326 and 350. Row 5 stacks its pieces with
        /// no overlap: 0 to 260, 260 to 280 and 280 to 300.
        /// </summary>
        public static Rectangle[][] sRects=new Rectangle[][]{
            new Rectangle[]{new Rectangle(431, 2, 218, 45), new Rectangle(431, 42, 218, 20), new Rectangle(431, 84, 218, 20)}, 
            new Rectangle[]{new Rectangle(3, 106, 302, 45), new Rectangle(3, 146, 302, 20), new Rectangle(3, 188, 302, 20)}, 
            new Rectangle[]{new Rectangle(3, 2, 422, 45), new Rectangle(3, 42, 422, 20), new Rectangle(3, 84, 422, 20)}, 
            new Rectangle[]{new Rectangle(306, 328, 20, 34), new Rectangle(326, 328, 20, 34), new Rectangle(350, 328, 20, 34)},
            new Rectangle[]{new Rectangle(3, 2, 422, 45), new Rectangle(3, 42, 422, 20), new Rectangle(3, 84, 422, 20)},
            new Rectangle[]{new Rectangle(600, 0, 180, 260), new Rectangle(600, 260, 180, 20), new Rectangle(600, 280, 180, 20)}
        };
        
        /// <summary>
        /// Sixteen pieces in three horizontal bands: y 196, y 154, and y 238 for the last four,
        /// which are 50 pixels tall instead of 38. Element 0 sits at x 448, the right end of its
        /// band, ahead of the pieces that start at x 3.
        /// </summary>
        public static Rectangle[] sEventMessageRects=new Rectangle[]{new Rectangle(448, 196, 62, 38),
                            new Rectangle(3, 196, 58, 38),
                            new Rectangle(61, 196, 111, 38),
                            new Rectangle(172, 196, 116, 38),
                            new Rectangle(288, 196, 83, 38),
                            new Rectangle(376, 196, 29, 38),
                            new Rectangle(5, 154, 59, 38),
                            new Rectangle(65, 154, 54, 38),
                            new Rectangle(119, 154, 78, 38),
                            new Rectangle(198, 154, 112, 38),
                            new Rectangle(309, 154, 89, 38),
                            new Rectangle(398, 154, 83, 38),
                            new Rectangle(5, 238, 138, 50),
                            new Rectangle(145, 238, 109, 50),
                            new Rectangle(254, 238, 113, 50),
                            new Rectangle(367, 238, 85, 50)};
        
        /// <summary>
        /// Ten equal 24×31 cells on one row, spaced 30 pixels apart. Element i starts at x = 9 +
        /// 30·i, so element 7 is at x 219 and each cell is 6 pixels from its neighbour.
        /// </summary>
        public static Rectangle[] sDigitRect=new Rectangle[]{new Rectangle(9, 211, 24, 31), 
            new Rectangle(39, 211, 24, 31), 
            new Rectangle(69, 211, 24, 31), 
            new Rectangle(99, 211, 24, 31), 
            new Rectangle(129, 211, 24, 31), 
            new Rectangle(159, 211, 24, 31), 
            new Rectangle(189, 211, 24, 31), 
            new Rectangle(219, 211, 24, 31), 
            new Rectangle(249, 211, 24, 31), 
            new Rectangle(279, 211, 24, 31)}; 
        
        /// <summary>
        /// All eleven pieces share y 482 and height 85, but their widths range from 34 to 54.
        /// Placement therefore has to use each element's own width rather than a fixed step.
        /// </summary>
        public static Rectangle[] sButtonRect=new Rectangle[]{new Rectangle(10, 482, 35, 85), 
            new Rectangle(48, 482, 35, 85), 
            new Rectangle(86, 482, 35, 85), 
            new Rectangle(124, 482, 35, 85), 
            new Rectangle(162, 482, 49, 85), 
            new Rectangle(215, 482, 49, 85), 
            new Rectangle(266, 482, 34, 85), 
            new Rectangle(301, 482, 34, 85), 
            new Rectangle(338, 482, 44, 85), 
            new Rectangle(387, 482, 54, 85), 
            new Rectangle(444, 482, 54, 85)}; 
        
        /// <summary>
        /// Nine 30×30 pieces listed row by row in a 3×3 layout, with columns at x 421, 443 and 468
        /// and rows at y 406, 429 and 452. The step between neighbours is 22 to 25 pixels, less
        /// than the 30-pixel size, so adjacent pieces overlap in the source.
        /// </summary>
        public static Rectangle[] sFocusFrame=new Rectangle[]{new Rectangle(421, 406, 30, 30), 
                                  new Rectangle(443, 406, 30, 30), 
                                  new Rectangle(468, 406, 30, 30), 
                                  new Rectangle(421, 429, 30, 30), 
                                  new Rectangle(443, 429, 30, 30), 
                                  new Rectangle(468, 429, 30, 30), 
                                  new Rectangle(421, 452, 30, 30), 
                                  new Rectangle(443, 452, 30, 30), 
                                  new Rectangle(468, 452, 30, 30)}; 
        
        /// <summary>
        /// Same row-by-row 3×3 layout as sFocusFrame, but with 20×20 pieces at columns 361, 376 and
        /// 393 and rows 417, 432 and 449. Steps of 15 to 17 pixels again make neighbouring pieces
        /// overlap.
        /// </summary>
        public static Rectangle[] sMenuBackground=new Rectangle[]{new Rectangle(361, 417, 20, 20), 
            new Rectangle(376, 417, 20, 20), 
            new Rectangle(393, 417, 20, 20), 
            new Rectangle(361, 432, 20, 20), 
            new Rectangle(376, 432, 20, 20), 
            new Rectangle(393, 432, 20, 20), 
            new Rectangle(361, 449, 20, 20), 
            new Rectangle(376, 449, 20, 20), 
            new Rectangle(393, 449, 20, 20)}; 
        
        /// <summary>
        /// Null after its declaration and filled only by the static constructor. Code outside the
        /// class never observes it null, because that constructor runs before any static member is
        /// first accessed.
        /// </summary>
        public static Rectangle[] sNationFlags;
        
        static TRects()
        {   
            // Grid origin, cell pitch and cell size. The pitch exceeds the size by 10 pixels
            // horizontally and 4 vertically, leaving those gaps between adjacent flags.
            Point initFlag = new Point(9,4);
            Point flagGap = new Point(60, 42);
            Point flagSize = new Point(50, 38);
            
            // Seventeen flags at four per row: indexes 0 to 15 fill four full rows, and index 16
            // sits alone in a fifth row.
            sNationFlags = new Rectangle[17];
            for(int i=0;i<sNationFlags.Length;++i)
            {
                // Row-major split of the index: column = i % 4, row = i / 4. For i = 5 this gives
                // column 1 and row 1, so the flag is at (9 + 60, 4 + 42) = (69, 46). For i = 16 it
                // gives column 0 and row 4, at (9, 172). Every flag is 50×38.
                int x = i%4;
                int y = i/4;
                sNationFlags[i] = new Rectangle(initFlag.X+x*flagGap.X, initFlag.Y+y*flagGap.Y, flagSize.X, flagSize.Y);
            }

        }
    }
}
