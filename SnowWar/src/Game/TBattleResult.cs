/*
 * Keeps per-player battle statistics and derives summary values from them. TBattleRecord holds one
 * float per TBattleResultType, indexed by the enum's integer value. TBattleResult fills in
 * accuracy and adds to the score of each record as it is added. EstimateBestResults then scans
 * every record per result type: the lowest HeatLoss wins, and the highest value wins for every
 * other type. Each best value is truncated to an int. EstimateBestResults reads record 0 first, so
 * it needs at least one record, and it must run after the records are added for IsBestRecord and
 * GetBestRecord to be meaningful.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework.GamerServices;

namespace SnowWar.Game
{
    internal class TBattleRecord
    {
        private float[] mResults;

        private int mPlayerIndex;

        private string mPlayerName;

        public TBattleRecord()
        {
            // One slot per enum value below TypeCount, all starting at zero, so AddRecord on a
            // fresh record starts from 0.
            mResults = new float[(int)TBattleResultType.TypeCount];
        }

        public void SetRecord(TBattleResultType resultType, float value)
        {
            mResults[(int)resultType] = value;
        }

        public float GetRecord(TBattleResultType resultType)
        {
            return mResults[(int)resultType];
        }

        /// <summary>
        /// Integer overload so callers can loop over result types by index, as EstimateBestResults
        /// does.
        /// </summary>
        public float GetRecord(int index)
        {
            return mResults[index];
        }

        /// <summary>
        /// Accumulates rather than overwrites. CalculateRecord relies on this to add to Score.
        /// </summary>
        public void AddRecord(TBattleResultType resultType, float value)
        {
            mResults[(int)resultType] += value;
        }

        public int PlayerIndex
        {
            get { return mPlayerIndex; }

            set { mPlayerIndex = value; }
        }

        public string PlayerName 
        {
            get { return mPlayerName; }

            set { mPlayerName = value; } 
        }
    }

    internal class TBattleResult
    {
        private int[] mBestResults;

        private List<TBattleRecord> mBattleRecords = new List<TBattleRecord>();

        public TBattleResult()
        {
            mBestResults = new int[(int)TBattleResultType.TypeCount];
        }
         
        public void AddBattleRecord(TBattleRecord record)
        {
            // Calculate records.

            TBattleResult.CalculateRecord(record);

            mBattleRecords.Add(record);
        }

        /// <summary>
        /// Example: 6 hits out of 8 thrown sets Accuracy to 75. With PointGained 10, HeatLowered 5
        /// and HeatLoss 2, the score gain is 10 + (5 - 2) * 2 = 16. If HeatLoss exceeds
        /// HeatLowered, that term clamps to 0. The gain is added to Score, so calling this twice on
        /// the same record adds it twice.
        /// </summary>
        public static void CalculateRecord(TBattleRecord record)
        {
            // Calculate accuracy.

            if (record.GetRecord(TBattleResultType.SnowballThrown) > 0)
            {
                // The guard avoids dividing by zero. With no throws, Accuracy keeps its previous
                // value, which is 0 on a fresh record.
                record.SetRecord(TBattleResultType.Accuracy,

                    record.GetRecord(TBattleResultType.SnowballHit)
                        / record.GetRecord(TBattleResultType.SnowballThrown) * 100);
            }

            // Calculate score.

            record.AddRecord(TBattleResultType.Score, (
                record.GetRecord(TBattleResultType.PointGained)
                    + Math.Max(0,
                         record.GetRecord(TBattleResultType.HeatLowered)
                             - record.GetRecord(TBattleResultType.HeatLoss)) * 2
                )
            );
        }

        public void EstimateBestResults()
        {
            for (int iResultType = 0; iResultType < mBestResults.Length; iResultType++)
            {
                // Starts from the first record, so an empty list throws here.
                float lBestValue = mBattleRecords[0].GetRecord(iResultType);

                for (int iRecord = 1; iRecord < mBattleRecords.Count; iRecord++)
                {
                    float lValue = mBattleRecords[iRecord].GetRecord(iResultType);

                    // Heat Loss, the lower the better.

                    if (iResultType == (int)TBattleResultType.HeatLoss)
                    {
                        // HeatLoss counts as better when lower, so it uses the opposite comparison
                        // from every other type.
                        if (lValue < lBestValue)
                        {
                            lBestValue = lValue;
                        }
                    }
                    else // The others, higher the better.
                    {
                        if (lValue > lBestValue)
                        {
                            lBestValue = lValue;
                        }
                    }
                }

                // Convert to integer.

                mBestResults[iResultType] = (int)lBestValue;
            }
        }

        public TBattleRecord GetRecord(int index)
        {
            return mBattleRecords[index];
        }

        /// <summary>
        /// Returns the truncated integer best value widened to float.
        /// </summary>
        public float GetBestRecord(int index)
        {
            return mBestResults[index];
        }

        public bool IsBestRecord(int index)
        {
            // Compares truncated values, so a score of 16.7 matches a best of 16. Several tied
            // records can all report as best.
            return (int)mBattleRecords[index].GetRecord(TBattleResultType.Score) == mBestResults[(int)TBattleResultType.Score];
        }

        public int RecordCount 
        {
            get { return mBattleRecords.Count; }
        }
    }
}
