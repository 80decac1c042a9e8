using System;
using System.IO;
using System.Runtime.InteropServices;
using Burst.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using SnowWar.Game;
using SnowWar.GameState;
using Xunit;

namespace SnowWar.Tests
{
    /// <summary>
    /// The title and the screens it opens, driven as a player drives them: keys pushed into SDL
    /// reach the program's keyboard pad (pad One), one frame down and then up. Catch-up is held to
    /// 0.1 s a frame, so a held direction never reaches the menus' 0.4 s repeat.
    /// </summary>
    [Collection("Game")]
    public class TitleJobsTests : IDisposable
    {
        private readonly TGameFixture mFixture;
        private readonly TimeSpan mMaxElapsedTime;
        private readonly TOptionData mOptionData = TSaveData.OptionData;
        private readonly bool[] mIsVibrate = (bool[])TSaveData.OptionData.IsVibrate.Clone();
        private readonly string mOptionFile = Path.Combine(StorageDevice.RootDirectory, TSaveData.sTitleName, TSaveData.sOptionFileName);

        public TitleJobsTests(TGameFixture fixture)
        {
            mFixture = fixture;
            mMaxElapsedTime = fixture.Invoke(game => game.MaxElapsedTime);
            fixture.Invoke(game => game.MaxElapsedTime = TimeSpan.FromSeconds(0.1));
            File.Delete(mOptionFile);
        }

        public void Dispose()
        {
            Guide.SimulateTrialMode = true;
            mFixture.Invoke(game =>
            {
                game.MaxElapsedTime = mMaxElapsedTime;
                TSaveData.OptionData = mOptionData;
                mIsVibrate.CopyTo(TSaveData.OptionData.IsVibrate, 0);
                TSaveData.HasLoaded = true;
                game.IsMusicEnabled = mOptionData.IsMusicEnabled;
                game.SetMusicVolume(mOptionData.MusicVolume);
                game.GameStateManager.SetActiveGameState(new TGameFixture.TIdleState());
            });
            Assert.True(mFixture.WaitUntil(game => game.GameStateManager.ActiveGameState is TGameFixture.TIdleState, 600));
            File.Delete(mOptionFile);
        }

        [Fact]
        public void TitleLoadsTheSavedOptionsFromTheDeviceAndAppliesTheMusicSettings()
        {
            mFixture.Invoke(game =>
            {
                TSaveData.OptionData = TOptionData.CreateDefaultData();
                TSaveData.OptionData.AILevel = TAIValue.High;
                TSaveData.OptionData.IsMusicEnabled = false;
                TSaveData.OptionData.MusicVolume = 0.25f;
                TSaveData.Save(game.StorageDeviceManager.Device);
                TSaveData.OptionData = TOptionData.CreateDefaultData();
                TSaveData.HasLoaded = false;
            });

            Enter(new TTitleState());

            mFixture.Invoke(game =>
            {
                Assert.True(TSaveData.HasLoaded);
                Assert.Equal(TAIValue.High, TSaveData.OptionData.AILevel);
                Assert.False(game.IsMusicEnabled);
                Assert.NotEqual(MediaState.Playing, MediaPlayer.State);
                Assert.Equal(0.25f, MediaPlayer.Volume);
                // The world behind the menu is up, seen through the title's camera.
                Assert.NotNull(game.ActiveCamera);
                Assert.NotNull(game.WorldManager);
            });
        }

        [Fact]
        public void GameSubmenuOffersPurchaseForVersusAndLiveAndSignsInForArcade()
        {
            Enter(new TTitleState());

            // Game opens its submenu at Arcade; in trial LIVE Multiplay and Versus stay on the title.
            Press(" k ");
            Press("k ");
            Assert.True(IsStillIn<TTitleState>());
            Assert.True(Guide.IsTrialMode);

            // Arcade first signs the pad in, then starts the run.
            bool lIsSignedIn = Gamer.SignedInGamers[PlayerIndex.One] != null;
            Press("ii ");
            if (!lIsSignedIn)
            {
                Assert.True(IsStillIn<TTitleState>());
                Assert.Equal("Player1", Gamer.SignedInGamers[PlayerIndex.One].Gamertag);
                Press(" ");
            }
            Assert.True(mFixture.WaitUntil(game => game.GameStateManager.ActiveGameState is TArcadeRoadState, 600));
        }

