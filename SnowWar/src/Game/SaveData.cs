/*
 * Keeps the game's option data in one static copy and moves it to and from an XML file in a
 * storage container. TSaveData holds the shared OptionData, which is filled with defaults at
 * start. Load replaces it from the file only on its first call, and Save writes it back once a
 * storage device exists. TOptionData.Save and Load open the container, build the file path, and
 * serialize or deserialize the struct with XmlSerializer. Load returns freshly built defaults when
 * the file is missing or its contents cannot be read.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using Burst.Game;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace SnowWar.Game
{
    public static class TSaveData
    {
        /// <summary>
        /// Container name passed to StorageDevice.OpenContainer by both Save and Load, so the two
        /// must stay equal or saved options are not found again.
        /// </summary>
        public static string sTitleName = "Avatar Snowball Fight";
        /// <summary>
        /// File name inside the container, combined with container.Path to form the full option
        /// file path.
        /// </summary>
        public static string sOptionFileName = "Option.dat";
        /// <summary>
        /// Starts as defaults so settings can be read before any load has run or when loading
        /// fails.
        /// </summary>
        public static TOptionData OptionData = TOptionData.CreateDefaultData();
        /// <summary>
        /// Set at the start of the first Load call, so later calls do nothing even if that first
        /// load failed.
        /// </summary>
        public static bool HasLoaded = false;
        public static GamerProfile sGamerProfile;
        public static PlayerIndex sProfilePlayerIndex;


        public static void Save(TBaseGame baseGame)
        {
            StorageDevice device = baseGame.StorageDeviceManager.Device;

            if (device != null)
            {
                Save(device);
            }
            else
            {
                // With no device chosen yet, the player is prompted for one and nothing is written
                // on this call; a later Save has to run once a device exists.
                baseGame.StorageDeviceManager.PromptForDevice();
            }
        }
        public static void Save(StorageDevice device)
        {
            // Any exception from opening the container or writing the file is caught and dropped,
            // so the caller gets no error and OptionData stays as it is in memory.
            try
            {
                TOptionData.Save(device, OptionData, sTitleName, sOptionFileName);
            }
            catch(Exception)
            {
                
            }
        }

        public static void Load(StorageDevice device)
        {
            if (HasLoaded == false)
            {
                // The flag is raised before the try, so a load that throws falls back to defaults
                // and is not tried again.
                HasLoaded = true;

                try
                {
                    OptionData = TOptionData.Load(device, sTitleName, sOptionFileName);

                    // Loaded data without a vibration array gets four entries set to true, the
                    // same shape and values CreateDefaultData gives, so code that indexes
                    // IsVibrate does not meet null.
                    if (OptionData.IsVibrate == null)
                    {
                        OptionData.IsVibrate = new bool[4];
                        for (int count = 0; count < OptionData.IsVibrate.Length; count++)
                        {
                            OptionData.IsVibrate[count] = true;
                        }
                    }
                }
                catch(Exception)
                {
                    // Reached when opening the container or the file throws; TOptionData.Load
                    // already handles a missing file and unreadable XML itself.
                    OptionData = TOptionData.CreateDefaultData();
                }
            }
        }
    }

    /// <summary>
    /// XmlSerializer writes and reads the public fields by name, so renaming a field makes older
    /// files load without that value.
    /// </summary>
    [Serializable]
    public struct TOptionData
    {
        public float TotalScore;

        public int MaxFoodIndex; // Character
        public int MaxScoreIndex; // Top menu item
        public int MaxSkillIndex; // Character body
        public int MaxMusicIndex;
        public int MaxSnowIndex;
        public int UnlockIndex;

        public TAIValue AILevel;

        public bool IsMusicEnabled;
        public float MusicVolume;
        public float SEVolume;

        public string[] ArcadeGamerTags;
        public float[] ArcadeScores;
        public string[] SurvivalGamerTags;
        public float[] SurvivalScores;

        public TMusicPlaybackType MusicPlaybackType;
        public TSnowEffectorType SnowType;
        public TValueType SnowDensity;
        public TValueType CameraHeight;
        public bool IsCameraMove;
        public bool[] IsVibrate;

        public static TOptionData CreateDefaultData()
        {
            TOptionData data = new TOptionData();
            data.AILevel = TAIValue.Medium;

            data.MaxFoodIndex = 2; // @ Character
            data.MaxScoreIndex = 0; // @ Top Menu Item
            data.MaxSkillIndex = 2; // @ Character body
            data.MaxMusicIndex = 5; // @ Music Icon
            data.MaxSnowIndex = 2; // @ Snow icons
            data.UnlockIndex = -1;

            string[] arcadeGamerTags =
            {
                "Frost Runner 3", "stunt man", "Icicle", "CHILLY KID", "Snowman",
                "Percy", "Santa", "Melody", "Reindeer", "Indie Gamer"
            };

            // Scores fall by a fixed step per rank: arcade runs from 15000 at index 0 down to
            // 15000 - 1358 * 9 = 2778 at index 9.
            float[] scores = new float[arcadeGamerTags.Length];
            for (int index = 0; index < scores.Length; index++)
            {
                scores[index] = 15000.00f - 1358 * index;
            }

            data.ArcadeGamerTags = new string[arcadeGamerTags.Length];
            // The defaults are copied into new arrays, so each call's result owns its own arrays.
            Array.Copy(arcadeGamerTags, data.ArcadeGamerTags, arcadeGamerTags.Length);

            data.ArcadeScores = new float[scores.Length];
            Array.Copy(scores, data.ArcadeScores, scores.Length);

            // The scores buffer is reused for survival scores only after its arcade values have
            // been copied out; the result runs from 10000 down to 10000 - 927 * 9 = 1657.
            for (int index = 0; index < scores.Length; index++)
            {
                scores[index] = 10000.00f - 927 * index;
            }

            string[] survivalGamerTags =
            {
                "Jalrevel Games", "Snow Bowler", "GreenShark", "iLuvSnowball", "Zombie",
                "PopcornKiller", "Rookie", "Slowly snowy", "Avatar Wave", "Dodgeman"
            };

            data.SurvivalGamerTags = new string[survivalGamerTags.Length];
            Array.Copy(survivalGamerTags, data.SurvivalGamerTags, survivalGamerTags.Length);

            data.SurvivalScores = new float[scores.Length];
            Array.Copy(scores, data.SurvivalScores, scores.Length);

            data.IsMusicEnabled = true;
            data.MusicVolume = 0.4f;
            data.SEVolume = 0.5f;
            data.MusicPlaybackType = TMusicPlaybackType.InOrder;

            data.SnowType = TSnowEffectorType.Snow;
            data.SnowDensity = TValueType.Medium;
            data.CameraHeight = TValueType.Medium;

            data.IsCameraMove = true;

            data.IsVibrate = new bool[4];
            for (int index = 0; index < data.IsVibrate.Length; index++)
            {
                data.IsVibrate[index] = true;
            }

            return data;
        }
        /// <summary>
        /// FileMode.Create replaces any existing file, so each save fully overwrites the previous
        /// options.
        /// </summary>
        public static void Save(StorageDevice device, TOptionData data, string titleName,
            string fileName)
        {
            // The container is released when the method leaves, also when opening or writing the
            // file throws.
            using StorageContainer container = device.OpenContainer(titleName);

            string filePath = System.IO.Path.Combine(container.Path, fileName);

            FileStream stream = File.Open(filePath, FileMode.Create);
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(TOptionData));
                xmlSerializer.Serialize(stream, data);
            }
            finally
            {
                stream.Close();
            }
        }
        /// <summary>
        /// A missing file or XML that fails to deserialize both yield CreateDefaultData; an
        /// exception from opening the container or the file itself is not caught here and reaches
        /// the caller.
        /// </summary>
        public static TOptionData Load(StorageDevice device, string titleName, string filename)
        {
            using StorageContainer container = device.OpenContainer(titleName);
            TOptionData result;

            string filePath = System.IO.Path.Combine(container.Path, filename);

            if (File.Exists(filePath) == false)
            {
                return CreateDefaultData();
            }

            Stream stream = File.Open(filePath, FileMode.Open, FileAccess.Read);
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(TOptionData));
                result = (TOptionData)xmlSerializer.Deserialize(stream);
            }
            catch(Exception)
            {
                // Unreadable or malformed content is treated like a missing file rather than
                // passed to the caller.
                result = CreateDefaultData();
            }
            finally
            {
                // The stream is closed in finally, so a deserialize failure does not leave the
                // file open.
                stream.Close();
            }

            return result;
        }
    }
}
