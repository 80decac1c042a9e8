using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Burst.Scene;

namespace Burst.Audio
{
    /// <summary>
    /// Plays the sound effects "Audio/SE/&lt;cue name&gt;", flat or placed in the world relative to
    /// the active camera. Every cue plays at Volume.
    /// </summary>
    public static class TAudioManager
    {
        #region Fields

        private static ContentManager sContentManager;

        private static AudioListener sListener = new AudioListener();

        private static AudioEmitter sEmitter = new AudioEmitter();

        /// <summary>
        /// 3D cues still playing; each is disposed once it has stopped.
        /// </summary>
        private static List<SoundEffectInstance> sPlaying3D = new List<SoundEffectInstance>();

        #endregion

        #region Methods

        public static void Initialize(ContentManager contentManager)
        {
            sContentManager = contentManager;
        }

        /// <summary>
        /// Places the listener at the camera (kept where it was while no camera is set) and frees
        /// the finished 3D cues.
        /// </summary>
        public static void Update(TCamera activeCamera)
        {
            if (activeCamera != null)
            {
                // The inverse view is the camera's world transform.
                Matrix lCameraWorld = Matrix.Invert(activeCamera.View);
                sListener.Position = lCameraWorld.Translation;
                sListener.Forward = lCameraWorld.Forward;
                sListener.Up = lCameraWorld.Up;
            }

            for (int i = sPlaying3D.Count - 1; i >= 0; i--)
            {
                if (sPlaying3D[i].State == SoundState.Stopped)
                {
                    sPlaying3D[i].Dispose();
                    sPlaying3D.RemoveAt(i);
                }
            }
        }

        public static void PlayCue2D(string name)
        {
            GetSound(name).Play();
        }

        public static void PlayCue3D(string name, ref Vector3 position)
        {
            SoundEffectInstance lInstance = GetSound(name).CreateInstance();
            sEmitter.Position = position;
            lInstance.Apply3D(sListener, sEmitter);
            lInstance.Play();
            sPlaying3D.Add(lInstance);
        }

        /// <summary>
        /// Clamped to 0..1; applies at once to every cue, playing or not.
        /// </summary>
        public static void SetSoundVolume(float volume)
        {
            SoundEffect.MasterVolume = MathHelper.Clamp(volume, 0.0f, 1.0f);
        }

        /// <summary>
        /// The content manager keeps each sound once loaded.
        /// </summary>
        private static SoundEffect GetSound(string name)
        {
            return sContentManager.Load<SoundEffect>("Audio/SE/" + name);
        }
        #endregion

        #region Properties

        public static float Volume
        {
            get { return SoundEffect.MasterVolume; }
        }

        #endregion
    }
}