        [Fact]
        public void OptionsPopupChangesTheSettingsAndOnlyItsOpenerClosesAndSavesIt()
        {
            TSaveData.OptionData.AILevel = TAIValue.Medium;
            Enter(new TTitleState());
            // A second pad, which takes the first free player index.
            IntPtr lPad = IntPtr.Zero;
            int lDevice = -1;
            PlayerIndex lOther = mFixture.Invoke(game =>
            {
                int i = 0;
                while (game.InputManager.IsGamePadConnected((PlayerIndex)i))
                {
                    i++;
                }
                lDevice = SDL_JoystickAttachVirtual(1, 6, 15, 0);
                lPad = SDL_JoystickOpen(lDevice);
                SDL_JoystickSetVirtualAxis(lPad, 4, short.MinValue);
                SDL_JoystickSetVirtualAxis(lPad, 5, short.MinValue);
                return (PlayerIndex)i;
            });
            try
            {
                Assert.True(mFixture.WaitUntil(game => game.InputManager.IsGamePadConnected(lOther), 60));

                // Option, then COM Level: Medium to High.
                Press("kkkk  ");
                Assert.Equal(TAIValue.High, TSaveData.OptionData.AILevel);
                // Music off stops the track, on plays it again.
                Press("k ");
                Assert.False(TSaveData.OptionData.IsMusicEnabled);
                Assert.Equal(MediaState.Stopped, MediaPlayer.State);
                Press(" ");
                Assert.True(mFixture.WaitUntil(game => MediaPlayer.State == MediaState.Playing, 60));
                // Music Volume: left held lowers it while editing.
                float lVolume = mFixture.Invoke(game => game.MusicVolume);
                Press("k ");
                Hold('j', 5);
                Press(" ");
                Assert.True(TSaveData.OptionData.MusicVolume < lVolume);
                Assert.Equal(TSaveData.OptionData.MusicVolume, mFixture.Invoke(game => MediaPlayer.Volume));
                // Vibration of the pressing pad.
                bool lIsVibrate = TSaveData.OptionData.IsVibrate[0];
                Press("kk ");
                Assert.Equal(!lIsVibrate, TSaveData.OptionData.IsVibrate[0]);
                // B on How To Play only leaves the pages; B on another pad does nothing.
                Press("k o\b");
                mFixture.Invoke(game => SDL_JoystickSetVirtualButton(lPad, 1, 1));
                mFixture.Invoke(game => SDL_JoystickSetVirtualButton(lPad, 1, 0));
                mFixture.WaitFrames(2);
                Assert.False(File.Exists(mOptionFile));

                Press("k ");
                Assert.True(mFixture.WaitUntil(game => File.Exists(mOptionFile), 60));
                mFixture.Invoke(game =>
                {
                    TSaveData.HasLoaded = false;
                    TSaveData.Load(game.StorageDeviceManager.Device);
                });
                Assert.Equal(TAIValue.High, TSaveData.OptionData.AILevel);
                Assert.Equal(!lIsVibrate, TSaveData.OptionData.IsVibrate[0]);
            }
            finally
            {
                mFixture.Invoke(game =>
                {
                    SDL_JoystickClose(lPad);
                    SDL_JoystickDetachVirtual(lDevice);
                });
            }
        }

        [Fact]
        public void CreditsHoldTheMenuUntilBThenRankingAndUnlockedItemsOpenAndReturn()
        {
            Enter(new TTitleState());

            // Credits; up to Ranking and A do nothing while they show.
            Press("kkkkk iii ");
            Assert.True(IsStillIn<TTitleState>());
            // They slide out in 0.74 s.
            Press("\b");
            WaitSeconds(1.0);

            Press("iii ");
            Assert.IsType<THighestScoreState>(WaitForInput());
            Press("o\b");
            Assert.IsType<TTitleState>(WaitForInput());

            Press("kkk ");
            Assert.IsType<TItemUnlockedState>(WaitForInput());
            Hold('o', 3);
            Press("\b");
            Assert.IsType<TTitleState>(WaitForInput());
        }

        [Fact]
        public void ScreensaverOrbitsAndItsMenuChangesAndSavesTheViewSettings()
        {
            TSaveData.OptionData.CameraHeight = TValueType.Medium;
            TSaveData.OptionData.MusicPlaybackType = TMusicPlaybackType.Repeat;
            Enter(new TScreenSaverState());
            Vector3 lPosition = mFixture.Invoke(game => game.ActiveCamera.Position);
            mFixture.WaitFrames(2);
            Assert.NotEqual(lPosition, mFixture.Invoke(game => game.ActiveCamera.Position));

            // The placeholder songs last 1 s; in Repeat playback a finished track plays again, and
            // the track only changes on Next Music, which waits 0.5 s from the last change.
            int lTrack = TStatics.sMusicIndex;
            WaitSeconds(1.6);
            Assert.Equal(lTrack, TStatics.sMusicIndex);
            Press("pkkk ");
            Assert.Equal(lTrack, TStatics.sMusicIndex);
            Guide.SimulateTrialMode = false;
            Press(" ");
            Assert.Equal((lTrack + 1) % (TSaveData.OptionData.MaxMusicIndex + 1), TStatics.sMusicIndex);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            Guide.SimulateTrialMode = true;

            // Camera Height: Medium to High; Back To Title saves it.
            Press("kkk kk ");
            Assert.IsType<TTitleState>(WaitForInput());
            mFixture.Invoke(game =>
            {
                TSaveData.HasLoaded = false;
                TSaveData.Load(game.StorageDeviceManager.Device);
            });
            Assert.Equal(TValueType.High, TSaveData.OptionData.CameraHeight);
        }

