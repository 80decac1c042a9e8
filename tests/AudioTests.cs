/*
 * Checks the audio manager on the shared game's thread: volume clamping and how the engine's
 * SoundEffect.MasterVolume follows it, that every cue name in the helper tables can be played
 * without throwing, and that random music stays within the saved track limit and never picks the
 * same track twice in a row. The settings each test changes are left at full volume or at their
 * earlier value.
 */
using Burst.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using SnowWar.Game;
using Xunit;

namespace SnowWar.Tests
{
    /// <summary>
    /// Runs on the shared game's thread, where the game updates the audio manager each frame
    /// (needs a sound device; ALSOFT_DRIVERS=null will do).
    /// </summary>
    [Collection("Game")]
    public class AudioTests
    {
        private readonly TGameFixture mFixture;

        public AudioTests(TGameFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public void SoundVolumeIsClampedReadBackAndApplied()
        {
            mFixture.Invoke(game =>
            {
                // A value inside the range passes through unchanged to both the manager and the
                // engine's master volume.
                TAudioManager.SetSoundVolume(0.4f);
                Assert.Equal(0.4f, TAudioManager.Volume);
                Assert.Equal(0.4f, SoundEffect.MasterVolume);

                // Values outside the range are clamped: 1.5 reads back as 1.0 and -0.5 as 0.0, and
                // the master volume follows the clamped value.
                TAudioManager.SetSoundVolume(1.5f);
                Assert.Equal(1.0f, TAudioManager.Volume);
                TAudioManager.SetSoundVolume(-0.5f);
                Assert.Equal(0.0f, TAudioManager.Volume);
                Assert.Equal(0.0f, SoundEffect.MasterVolume);

                // Leaves the shared game at full volume for the tests that follow.
                TAudioManager.SetSoundVolume(1.0f);
            });
        }

        [Fact]
        public void EveryCueOfTheHelperTablesFindsItsSound()
        {
            // The program initialised the audio manager with its own content.
            mFixture.Invoke(game =>
            {
                Vector3 position = new Vector3(2, 0, -3);

                // There is no assertion, so this test fails only if one of these calls throws.
                foreach (string name in TAudioHelper.sCue2DName)
                {
                    TAudioManager.PlayCue2D(name);
                }
                foreach (string name in TAudioHelper.sCue3DName)
                {
                    TAudioManager.PlayCue3D(name, ref position);
                }
                // A single manager update with a null argument runs over the cues that were just
                // started.
                TAudioManager.Update(null);
            });
        }

        [Fact]
        public void RandomMusicNeverPicksPastMaxMusicIndex()
        {
            // The saved limit is read first so that it can be put back at the end.
            int maxMusicIndex = TSaveData.OptionData.MaxMusicIndex;
            mFixture.Invoke(game =>
            {
                // Tracks are still chosen and loaded, only not played.
                bool isMusicEnabled = game.IsMusicEnabled;
                game.IsMusicEnabled = false;
                TSaveData.OptionData.MaxMusicIndex = 2;
                // Thirty picks from three tracks (0 to 2), each of which must differ from the one
                // before, so repeating the current track fails the test.
                for (int i = 0; i < 30; i++)
                {
                    int previous = TStatics.sMusicIndex;
                    TStatics.PlayRandomMusic(game);
                    Assert.InRange(TStatics.sMusicIndex, 0, 2);
                    Assert.NotEqual(previous, TStatics.sMusicIndex);
                }
                game.IsMusicEnabled = isMusicEnabled;
            });
            TSaveData.OptionData.MaxMusicIndex = maxMusicIndex;
        }
    }
}
