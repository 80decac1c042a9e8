/*
 * Keeps one shared multiplayer ranking record in static fields, starting from default data. Save
 * writes it to the game's storage device, or asks for a device when none is selected. Load
 * replaces it from storage and marks it loaded. Errors are ignored: a failed save leaves the
 * record as it was, and a failed load resets it to defaults.
 */
namespace SnowWar.Game
{
    using System;
    using Burst.Game;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Storage;

    public static class TMultiplayRecord
    {
        public static bool HasLoaded;
        public static GamerProfile sGamerProfile;
        public static PlayerIndex sProfilePlayerIndex;
        public static TMultiplayRankingData MultiplayRecord;

        static TMultiplayRecord()
        {
            HasLoaded = false;
            MultiplayRecord = TMultiplayRankingData.CreateDefaultData();
        }

        public static void Save(TBaseGame baseGame, string gamerTag)
        {
            StorageDevice device = baseGame.StorageDeviceManager.Device;
            if (device != null)
            {
                Save(device, gamerTag);
            }
            else
            {
                // Nothing is written on this path, so the record stays only in memory.
                baseGame.StorageDeviceManager.PromptForDevice();
            }
        }

        public static void Save(StorageDevice device, string gamerTag)
        {
            try
            {
                TMultiplayRankingData.Save(device, MultiplayRecord, TSaveData.sTitleName, gamerTag);
            }
            catch (Exception)
            {
            }
        }

        public static void Load(StorageDevice device, string gamerTag)
        {
            // Set before the attempt, so it is true even when loading fails and defaults are used.
            HasLoaded = true;
            try
            {
                MultiplayRecord = TMultiplayRankingData.Load(device, TSaveData.sTitleName, gamerTag);
                // Stored data with no gamertag takes the one passed in.
                if (MultiplayRecord.Gamertag == null)
                {
                    MultiplayRecord.Gamertag = gamerTag;
                }
            }
            catch (Exception)
            {
                MultiplayRecord = TMultiplayRankingData.CreateDefaultData();
            }
        }
    }
}
