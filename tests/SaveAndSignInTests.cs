/*
 * Tests of saving options to storage and loading them back or falling back to defaults, of the
 * Guide's sign-in and trial mode, and of keyboard input reaching pad one. Each test instance
 * points StorageDevice.RootDirectory at its own temporary folder in the constructor. Dispose
 * restores the old root and deletes that folder. Save and Load take the device that ChooseDevice
 * returns, so ChooseDevice runs first in each storage test.
 */
using System;
using System.IO;
using System.Threading;
using Burst.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using SnowWar.Game;
using Xunit;

namespace SnowWar.Tests
{
    [Collection("Game")]
    public class SaveAndSignInTests : IDisposable
    {
        private readonly TGameFixture mFixture;

        /// <summary>
        /// Captured at construction, before the constructor replaces it.
        /// </summary>
        private readonly string mPreviousRoot = StorageDevice.RootDirectory;

        /// <summary>
        /// A new GUID for each test instance keeps every run in a folder of its own.
        /// </summary>
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "SnowWarTests-" + Guid.NewGuid().ToString("N"));

        public SaveAndSignInTests(TGameFixture fixture)
        {
            mFixture = fixture;
            StorageDevice.RootDirectory = mRoot;
        }

        public void Dispose()
        {
            StorageDevice.RootDirectory = mPreviousRoot;
            if (Directory.Exists(mRoot))
            {
                Directory.Delete(mRoot, true);
            }
        }

        /// <summary>
        /// Chooses the device the way the game does: prompt, then wait for the selector's answer.
        /// </summary>
        private static StorageDevice ChooseDevice()
        {
            TStorageDeviceManager lManager = new TStorageDeviceManager();
            // A new manager has no device until the prompt is answered.
            Assert.Null(lManager.Device);
            lManager.PromptForDevice();
            // The selector answers asynchronously, so Device is given up to 5 s to be set.
            Assert.True(SpinWait.SpinUntil(() => lManager.Device != null, 5000));
            return lManager.Device;
        }

        [Fact]
        public void SavedOptionsLoadBack()
        {
            StorageDevice lDevice = ChooseDevice();
            TSaveData.OptionData = TOptionData.CreateDefaultData();
            TSaveData.OptionData.TotalScore = 4321.5f;
            TSaveData.OptionData.ArcadeGamerTags[0] = "Player1";
            TSaveData.OptionData.IsVibrate[2] = false;
            TSaveData.Save(lDevice);
            // The file lands under the root, inside a folder named after the title.
            Assert.True(File.Exists(Path.Combine(mRoot, TSaveData.sTitleName, TSaveData.sOptionFileName)));

            TSaveData.OptionData = TOptionData.CreateDefaultData();
            // The data is reset to defaults and HasLoaded cleared before Load, so the values
            // asserted below can only come from the file.
            TSaveData.HasLoaded = false;
            TSaveData.Load(lDevice);

            Assert.Equal(4321.5f, TSaveData.OptionData.TotalScore);
            Assert.Equal("Player1", TSaveData.OptionData.ArcadeGamerTags[0]);
            // Only index 2 was switched off, so the other three keep their default of true.
            Assert.Equal(new[] { true, true, false, true }, TSaveData.OptionData.IsVibrate);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("not an options file")]
        public void MissingOrUnreadableOptionsLoadAsDefaults(string content)
        {
            StorageDevice lDevice = ChooseDevice();
            // Null writes no file. Any other content is written as the options file through the
            // opened container.
            if (content != null)
            {
                using (StorageContainer lContainer = lDevice.OpenContainer(TSaveData.sTitleName))
                {
                    File.WriteAllText(Path.Combine(lContainer.Path, TSaveData.sOptionFileName), content);
                }
            }
            // Set so that the check after Load shows the data was replaced.
            TSaveData.OptionData.TotalScore = 99.0f;
            TSaveData.HasLoaded = false;

            TSaveData.Load(lDevice);

            TOptionData lDefault = TOptionData.CreateDefaultData();
            Assert.Equal(lDefault.TotalScore, TSaveData.OptionData.TotalScore);
            Assert.Equal(lDefault.ArcadeScores, TSaveData.OptionData.ArcadeScores);
            Assert.Equal(lDefault.MusicVolume, TSaveData.OptionData.MusicVolume);
        }

        [Fact]
        public void TrialStaysOnUnlessTheTestSwitchesItOff()
        {
            // Trial mode is on by default, and opening the marketplace does not end it.
            Assert.True(Guide.IsTrialMode);
            Guide.ShowMarketplace(PlayerIndex.One);
            Assert.True(Guide.IsTrialMode);
            try
            {
                // Only SimulateTrialMode turns it off, and the finally restores it for later
                // tests.
                Guide.SimulateTrialMode = false;
                Assert.False(Guide.IsTrialMode);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void ShowSignInSignsInPlayer1OnPadOne()
        {
            // Signing in one gamer must put Player1 on PlayerIndex.One, which THelper must also
            // report as signed in.
            Guide.ShowSignIn(1, false);

            SignedInGamer lGamer = Gamer.SignedInGamers[PlayerIndex.One];
            Assert.Equal("Player1", lGamer.Gamertag);
            Assert.Equal(PlayerIndex.One, lGamer.PlayerIndex);
            Assert.True(Burst.System.THelper.IsControllerSignedIn(PlayerIndex.One));
        }

        /// <summary>
        /// Key events are pushed into SDL's queue, where the window's own keys would arrive; the
        /// game (idle, reading no keys) sees them through its own input manager.
        /// </summary>
        [Fact]
        public void KeysReachPadOneOnTheKeyboardsFrame()
        {
            // The pad is attached as the program builds its game, so it is there from the start.
            Assert.True(mFixture.IsPadOneConnectedAtFirstFrame);

            bool lIsAPressedWithSpace = false;
            // The key pushed as TKeys.A must show as Space on the keyboard and as A on pad one in
            // the same frame, within 60 frames.
            TKeys.Push(TKeys.A, true);
            Assert.True(mFixture.WaitUntil(game =>
            {
                lIsAPressedWithSpace = game.InputManager.HasButtonPressed(PlayerIndex.One, Buttons.A);
                return game.InputManager.HasKeyPressed(Keys.Space);
            }, 60));
            Assert.True(lIsAPressedWithSpace);

            TKeys.Push(TKeys.A, false);
            // After A is released, the key pushed as TKeys.Up must show as I. Five frames later,
            // pad one must have its left stick up past 0.9 and DPad Up held.
            TKeys.Push(TKeys.Up, true);
            Assert.True(mFixture.WaitUntil(game => game.InputManager.HasKeyPressed(Keys.I), 60));
            mFixture.WaitFrames(5);
            Assert.True(mFixture.Invoke(game =>
            {
                GamePadState lState = game.InputManager.GetGamePadState(0);
                return lState.ThumbSticks.Left.Y > 0.9f && lState.DPad.Up == ButtonState.Pressed
                    && game.InputManager.IsButtonDown(PlayerIndex.One, Buttons.DPadUp);
            }));
            // Released so the key is not left down for later tests.
            TKeys.Push(TKeys.Up, false);
        }
    }
}
