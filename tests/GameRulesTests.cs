/*
 * Tests of gameplay rules: inserting into the score table, merging rankings, the AI shooting and
 * dodging in a one-on-one duel, and the continue screen's retry. The AI tests build a fresh world
 * on the game thread through RunSeeded. RunSeeded fixes the shared random generator to seed 1 for
 * the run and resets the game afterwards. CreateDuel builds the world, and Step advances it by one
 * 1/60 s frame. The continue test drives the running game's state manager through TPad.
 */
using System;
using System.Reflection;
using Burst.System;
using Microsoft.Xna.Framework;
using SnowWar.Game;
using SnowWar.GameState;
using Xunit;

namespace SnowWar.Tests
{
    /// <summary>
    /// Shares the game fixture with the other "Game" collection classes, and xUnit runs a
    /// collection's tests one at a time.
    /// </summary>
    [Collection("Game")]
    public class GameRulesTests
    {
        private const float cStep = 1.0f / 60;

        private readonly TGameFixture mFixture;

        public GameRulesTests(TGameFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public void ScoreRecordInsertsAtItsRankAndDropsTheLastRow()
        {
            string[] lTags = { "A", "B", "C" };
            float[] lScores = { 300, 200, 100 };

            // 400 beats 300 and takes rank 0. Tags and scores shift down one row, and C with its
            // 100 drops off.
            Assert.Equal(0, TScoreRecord.AddScore("top", 400, lTags, lScores));
            Assert.Equal(new[] { "top", "A", "B" }, lTags);
            // 350 lands between 400 and 300 at rank 1, and B falls off.
            Assert.Equal(1, TScoreRecord.AddScore("mid", 350, lTags, lScores));
            Assert.Equal(new[] { "top", "mid", "A" }, lTags);
            // 301 beats A's 300 by one point and takes the last row.
            Assert.Equal(2, TScoreRecord.AddScore("low", 301, lTags, lScores));
            Assert.Equal(new float[] { 400, 350, 301 }, lScores);
            // A score equal to the last row's 301 does not get in. The result is -1 and both
            // arrays stay unchanged.
            Assert.Equal(-1, TScoreRecord.AddScore("out", 301, lTags, lScores));
            Assert.Equal(new[] { "top", "mid", "low" }, lTags);
        }

        [Fact]
        public void RankingsWithFewerGamertagsThanRowsCombineIntoOneRowEach()
        {
            // Ten gamers, each on two rows, best win rate first; the other list is the same.
            TRankingData[] Ranking()
            {
                TRankingData[] lRows = new TRankingData[20];
                for (int i = 0; i < lRows.Length; i++)
                {
                    // Row i belongs to P(i/2), so rows 0 and 1 are P0 with 10 wins and rows 18 and
                    // 19 are P9 with 1 win.
                    lRows[i] = new TRankingData { Gamertag = "P" + (i / 2), MatchPlayed = 10, MatchWon = 10 - i / 2 };
                }
                return lRows;
            }
            TMultiplayRankingData lRecord = new TMultiplayRankingData { RankingData = Ranking() };

            // After merging the same list, each gamertag must hold one row in win order with 10
            // played, not a sum. The ten rows left over must be empty with 0 played.
            lRecord.CombineData(Ranking());

            for (int i = 0; i < 10; i++)
            {
                Assert.Equal(("P" + i, 10, 10 - i), (lRecord.RankingData[i].Gamertag, lRecord.RankingData[i].MatchPlayed, lRecord.RankingData[i].MatchWon));
                Assert.Equal((string.Empty, 0), (lRecord.RankingData[10 + i].Gamertag, lRecord.RankingData[10 + i].MatchPlayed));
            }
        }

        [Fact]
        public void AIWithHighShootThrowsAtItsOpponentWithinSeconds()
        {
            float lThrownAt = RunSeeded(game =>
            {
                TGameWorld lWorld = CreateDuel(game, out TCharacter lPlayer, out TAITeamController lTeam, out TCharacter lCpu);
                lTeam.GetAIController(0).SetAttribute(TAIAttribute.Shoot, TAIValue.High);
                // 300 frames of 1/60 s make the same five seconds the assertion allows.
                for (int i = 1; i <= 300; i++)
                {
                    Step(lWorld, lTeam);
                    for (int j = 0; j < lWorld.BulletManager.BulletCount; j++)
                    {
                        // Team B stands at -Z, so a throw at the player flies towards +Z.
                        if (lWorld.BulletManager.GetBullet(j).Owner == lCpu && lWorld.BulletManager.GetBullet(j).Velocity.Z > 0)
                        {
                            // The frame number of the first throw, converted to seconds.
                            return i * cStep;
                        }
                    }
                }
                // NaN means no throw happened, and it fails the InRange check because NaN compares
                // false with both bounds.
                return float.NaN;
            });
            Assert.InRange(lThrownAt, 0, 5);
        }

        [Fact]
        public void AIWithHighDodgeDodgesMoreSnowballsThanWithLowDodge()
        {
            // Both runs start from seed 1.
            int lHigh = RunSeeded(game => CountDodges(game, TAIValue.High));
            int lLow = RunSeeded(game => CountDodges(game, TAIValue.Low));
            // High must dodge at least 6 more of the 20 snowballs than Low.
            Assert.True(lHigh > lLow + 5, "dodged " + lHigh + " with High and " + lLow + " with Low of 20");
        }

        [Fact]
        public void ContinueRetriesTheSameLevel()
        {
            TPad.Enter(mFixture, new TContinueState(3));
            TPad.Press(mFixture, TPad.A);
            Assert.True(mFixture.WaitUntil(game => game.GameStateManager.ActiveGameState is TArcadeRoadState, 120));
            object lRoad = mFixture.Invoke(game => game.GameStateManager.ActiveGameState);
            // The road state's private mLevel is read by reflection and must be 3, the level the
            // continue state was given.
            Assert.Equal(3, typeof(TArcadeRoadState).GetField("mLevel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lRoad));
            TPad.Leave(mFixture);
        }

        /// <summary>
        /// Fires 20 snowballs one by one at a computer player from 5 m and counts its dodges.
        /// </summary>
        private static int CountDodges(MainGame game, TAIValue dodge)
        {
            TGameWorld lWorld = CreateDuel(game, out TCharacter lPlayer, out TAITeamController lTeam, out TCharacter lCpu);
            lTeam.GetAIController(0).SetAttribute(TAIAttribute.Dodge, dodge);
            int lDodges = 0;
            for (int i = 0; i < 20; i++)
            {
                // Each round resets the CPU to idle with full HP, so the previous round's hit or
                // dodge does not carry over.
                lCpu.Idle();
                lCpu.HP = 100;
                // The snowball starts 5 m towards +Z from the CPU, 1.2 m up, and flies towards -Z
                // at 12 m/s. It reaches the CPU in about 0.42 s.
                Vector3 lStart = lCpu.WorldObject.Position + new Vector3(0, 1.2f, 5);
                Vector3 lVelocity = new Vector3(0, 1, -12);
                // Fired as the player's snowball.
                lWorld.BulletManager.CreateBullet(lPlayer, ref lStart, ref lVelocity, TBulletType.Normal, 0, 0.5f);
                bool lHasDodged = false;
                // One second of frames per snowball. A Dodge state on any of those frames counts
                // once.
                for (int j = 0; j < 60; j++)
                {
                    Step(lWorld, lTeam);
                    lHasDodged |= lCpu.State == TCharacterState.Dodge;
                }
                lDodges += lHasDodged ? 1 : 0;
            }
            return lDodges;
        }

        /// <summary>
        /// A player at +Z and one computer player of level Low at -Z, each with the snowballs it
        /// starts with.
        /// </summary>
        private static TGameWorld CreateDuel(MainGame game, out TCharacter player, out TAITeamController team, out TCharacter cpu)
        {
            TGameWorld lWorld = new TGameWorld(game);
            lWorld.SetupScene();
            // Team 0 stands at (0, 4) and team 1 at (0, -4). The second component is the Z the
            // shooting test relies on.
            player = lWorld.CreateCharacter(new Vector2(0, 4), 0, 0);
            cpu = lWorld.CreateCharacter(new Vector2(0, -4), 1, 1);
            team = new TAITeamController(lWorld);
            // The controller starts at Low, and each test then raises one attribute.
            team.AddAIController(cpu, TAIValue.Low);
            // Targets are assigned only once both characters exist.
            lWorld.AssignCharacterTargets();
            return lWorld;
        }

        private static void Step(TGameWorld world, TAITeamController team)
        {
            // As a match state and the game's own update run them in a frame.
            team.Update(cStep);
            world.Update(cStep);
            world.WorldManager.Update(cStep);
            world.BaseGame.SceneManager.Update(cStep);
        }

        /// <summary>
        /// Runs a duel on the game thread with the AI's random numbers seeded, then clears the
        /// scene it left.
        /// </summary>
        private T RunSeeded<T>(Func<MainGame, T> duel)
        {
            // The generator is swapped before Invoke, so the duel on the game thread draws from
            // seed 1.
            Random lRandom = THelper.sRandom;
            THelper.sRandom = new Random(1);
            try
            {
                return mFixture.Invoke(duel);
            }
            finally
            {
                // Runs even when the duel throws, so neither the seeded generator nor the duel's
                // scene carries into later tests.
                THelper.sRandom = lRandom;
                mFixture.Invoke(game => game.Reset());
            }
        }
    }
}
