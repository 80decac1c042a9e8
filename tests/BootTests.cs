/*
 * Checks the shared game's start-up order: the logo screen is active from the first update, and
 * the title follows after the logo's time, at a fixed step of 166667 ticks, or 1/60 s.
 */
using System;
using SnowWar.GameState;
using Xunit;

namespace SnowWar.Tests
{
    [Collection("Game")]
    public class BootTests
    {
        private readonly TGameFixture mFixture;

        public BootTests(TGameFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public void LogoRunsFirstAndHandsOverToTheTitleAfterItsThreeSeconds()
        {
            // A variable step gives zero here, which fails the check that follows.
            TimeSpan lStep = mFixture.Invoke(game => game.IsFixedTimeStep ? game.TargetElapsedTime : TimeSpan.Zero);
            Assert.Equal(TimeSpan.FromTicks(166667), lStep);

            var lHistory = mFixture.History;
            Assert.Equal(typeof(TLogoState), lHistory[0].State);
            Assert.Equal(1, lHistory[0].Update);
            Assert.Equal(typeof(TTitleState), lHistory[1].State);
            // 3 s on the logo, then its 0.5 s fade-out, at one fixed step per update.
            double lExpected = (3.0 + 0.5) / lStep.TotalSeconds;
            // At 1/60 s per update, 3.5 s comes to 210 updates, and two updates either way are
            // allowed.
            Assert.InRange(lHistory[1].Update - lHistory[0].Update, lExpected - 2, lExpected + 2);
        }
    }
}
