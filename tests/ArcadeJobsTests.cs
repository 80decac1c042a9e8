using System;
using Burst.Game;
using Burst.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using SnowWar.Game;
using SnowWar.GameState;
using Xunit;

namespace SnowWar.Tests
{
    /// <summary>
    /// Arcade and survival runs as a player plays them, with the pad driven from the keyboard.
    /// A match is decided by freezing the losing team through the game's own hit rule.
    /// </summary>
    [Collection("Game")]
    public class ArcadeJobsTests : IDisposable
    {
        private readonly TGameFixture mFixture;

        private readonly TOptionData mOptionData = TSaveData.OptionData;

        public ArcadeJobsTests(TGameFixture fixture)
        {
            mFixture = fixture;
            TSaveData.OptionData = TOptionData.CreateDefaultData();
            TStatics.ClearCachedData();
            TStatics.sPlayerIndex = PlayerIndex.One;
            // The ranking and survival saves wait for a storage device.
            mFixture.Invoke(game =>
            {
                if (game.StorageDeviceManager.Device == null)
                {
                    game.StorageDeviceManager.PromptForDevice();
                }
            });
            Assert.True(mFixture.WaitUntil(game => game.StorageDeviceManager.Device != null, 300));
        }

        public void Dispose()
        {
            TPad.Leave(mFixture);
            TSaveData.OptionData = mOptionData;
            Guide.SimulateTrialMode = true;
            TStatics.ClearCachedData();
            Array.Clear(TStatics.sArcadeScores);
            TStatics.sArcadeTotalScore = 0;
        }

        [Fact]
        public void WonLevelCountsItsScoreShowsTheUnlockAndGoesOnToTheNextStop()
        {
            TSaveData.OptionData.TotalScore = 2990;

            PlayLevel(1, true);

            Assert.True(mFixture.WaitUntil(game => game.GameStateManager.ActiveGameState is TShowUnlockedItemState, 120));
            Assert.True(TStatics.sArcadeScores[0] > 10);
            Assert.Equal(2990 + TStatics.sArcadeScores[0], TSaveData.OptionData.TotalScore);
            // The first 3000-point step unlocks item 0, a fourth food.
            Assert.Equal(0, TSaveData.OptionData.UnlockIndex);
            Assert.Equal(3, TSaveData.OptionData.MaxFoodIndex);

            // The screen takes A after its first second.
            mFixture.WaitFrames(70);
            TPad.Press(mFixture, TPad.A);
            Assert.True(mFixture.WaitUntil(game => game.GameStateManager.ActiveGameState is TArcadeRoadState, 120));
            Assert.Equal(2, TKeys.Field<int>(mFixture.Invoke(game => game.GameStateManager.ActiveGameState), "mLevel"));
            Assert.Equal(3, LoadSaved().MaxFoodIndex);
        }

        [Fact]
        public void LostLevelOffersToContinueAndGivingUpEndsTheRunWithItsScores()
        {
            TStatics.sArcadeScores[0] = 800;
            TStatics.sArcadeTotalScore = 800;

            PlayLevel(2, false);

            Assert.True(mFixture.WaitUntil(game => game.GameStateManager.ActiveGameState is TContinueState screen && screen.CanInput(), 600));
            // A lost level adds nothing to the lifetime total.
            Assert.Equal(0, TSaveData.OptionData.TotalScore);
            TPad.Press(mFixture, TPad.B);
            Assert.True(mFixture.WaitUntil(game => game.GameStateManager.ActiveGameState is TArcadeEndState, 120));
        }

        [Fact]
        public void LastLevelWonEntersTheRunInTheRankingAndSavesIt()
        {
            Guide.SimulateTrialMode = false;
            TSaveData.OptionData.UnlockIndex = TStatics.sItemUnlocked.Length - 1;
            for (int i = 0; i < 6; i++)
            {
                TStatics.sArcadeScores[i] = 2000;
            }
            TStatics.sArcadeTotalScore = 12000;

            PlayLevel(7, true);

            Assert.True(mFixture.WaitUntil(game => game.GameStateManager.ActiveGameState is TArcadeEndState, 120));
            float lTotal = 12000 + TStatics.sArcadeScores[6];
            // Stage scores, total, ranking message, then save and leave.
            for (int i = 0; i < 4; i++)
            {
                TPad.Press(mFixture, TPad.A);
            }
            Assert.True(mFixture.WaitUntil(game => game.GameStateManager.ActiveGameState is THighestScoreState, 120));
            // Defaults run 15000, 13642, 12284, ...: the run takes the third row.
            string lTag = TStatics.sGamerTags[0];
            Assert.Equal(lTag, TSaveData.OptionData.ArcadeGamerTags[2]);
            Assert.Equal(lTotal, TSaveData.OptionData.ArcadeScores[2]);
            Assert.Equal(lTag, LoadSaved().ArcadeGamerTags[2]);
        }

