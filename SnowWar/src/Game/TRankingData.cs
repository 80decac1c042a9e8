using System;

namespace SnowWar.Game
{
#if XBOX
	[Serializable]
#endif
	public struct TRankingData
	{
		public string Gamertag;
		public int MatchPlayed;
		public int MatchWon;

		public float GetWinRate()
		{
			if (MatchPlayed <= 0)
				return 0.0f;

			return (float)MatchWon / (float)MatchPlayed;
		}
	}
}
