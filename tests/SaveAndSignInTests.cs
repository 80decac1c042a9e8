using System;
using System.IO;
using System.Runtime.InteropServices;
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
    public class SaveAndSignInTests : IDisposable
    {
        private readonly string mPreviousRoot = StorageDevice.RootDirectory;

        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "SnowWarTests-" + Guid.NewGuid().ToString("N"));

        public SaveAndSignInTests()
        {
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
            Assert.Null(lManager.Device);
            lManager.PromptForDevice();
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
            Assert.True(File.Exists(Path.Combine(mRoot, TSaveData.sTitleName, TSaveData.sOptionFileName)));

            TSaveData.OptionData = TOptionData.CreateDefaultData();
            TSaveData.HasLoaded = false;
            TSaveData.Load(lDevice);

            Assert.Equal(4321.5f, TSaveData.OptionData.TotalScore);
            Assert.Equal("Player1", TSaveData.OptionData.ArcadeGamerTags[0]);
            Assert.Equal(new[] { true, true, false, true }, TSaveData.OptionData.IsVibrate);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("not an options file")]
        public void MissingOrUnreadableOptionsLoadAsDefaults(string content)
        {
            StorageDevice lDevice = ChooseDevice();
            if (content != null)
            {
                using (StorageContainer lContainer = lDevice.OpenContainer(TSaveData.sTitleName))
                {
                    File.WriteAllText(Path.Combine(lContainer.Path, TSaveData.sOptionFileName), content);
                }
            }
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
            Assert.True(Guide.IsTrialMode);
            Guide.ShowMarketplace(PlayerIndex.One);
            Assert.True(Guide.IsTrialMode);
            try
            {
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
            Guide.ShowSignIn(1, false);

            SignedInGamer lGamer = Gamer.SignedInGamers[PlayerIndex.One];
            Assert.Equal("Player1", lGamer.Gamertag);
            Assert.Equal(PlayerIndex.One, lGamer.PlayerIndex);
            Assert.True(Burst.System.THelper.IsControllerSignedIn(PlayerIndex.One));
        }

        [Fact]
        public void KeysReachPadOneOnTheKeyboardsFrame()
        {
            using (TPadGame lGame = new TPadGame())
            {
                lGame.Run();

                Assert.True(lGame.IsConnectedAtFirstFrame);
                Assert.True(lGame.IsAPressedWithSpace);
                Assert.True(lGame.IsUpHeldWithI);
            }
        }

        /// <summary>
        /// Built as the program builds its game, so the virtual pad is attached in the constructor.
        /// Key events are pushed into SDL's queue, where the window's own keys would arrive.
        /// </summary>
        private sealed class TPadGame : Microsoft.Xna.Framework.Game
        {
            public bool IsConnectedAtFirstFrame { get; private set; }

            public bool IsAPressedWithSpace { get; private set; }

            public bool IsUpHeldWithI { get; private set; }

            private TInputManager mInputManager;
            private int mStep;
            private int mFrame;

            public TPadGame()
            {
                new GraphicsDeviceManager(this);
                Components.Add(new GamerServicesComponent(this));
            }

            [DllImport("libSDL2-2.0.so.0")]
            private static extern int SDL_PushEvent(byte[] sdlEvent);

            private static void PushKey(bool isDown, int scancode, int keyCode)
            {
                byte[] lEvent = new byte[56];
                BitConverter.GetBytes(isDown ? 0x300 : 0x301).CopyTo(lEvent, 0);
                lEvent[12] = (byte)(isDown ? 1 : 0);
                BitConverter.GetBytes(scancode).CopyTo(lEvent, 16);
                BitConverter.GetBytes(keyCode).CopyTo(lEvent, 20);
                SDL_PushEvent(lEvent);
            }

            protected override void Initialize()
            {
                mInputManager = new TInputManager();
                base.Initialize();
            }

            protected override void Update(GameTime gameTime)
            {
                mInputManager.Update();
                ++mFrame;
                if (mStep == 0)
                {
                    IsConnectedAtFirstFrame = mInputManager.IsGamePadConnected(PlayerIndex.One);
                    PushKey(true, 44, ' ');
                    mStep = 1;
                }
                else if (mStep == 1 && mInputManager.HasKeyPressed(Keys.Space))
                {
                    IsAPressedWithSpace = mInputManager.HasButtonPressed(PlayerIndex.One, Buttons.A);
                    PushKey(false, 44, ' ');
                    PushKey(true, 12, 'i');
                    mStep = 2;
                }
                else if (mStep == 2 && mInputManager.HasKeyPressed(Keys.I))
                {
                    mStep = 3;
                    mFrame = 0;
                }
                else if (mStep == 3 && mFrame == 5)
                {
                    GamePadState lState = mInputManager.GetGamePadState(0);
                    IsUpHeldWithI = lState.ThumbSticks.Left.Y > 0.9f && lState.DPad.Up == ButtonState.Pressed
                        && mInputManager.IsButtonDown(PlayerIndex.One, Buttons.DPadUp);
                    PushKey(false, 12, 'i');
                    Exit();
                }

                if (mFrame > 600)
                {
                    Exit();
                }
                base.Update(gameTime);
            }
        }
    }
}