        [Fact]
        public void SurvivalResultEntersTheTableAtItsRowHighlightedAndSaved()
        {
            for (int i = 0; i < 10; i++)
            {
                TSaveData.OptionData.SurvivalScores[i] = (i < 4) ? 1000000 : 0;
            }
            TPad.Enter(mFixture, new TSurvivalPrepareFightState());
            TPad.Press(mFixture, TPad.Return);
            TSurvivalState lSurvival = null;
            Assert.True(mFixture.WaitUntil(game => (lSurvival = game.GameStateManager.ActiveGameState as TSurvivalState) != null, 600));

            Decide(lSurvival, 0);
            Assert.True(mFixture.WaitUntil(game => game.GameStateManager.ActiveGameState is THighestScoreState, 120));
            THighestScoreState lTable = (THighestScoreState)mFixture.Invoke(game => game.GameStateManager.ActiveGameState);
            Assert.Equal(4, TKeys.Field<int>(lTable, "mHighLightIndex"));
            Assert.False(TKeys.Field<bool>(lTable, "mIsArcadeScore"));
            Assert.Equal(TStatics.sGamerTags[0], TSaveData.OptionData.SurvivalGamerTags[4]);
            Assert.True(TSaveData.OptionData.SurvivalScores[4] > 0);
            Assert.Equal(TStatics.sGamerTags[0], LoadSaved().SurvivalGamerTags[4]);
        }

        /// <summary>
        /// From the road stop through the intro into the match, which the given result ends;
        /// then the three A presses of the result screen.
        /// </summary>
        private void PlayLevel(int level, bool isWon)
        {
            TPad.Enter(mFixture, new TArcadeRoadState(level));
            // The first A may only finish the slide to the stop; Enter skips the intro (Start would
            // pause a match that has already begun).
            for (int i = 0; i < 3 && mFixture.Invoke(game => game.GameStateManager.ActiveGameState) is TArcadeRoadState; i++)
            {
                TPad.Press(mFixture, TPad.A);
                mFixture.WaitUntil(game => !(game.GameStateManager.ActiveGameState is TArcadeRoadState), 60);
            }
            Assert.True(mFixture.WaitUntil(game => game.GameStateManager.ActiveGameState is TArcadeState
                || game.GameStateManager.ActiveGameState.CanInput(), 600));
            TPad.Press(mFixture, TPad.Return);
            TArcadeState lArcade = null;
            Assert.True(mFixture.WaitUntil(game => (lArcade = game.GameStateManager.ActiveGameState as TArcadeState) != null, 600));
            Decide(lArcade, isWon ? 1 : 0);
        }

        /// <summary>
        /// Freezes the losing team once play has begun, waits for the result screen and presses A
        /// to count the score up, to finish counting and to go on.
        /// </summary>
        private void Decide(TGameState match, int losingTeam)
        {
            Assert.True(mFixture.WaitUntil(game => TKeys.Field<TGameStatus>(match, "mGameStatus") == TGameStatus.Playing, 600));
            mFixture.Invoke(game =>
            {
                TGameWorld lWorld = TKeys.Field<TGameWorld>(match, "mGameWorld");
                for (int i = 0; i < lWorld.GetCharacterCount(losingTeam); i++)
                {
                    Vector3 lVelocity = Vector3.Zero;
                    lWorld.GetCharacter(losingTeam, i).Hurt(null, 1000, 0, ref lVelocity);
                }
            });
            Assert.True(mFixture.WaitUntil(game => TKeys.Field<TGameStatus>(match, "mGameStatus") == TGameStatus.Ended, 600));
            // A count-up that has already finished by itself takes one press less.
            for (int i = 0; i < 3 && !match.IsGameExiting; i++)
            {
                TPad.Press(mFixture, TPad.A);
            }
        }

        private TOptionData LoadSaved()
        {
            return TOptionData.Load(mFixture.Invoke(game => game.StorageDeviceManager.Device), TSaveData.sTitleName, TSaveData.sOptionFileName);
        }
    }

    /// <summary>
    /// Pad buttons pressed through their keys on the keyboard pad, and screens entered as the
    /// game enters them.
    /// </summary>
    internal static class TPad
    {
        public static readonly (int Scancode, int Key) A = (44, ' '), B = (42, '\b'), Return = (40, '\r');

        /// <summary>
        /// The menus' snow draws with the camera of the screen before, as the title leaves one.
        /// </summary>
        public static void Enter(TGameFixture fixture, TGameState state)
        {
            fixture.Invoke(game =>
            {
                if (game.ActiveCamera == null)
                {
                    TTargetCamera lCamera = new TTargetCamera(new Vector3(0, 5, 10), Vector3.Zero);
                    lCamera.SetFOV(MathHelper.PiOver4, game.Viewport.AspectRatio, 0.1f, 100);
                    game.SetCamera(lCamera);
                }
                game.GameStateManager.SetActiveGameState(state);
            });
            Assert.True(fixture.WaitUntil(game => game.GameStateManager.ActiveGameState == state && state.CanInput(), 600));
        }

        public static void Leave(TGameFixture fixture)
        {
            Enter(fixture, new TGameFixture.TIdleState());
        }

        public static void Press(TGameFixture fixture, (int Scancode, int Key) key)
        {
            TKeys.Push(key, true);
            fixture.WaitFrames(3);
            TKeys.Push(key, false);
            fixture.WaitFrames(3);
        }
    }
}
