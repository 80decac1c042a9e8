/*
 * Describes one reward in the unlock sequence and applies it to the saved options. Unlock copies
 * the reward's level into the matching maximum-index setting of TSaveData.OptionData, which other
 * code reads as the highest selectable food, skill, score item, music track or snow type.
 */
namespace SnowWar.Game
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Storage;
    using System.Runtime.CompilerServices;

    internal struct TItemUnlocked
    {
        public int UnlockIndex;
        public TItemType ItemType;
        public int SubType;
        public int MiscType;
        public TItemUnlocked(int unlockIndex, TItemType itemType, int subType)
        {
            this.UnlockIndex = unlockIndex;
            this.ItemType = itemType;
            this.SubType = subType;
            this.MiscType = 0;
        }

        /// <summary>
        /// Misc rewards carry two levels of type. SubType holds the TMiscItemType as an int and
        /// MiscType holds the level to unlock, so Unlock reads MiscType rather than SubType for
        /// them.
        /// </summary>
        public TItemUnlocked(int unlockIndex, TMiscItemType itemType, int miscType)
        {
            this.UnlockIndex = unlockIndex;
            this.ItemType = TItemType.Misc;
            this.SubType = (int)itemType;
            this.MiscType = miscType;
        }

        /// <summary>
        /// Assigns the maximum rather than raising it, so applying an earlier entry after a later
        /// one sets it back down. A Misc reward whose SubType is neither Music nor Snow changes
        /// nothing.
        /// </summary>
        public static void Unlock(TItemUnlocked item)
        {
            if (item.ItemType == TItemType.Food)
            {
                TSaveData.OptionData.MaxFoodIndex = item.SubType;
            }
            else if (item.ItemType == TItemType.Skill)
            {
                TSaveData.OptionData.MaxSkillIndex = item.SubType;
            }
            else if (item.ItemType == TItemType.Score)
            {
                TSaveData.OptionData.MaxScoreIndex = item.SubType;
            }
            else if (item.ItemType == TItemType.Misc)
            {
                if (item.SubType == (int)TMiscItemType.Music)
                {
                    TSaveData.OptionData.MaxMusicIndex = item.MiscType;
                }
                else if (item.SubType == (int)TMiscItemType.Snow)
                {
                    TSaveData.OptionData.MaxSnowIndex = item.MiscType;
                }
            }
        }
    }
}