        [Fact]
        public void SecretCursorFollowsTheStickHitsCountAndBLeaves()
        {
            TSecretProbe lSecret = Enter(new TSecretProbe());
            Vector2 lCursor = lSecret.Cursor;
            Hold('l', 3);
            Assert.True(lSecret.Cursor.X > lCursor.X);

            Assert.True(mFixture.WaitUntil(game => lSecret.AimAtBubble(), 1200));
            Press("o");
            Assert.Equal(1, lSecret.Hits);

            Press("\b");
            Assert.IsType<TTitleState>(WaitForInput());
        }

        [Fact]
        public void TenthSecretHitInTrialOffersThePurchaseThatLeavesTheTrialOn()
        {
            TSecretProbe lSecret = Enter(new TSecretProbe());
            mFixture.Invoke(game => lSecret.Hits = 9);
            Assert.True(mFixture.WaitUntil(game => lSecret.AimAtBubble(), 1200));
            Press("o");
            mFixture.WaitFrames(2);
            Assert.True(lSecret.IsGamePaused && lSecret.IsOfferShown);

            // Purchase leaves the game in trial and the offer up; Back To Title leaves.
            Press(" ");
            Assert.True(Guide.IsTrialMode);
            Assert.True(IsStillIn<TSecretProbe>() && lSecret.IsOfferShown);
            Press("k ");
            Assert.IsType<TTitleState>(WaitForInput());
        }

        /// <summary>
        /// A press that changes the screen starts the old one's fade-out in the same update.
        /// </summary>
        private bool IsStillIn<T>() where T : TGameState => mFixture.Invoke(game => game.GameStateManager.ActiveGameState is T lState && lState.CanInput());

        private void WaitSeconds(double seconds)
        {
            TClock lClock = mFixture.Invoke(game => { TClock c = new TClock(game); game.Components.Add(c); return c; });
            mFixture.WaitUntil(game => lClock.Seconds >= seconds, 1200);
            mFixture.Invoke(game => game.Components.Remove(lClock));
        }

        private T Enter<T>(T state) where T : TGameState
        {
            mFixture.Invoke(game => game.GameStateManager.SetActiveGameState(state));
            Assert.Same(state, WaitForInput());
            return state;
        }

        /// <summary>
        /// The active state once it is in and takes input.
        /// </summary>
        private TGameState WaitForInput()
        {
            TGameState lState = null;
            mFixture.WaitUntil(game => (lState = game.GameStateManager.ActiveGameState).CanInput(), 1200);
            return lState;
        }

        /// <summary>
        /// Taps each key for one frame; the screen has read the last tap when this returns.
        /// </summary>
        private void Press(string keys)
        {
            foreach (char lKey in keys)
            {
                Hold(lKey, 1);
            }
        }

        /// <summary>
        /// The key is pushed between frames, read by the next frame and let go after the last.
        /// </summary>
        private void Hold(char key, int frames)
        {
            mFixture.Invoke(game => PushKey(key, true));
            if (frames > 1)
            {
                mFixture.WaitFrames(frames - 1);
            }
            mFixture.Invoke(game => PushKey(key, false));
        }

        [DllImport("libSDL2-2.0.so.0")] private static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport("libSDL2-2.0.so.0")] private static extern int SDL_JoystickDetachVirtual(int deviceIndex);
        [DllImport("libSDL2-2.0.so.0")] private static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport("libSDL2-2.0.so.0")] private static extern void SDL_JoystickClose(IntPtr joystick);
        [DllImport("libSDL2-2.0.so.0")] private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport("libSDL2-2.0.so.0")] private static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

        /// <summary>
        /// An SDL key event for the key map's keys: Space, Backspace, I/J/K/L, O (RB), P (Start).
        /// </summary>
        private static void PushKey(char key, bool isDown)
        {
            int lScancode = key == ' ' ? 44 : key == '\b' ? 42 : key - 'a' + 4;
            TKeys.Push((lScancode, key), isDown);
        }

        /// <summary>
        /// Game time from when it was added.
        /// </summary>
        private sealed class TClock : GameComponent
        {
            public double Seconds;

            public TClock(Microsoft.Xna.Framework.Game game)
                : base(game)
            {
            }

            public override void Update(GameTime gameTime) => Seconds += gameTime.ElapsedGameTime.TotalSeconds;
        }

        /// <summary>
        /// The secret screen with its hit count, cursor and offer in view.
        /// </summary>
        private sealed class TSecretProbe : TSecretState
        {
            public int Hits
            {
                get { return mScretHitCount; }
                set { mScretHitCount = value; }
            }

            public Vector2 Cursor => mCursor;

            public bool IsOfferShown => mPurchaseMenu.IsActive;

            /// <summary>
            /// Puts the cursor on a full-grown bubble, if one is on screen.
            /// </summary>
            public bool AimAtBubble()
            {
                // Rows from the top, so the point lies in a bubble's upper part and stays in it
                // while the bubble rises until the shot is read.
                for (Vector2 p = new Vector2(0, 20); p.Y < 720; p.Y += 40)
                {
                    for (p.X = 20; p.X < 1280; p.X += 40)
                    {
                        if (mTalkBubbleManager.GetHitBubble(ref p) != -1)
                        {
                            mCursor = p;
                            return true;
                        }
                    }
                }
                return false;
            }
        }
    }
}
