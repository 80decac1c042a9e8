namespace SnowWar.Game
{
    /// <summary>
    /// Keeps a high-score table: gamertags and scores in parallel arrays, highest first.
    /// </summary>
    public static class TScoreRecord
    {
        /// <summary>
        /// Inserts the score above the first lower one, shifting the rows below down so the last
        /// drops out. Returns the zero-based row, or -1 when the score is too low for the table.
        /// </summary>
        public static int AddScore(string gamerTag, float score, string[] gamerTags, float[] scores)
        {
            for (int i = 0; i < scores.Length; i++)
            {
                if (score > scores[i])
                {
                    for (int j = scores.Length - 1; j > i; j--)
                    {
                        scores[j] = scores[j - 1];
                        gamerTags[j] = gamerTags[j - 1];
                    }
                    scores[i] = score;
                    gamerTags[i] = gamerTag;
                    return i;
                }
            }
            return -1;
        }
    }
}
