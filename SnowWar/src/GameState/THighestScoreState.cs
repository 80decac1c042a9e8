/*
 * Shows the saved top scores for either the Arcade or the Survival mode and returns to the title
 * screen on request. OnEnter loads the fonts and textures and starts the snow and ring effects.
 * Update advances a timer and both effects, then reads the gamepad. DrawInterface layers the
 * background, the snow, then a second sprite batch holding the ring effect, the score table and
 * the instruction bar. The mIsArcadeScore flag picks which pair of saved arrays DrawScores reads,
 * and the shoulder buttons flip it while the screen is open.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Burst.Game;
using Burst.Scene;
using Burst.GUI;
using Burst.Graphics;
using Burst.System;

using SnowWar.Game;

namespace SnowWar.GameState
{
    class THighestScoreState : TGameState
    {
        private SpriteFont mFont;
        private Texture2D mSkin;
        private Texture2D mTitleSkin;
        private Texture2D mBackground;
        private Texture2D mPathBackground;

        private TSnowEffector mSnowEffector;
        private TRingEffector mRingEffector;

        /// <summary>
        /// Seconds added up by Update since the state was created; it only drives the pulsing of
        /// the highlighted row.
        /// </summary>
        private float mTimer;

        public THighestScoreState()
        {
        }

        /// <summary>
        /// highLightIndex is the zero-based table row to mark with a pulsing rim, such as a score
        /// that was just entered; any value outside the drawn rows marks nothing.
        /// </summary>
        public THighestScoreState(int highLightIndex, bool isArcadeScore)
        {
            mHighLightIndex = highLightIndex;
            mIsArcadeScore = isArcadeScore;
        }
        public THighestScoreState(bool isArcadeScore)
        {
            mIsArcadeScore = isArcadeScore;
        }

        /// <summary>
        /// These initial values also apply to the other constructors, so without arguments the
        /// Arcade table is shown and no row is highlighted.
        /// </summary>
        bool mIsArcadeScore = true;
        int mHighLightIndex = -1;

        public override void OnEnter(TGameStateManager gameStateManager)
        {
            base.OnEnter(gameStateManager);

            TBaseGame game = BaseGame;
            ContentManager content = game.Content;

            mFont = content.Load<SpriteFont>("Arial");
            mSkin = content.Load<Texture2D>("Texture/AvatarSnowWar_GUI_export");
            mTitleSkin = content.Load<Texture2D>("Texture/ASW_GUI_titles");
            mBackground = content.Load<Texture2D>("Texture/ASW_GUI_Bkgd");
            mPathBackground = content.Load<Texture2D>("Texture/ASW_arcade_route");

            // The snow type is chosen at random each time the screen is entered, and PromptSnow is
            // called right after setup.
            mSnowEffector = new TSnowEffector(game);
            mSnowEffector.SetRandomSnowType();
            mSnowEffector.PromptSnow();

            mRingEffector = new TRingEffector(content.Load<Texture2D>("Texture/ring"));
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            mTimer += dt;

            mSnowEffector.Update(dt);
            mRingEffector.Update(dt);

            // Effects and the timer keep running even while CanInput blocks button handling.
            if (CanInput())
            {
                ProcessInput(dt);
            }
        }

        public override void Draw(float dt)
        {
            base.Draw(dt);
        }

        public override void DrawInterface(float dt)
        {
            base.DrawInterface(dt);

            TBaseGame game = BaseGame;
            SpriteBatch sb = BaseGame.SpriteBatch;

            // The background gets its own batch because the snow effect draws between two batches;
            // the snow ends up above the background and below the table.
            sb.Begin();
            sb.Draw(mBackground, Vector2.Zero, Color.White);
            sb.End();

            mSnowEffector.Draw();

            sb.Begin();

            mRingEffector.Draw(sb);

            DrawScores(sb);

            sb.Draw(mSkin, new Vector2(128, 590), TRects.sRect[(int)TRects.TRectType.InstructionBar], Color.White);

            sb.End();
        }

        private void ProcessInput(float dt)
        {
            TInputManager inputManager = BaseGame.InputManager;

            ProcessGamepadInput(inputManager, dt);
        }
        private void ProcessGamepadInput(TInputManager inputManager, float dt)
        {
            // B leaves for a new title state; the shoulder check below still runs in the same
            // frame.
            if (inputManager.HasButtonPressedForAll(Buttons.B))
            {
                SetActiveGameState(new TTitleState());
            }

            // Either shoulder button flips the mode, and DrawScores reads the flag every frame, so
            // the other table appears on the next draw.
            if (inputManager.HasButtonPressedForAll(Buttons.LeftShoulder) || 
                inputManager.HasButtonPressedForAll(Buttons.RightShoulder))
            {
                mIsArcadeScore = !mIsArcadeScore;
            }
        }
        private void DrawScores(SpriteBatch sb)
        {
            // The panel starts at y 155 with height 450 - 155 - 10 = 285, so it covers y 155 to
            // 440 at x 320 to 970.
            int height = 155;
            {
                Rectangle rect = new Rectangle(320, height, 650, 450-height-10);

                TGUIManager.DrawNinePartsImage(sb, mSkin, TRects.sMenuBackground, ref rect);

                Color drawColor = Color.White;

                TGUIHelper.DrawImageCentered(sb, mTitleSkin, 640, 72, ref TRects.sRect[(int)TRects.TRectType.Ranking], ref drawColor);

                sb.Draw(mSkin, new Rectangle(0, 120, 1280, 32), TRects.sRect[(int)TRects.TRectType.Black], Color.Black);

                TGUIHelper.DrawTextCentered(sb, mFont, mIsArcadeScore == true ? "Arcade" : "Survival", 120, 2.0f, 0.8f);
                
                // Names and scores are parallel arrays: row i uses gamerTags[i] and scores[i], so
                // scores needs at least as many entries as gamerTags.
                string[] gamerTags = mIsArcadeScore == true ? TSaveData.OptionData.ArcadeGamerTags : TSaveData.OptionData.SurvivalGamerTags;
                float[] scores = mIsArcadeScore == true ? TSaveData.OptionData.ArcadeScores : TSaveData.OptionData.SurvivalScores;
                int cellOffset = 10;
                // Rows are inset 2 pixels on each side and 10 from the top: the first row is at
                // (322, 165), 646 wide and 33 high. Each later row is 43 pixels lower (208, 251,
                // ...).
                rect.X += 2;
                rect.Width -= 4;
                rect.Y += cellOffset;
                rect.Height = 33;
                int cellHeight = cellOffset + rect.Height;

                Vector2 pos = Vector2.Zero;
                Color topRankColor = Color.Yellow;
                Color bottomRankColor = Color.OrangeRed;

                for (int i = 0; i < gamerTags.Length; ++i)
                {
                    sb.Draw(mSkin, rect, TRects.sRect[(int)TRects.TRectType.ButtonDarkColor], Color.Gray);

                    // Rank colours step from yellow toward orange-red by tenths: rank 1 uses 0.1
                    // of the way, and rank 10 uses 1.0, which is fully orange-red.
                    float l = (float)(i + 1) / 10;
                    Color rankColor = Color.Lerp(topRankColor, bottomRankColor, l);

                    int x = rect.X + 15;

                    TGUIHelper.DrawNumber(sb, mSkin, i + 1, x, rect.Y + 3, rankColor);

                    // Rows are counted from zero, so a highlight index of 0 marks rank 1.
                    if (i == mHighLightIndex)
                    {
                        pos.X = x - 30;
                        pos.Y = rect.Y + 15;

                        // The scale swings between 0.8 and 1.0. With the factor of 10 on the
                        // timer, one full pulse takes about 0.63 seconds.
                        float s = 0.9f + 0.1f * (float)Math.Sin(mTimer * 10f);

                        // The rim is scaled around the point (17.5, 17.5) of its source rectangle,
                        // so it pulses around pos, 30 pixels left of the rank number and 15 below
                        // the row top.
                        sb.Draw(mSkin, pos, TRects.sRect[(int)TRects.TRectType.WhiteRim], Color.White, 0, new Vector2(17.5f), s, SpriteEffects.None, 0f);
                    }

                    x += 50;

                    pos.X = x;
                    pos.Y = rect.Y + 3;

                    TGUIManager.DrawStringWithOutline(sb, mFont, gamerTags[i], ref pos, Color.White, 2f, 0.8f);

                    // Scores are stored as floats and truncated toward zero for display.
                    int score = (int)scores[i];
                    int digit = THelper.GetDigitCount(score);

                    // Numbers are right-aligned assuming 20 pixels per digit, leaving 80 pixels
                    // for the word after them. For 1234 the right edge is 322 + 646 = 968, so x =
                    // 968 - 80 - 80 = 808, and "points" starts at 888.
                    x= rect.X + rect.Width - digit * 20 - 80;
                    TGUIHelper.DrawNumber(sb, mSkin, score, x, rect.Y + 3, rankColor);

                    pos.X = rect.X + rect.Width - 80;

                    TGUIManager.DrawStringWithOutline(sb, mFont,"points", ref pos, Color.White, 1.5f, 0.8f);

                    // The rows keep stacking for every entry, so the table height grows with the
                    // number of saved names.
                    rect.Y += cellHeight;
                }

                // draw buttons
                pos.X = 870;
                pos.Y = 595;
                TGUIHelper.DrawButtonInstruction(sb, mSkin, mFont, ref pos, TRects.TButtonRectType.B, "Exit");

                pos.X = 370;
                pos.Y = 595;
                TGUIHelper.DrawButtonInstruction(sb, mSkin, mFont, ref pos, TRects.TButtonRectType.RB, "Toggle Ranking Type");

                // pos.Y is still 595, so an extra RB button sprite is drawn at x 320, left of the
                // toggle instruction.
                pos.X = 320;
                sb.Draw(mSkin, pos, TRects.sButtonRect[(int)TRects.TButtonRectType.RB], drawColor);
            }
        }
    }
}
