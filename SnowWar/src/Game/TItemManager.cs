/*
 * Manages the pickup items in the game world, pairing each TItem with a billboard from the world's
 * item billboard system so that both are added and removed together. CreateItem(int, bool) picks a
 * random spot on the target team's side and builds the item either uniformly or biased by team HP;
 * when this world is host it broadcasts the item's ID, type and subtype. An overload taking an
 * explicit ID, type and subtype builds an item from given values instead of random ones. Update
 * advances every item and drops consumed ones in the same pass. Static helpers map a type and
 * subtype to a cell of the 4x7 icon grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Burst.System;
using Burst.Graphics;

namespace SnowWar.Game
{
    class TItemManager
    {
        #region Static Member

        static Vector2 sItemSize = new Vector2(1);
        static Vector4 sColor = new Vector4(1);
        /// <summary>
        /// Subtracted from every index computed in GetBillboardIndex.
        /// </summary>
        static int sBillboardIndexOffset = 1;

        #endregion
        #region Member

        private TGameWorld mGameWorld;
        private List<TItem> mItems = new List<TItem>();
        private TBillboardSystem mItemBillboardSystem;
        /// <summary>
        /// Next ID for randomly created items; the overload taking an explicit ID leaves it
        /// untouched.
        /// </summary>
        private int mItemIndex = 0;

        #endregion
        #region Constructor

        public TItemManager(TGameWorld gameWorld)
        {
            mGameWorld = gameWorld;
            // Fetched once; every item's billboard is taken from and returned to this system.
            mItemBillboardSystem = mGameWorld.ParticleEffectManager.GetBillboardSystem(TBillboardType.Item);
        }

        #endregion
        #region Function

        public void Update(float dt)
        {
            int index = 0;
            // The index only advances when the item is kept, because RemoveItem shifts later items
            // down; if the item at index 2 is consumed, the next item moves into index 2 and is
            // checked in the next pass.
            while (index < mItems.Count)
            {
                TItem item = mItems[index];
                item.Update(dt);

                if (item.IsConsumed)
                {
                    RemoveItem(item);
                }
                else
                {
                    ++index;
                }
            }
        }

        public void CreateItem(int targetTeamID, bool isBiasedItemGeneration)
        {
            Vector3 position = Vector3.Zero;
            float diameter = TStatics.sItemRadius * 2;
            // X is scaled by the scene width less one item diameter.
            position.X = THelper.GetRandomHalf() * (mGameWorld.GameSceneManager.Width - diameter);
            // Z falls in [diameter, Height/4 - diameter); with Height 40 and diameter 2 that is
            // [2, 8).
            position.Z = (float)THelper.sRandom.NextDouble() * ((mGameWorld.GameSceneManager.Height / 4f) - diameter * 2) + diameter;
            position.Y = 10;
            // Items for the red team are mirrored onto the negative Z side.
            if (targetTeamID == TMessageFormatConst.TeamRed)
            {
                position.Z = -position.Z;
            }

            TItem item = null;
            if (isBiasedItemGeneration)
            {
                item = CreateItemBiased(ref position, targetTeamID);
            }
            else
            {
                item = CreateItem(ref position, targetTeamID);
            }

            // Only the host announces new items, sending the chosen position, ID, type and
            // subtype.
            if (mGameWorld.IsHost)
            {
                mGameWorld.NetworkGameMessageHandler.BroadcastCreateItem(targetTeamID, position, item.ItemID, (int)item.ItemType, item.SubType);
            }
        }

        /// <summary>
        /// Random type and subtype; consumes the next local ID.
        /// </summary>
        public TItem CreateItem(ref Vector3 position, int targetTeamID)
        {
            TItemType itemType = GetRandomItemType();
            int subType = GetRandomSubType(itemType);
            TBillboard billboard = mItemBillboardSystem.AddBillboard(ref position, ref sItemSize, ref sColor, GetBillboardIndex(itemType, subType));
            TItem item = new TItem(this, mItemIndex++, position, billboard, targetTeamID, itemType, subType);
            mItems.Add(item);
            return item;
        }

        public TItem CreateItem(ref Vector3 position, int targetTeamID, int itemID, TItemType itemType, int subType)
        {
            TBillboard billboard = mItemBillboardSystem.AddBillboard(ref position, ref sItemSize, ref sColor, GetBillboardIndex(itemType, subType));
            TItem item = new TItem(this, itemID, position, billboard, targetTeamID, itemType, subType);
            mItems.Add(item);
            return item;
        }

        /// <summary>
        /// Starts from a uniform type and may override it by the ratio of the target team's HP sum
        /// to the opponent's. With 150 against 100 the ratio is 1.5, so half the time a 70% roll
        /// forces Score. With a ratio of 0.5, half the time a roll gives Enhancement at 60%, Skill
        /// at 20%, and otherwise keeps the random type. A ratio of 2 or more always reaches the
        /// roll. An opponent sum of zero or less skips the bias.
        /// </summary>
        public TItem CreateItemBiased(ref Vector3 position, int targetTeamID)
        {
            TItemType itemType = GetRandomItemType();
            float myTeamHPSum = mGameWorld.GetHPSum(targetTeamID);
            float opTeamHPSum = mGameWorld.GetHPSum(targetTeamID == TMessageFormatConst.TeamBlue ? TMessageFormatConst.TeamRed : TMessageFormatConst.TeamBlue);
            if (opTeamHPSum > 0)
            {
                float hpRatio = myTeamHPSum / opTeamHPSum;
                float r = (float)THelper.sRandom.NextDouble();

                if (hpRatio > 1 && r < (hpRatio - 1))
                {
                    int check = THelper.sRandom.Next(0, 100);
                    if (check < 70)
                    {
                        itemType = TItemType.Score;
                    }
                }
                else if (hpRatio < 1 && r < (1 - hpRatio))
                {
                    int check = THelper.sRandom.Next(0, 100);
                    if (check < 60)
                    {
                        itemType = TItemType.Enhancement;
                    }
                    else if (check < 80)
                    {
                        itemType = TItemType.Skill;
                    }
                }
            }
            int subType = GetRandomSubType(itemType);
            TBillboard billboard = mItemBillboardSystem.AddBillboard(ref position, ref sItemSize, ref sColor, GetBillboardIndex(itemType, subType));
            TItem item = new TItem(this, mItemIndex++, position, billboard, targetTeamID, itemType, subType);
            mItems.Add(item);
            return item;
        }

        public void RemoveItem(TItem item)
        {
            // Returns the billboard to the system, notifies the item, then removes the first
            // matching reference from the list.
            mItemBillboardSystem.RemoveBillboard(item.ItemBillboard);
            item.OnRemove();
            mItems.Remove(item);
        }

        public void RemoveAllItems()
        {
            // The list is cleared only after the loop, so indexes stay valid while each item is
            // notified.
            for (int i = 0; i < mItems.Count; ++i)
            {
                if (mItems[i].ItemBillboard != null)
                {
                    mItemBillboardSystem.RemoveBillboard(mItems[i].ItemBillboard);
                }
                mItems[i].OnRemove();
            }

            mItems.Clear();
        }

        /// <summary>
        /// Linear search; returns null when no item has the ID.
        /// </summary>
        public TItem GetItemByID(int itemID)
        {
            for (int i = 0; i < mItems.Count; ++i)
            {
                if (mItems[i].ItemID == itemID)
                {
                    return mItems[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Compares squared lengths, so the 1000000 start excludes items 1000 or more units away;
        /// returns null when no item targets the team.
        /// </summary>
        public TItem GetNearestItem(ref Vector3 position, int teamID)
        {
            TItem targetItem = null;
            float nearestDistance = 1000000;
            for (int i = 0; i < mItems.Count; ++i)
            {
                TItem item = mItems[i];
                if (mItems[i].TargetTeamID == teamID)
                {
                    Vector3 diff = mItems[i].Position - position;
                    float distance = diff.LengthSquared();
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        targetItem = item;
                    }
                }
            }

            return targetItem;
        }

        #endregion
        #region Static Function

        public static TItemType GetRandomItemType()
        {
            return (TItemType)THelper.sRandom.Next(0, (int)TItemType.TypeCount);
        }

        /// <summary>
        /// Next's upper bound is exclusive, so the +1 makes each option maximum a reachable
        /// subtype; any type other than the first three uses the Skill bound.
        /// </summary>
        public static int GetRandomSubType(TItemType itemType)
        {
            if (itemType == TItemType.Enhancement)
            {
                return THelper.sRandom.Next(0, (int)TEnhancementType.TypeCount);
            }
            else if (itemType == TItemType.Food)
            {
                return THelper.sRandom.Next(0, TSaveData.OptionData.MaxFoodIndex + 1);
            }
            else if (itemType == TItemType.Score)
            {
                return THelper.sRandom.Next(0, TSaveData.OptionData.MaxScoreIndex + 1);
            }
            else
            {
                return THelper.sRandom.Next(0, TSaveData.OptionData.MaxSkillIndex + 1);
            }
        }

        /// <summary>
        /// Each type is shifted into its own range, then the offset is removed: Skill subtype 2
        /// gives 7 - 1 = 6. Enhancement subtype 0 is remapped to 28 and gives 27, while other
        /// Enhancement subtypes give subType - 1. Types not listed add 24.
        /// </summary>
        public static int GetBillboardIndex(TItemType itemType, int subType)
        {
            if (itemType == TItemType.Enhancement)
            {
                if (subType == 0)
                {
                    subType = 28;
                }
            }
            else if (itemType == TItemType.Skill)
            {
                subType += 5;
            }
            else if (itemType == TItemType.Food)
            {
                subType += 11;
            }
            else if (itemType == TItemType.Score)
            {
                subType += 19;
            }
            else
            {
                subType += 24;
            }

            return subType - sBillboardIndexOffset;
        }

        /// <summary>
        /// The icon sheet is a grid of 4 columns and 7 rows; index 6 gives row 1, column 2. Cell
        /// sizes use integer division of the skin size.
        /// </summary>
        public static Rectangle GetItemSrcRect(TItemType itemType, int subType, int skinWidth, int skinHeight)
        {
            int index = GetBillboardIndex(itemType, subType);
            const int width = 4;
            const int height = 7;
            // Both divisions are integer operations done before conversion to float.
            float row = index / width;
            float col = index % width;
            int singleWidth = skinWidth / width;
            int singleHeight = skinHeight / height;

            return new Rectangle((int)(col * singleWidth), (int)(row * singleHeight), singleWidth, singleHeight);
        }

        #endregion
        #region Public I/F

        public TGameWorld GameWorld
        {
            get
            {
                return mGameWorld;
            }
        }

        #endregion
    }
}
