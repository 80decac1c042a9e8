using Burst.Audio;
using Burst.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using SnowWar.Game;
using Xunit;

namespace SnowWar.Tests
{
    /// <summary>
    /// Needs the generated Content next to the tests and a sound device (ALSOFT_DRIVERS=null will
    /// do); the music test also needs a display for the game window.
    /// </summary>
    public class AudioTests
    {
        [Fact]
        public void SoundVolumeIsClampedReadBackAndApplied()
        {
            TAudioManager.SetSoundVolume(0.4f);
            Assert.Equal(0.4f, TAudioManager.Volume);
            Assert.Equal(0.4f, SoundEffect.MasterVolume);

            TAudioManager.SetSoundVolume(1.5f);
            Assert.Equal(1.0f, TAudioManager.Volume);
            TAudioManager.SetSoundVolume(-0.5f);
            Assert.Equal(0.0f, TAudioManager.Volume);
            Assert.Equal(0.0f, SoundEffect.MasterVolume);

            TAudioManager.SetSoundVolume(1.0f);
        }

        [Fact]
        public void EveryCueOfTheHelperTablesFindsItsSound()
        {
            TAudioManager.Initialize(new ContentManager(new GameServiceContainer(), "Content"));
            Vector3 position = new Vector3(2, 0, -3);

            foreach (string name in TAudioHelper.sCue2DName)
            {
                TAudioManager.PlayCue2D(name);
            }
            foreach (string name in TAudioHelper.sCue3DName)
            {
                TAudioManager.PlayCue3D(name, ref position);
            }
            TAudioManager.Update(null);
        }

        [Fact]
        public void RandomMusicNeverPicksPastMaxMusicIndex()
        {
            int maxMusicIndex = TSaveData.OptionData.MaxMusicIndex;
            using (TBaseGame game = new TBaseGame())
            {
                // Tracks are still chosen and loaded, only not played.
                game.IsMusicEnabled = false;
                TSaveData.OptionData.MaxMusicIndex = 2;
                for (int i = 0; i < 30; i++)
                {
                    int previous = TStatics.sMusicIndex;
                    TStatics.PlayRandomMusic(game);
                    Assert.InRange(TStatics.sMusicIndex, 0, 2);
                    Assert.NotEqual(previous, TStatics.sMusicIndex);
                }
            }
            TSaveData.OptionData.MaxMusicIndex = maxMusicIndex;
        }
    }
}
