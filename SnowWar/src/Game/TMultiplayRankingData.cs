using System;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework.Storage;

namespace SnowWar.Game
{
#if XBOX
	[Serializable]
#endif
	public struct TMultiplayRankingData
	{
		public TRankingData[] RankingData;
		public int MatchPlayed;
		public int MatchWon;
		public string Gamertag;

		// Create default ranking data. Only used when rankingData.xml doesn't exists yet.
		public static TMultiplayRankingData CreateDefaultData()
		{
			TMultiplayRankingData startData = new TMultiplayRankingData();
			startData.RankingData = new TRankingData[20];
			
			for (int i = 0; i < startData.RankingData.Length; ++i)
			{
				startData.RankingData[i].Gamertag = TStatics.GetRandomName();
				startData.RankingData[i].MatchPlayed = 0;
				startData.RankingData[i].MatchWon = 0;
			}

			return startData;
		}

		public static void Save(StorageDevice device, TMultiplayRankingData data, string titleName, string fileName)
		{
			using StorageContainer container = device.OpenContainer(titleName);
			
			// Create a path to the saved device
			string filename = Path.Combine(container.Path, fileName);
			
			// Open the file, creating it if necessary
			using (FileStream stream = File.Open(filename, FileMode.Create))
			{
				// Convert the object to XML data and put it in the stream
				XmlSerializer serializer = new XmlSerializer(typeof(TMultiplayRankingData));
				serializer.Serialize(stream, data);
			}
		}

		public static TMultiplayRankingData Load(StorageDevice device, string titleName, string filename)
		{
			using StorageContainer container = device.OpenContainer(titleName);

			// Create a path to the saved device
			string path = Path.Combine(container.Path, filename);
			
			// if the file doesn't exists, return default ranking data
			if (!File.Exists(path))
			{
				return CreateDefaultData();
			}

			// open the file for reading
			TMultiplayRankingData data;
			using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read))
			{				
				// read the file and serialize it.
				try
				{
					XmlSerializer serializer = new XmlSerializer(typeof(TMultiplayRankingData));
					data = (TMultiplayRankingData)serializer.Deserialize(stream);
				}
				catch (Exception)
				{
					// cant read the file for any reason
					data = CreateDefaultData();
				}
			}

			return data;
		}

		public void CombineData(TRankingData[] data)
		{
			TRankingData[] newRankingData = new TRankingData[RankingData.Length];
			EraseDuplicateData(RankingData, data);

			int i, j, k, l;
			j = l = 0;
			bool first = false;
			string gamerTag = "";

			for (i = 0; i < newRankingData.Length; ++i)
			{
				// Rows left once both lists are used up (they held fewer different gamertags than
				// there are rows) stay empty.
				newRankingData[i].Gamertag = string.Empty;
				k = j;
				SelectData(RankingData, data, ref j, ref l, ref k, ref first);
				if (k < 0)
					continue;

				if (first)
					gamerTag = RankingData[k].Gamertag;
				else
					gamerTag = data[k].Gamertag;

				while (IsGamerTagExisted(newRankingData, gamerTag))
				{
					SelectData(RankingData, data, ref j, ref l, ref k, ref first);
					if (k < 0)
						break;

					if (first)
					{
						gamerTag = RankingData[k].Gamertag;
					}
					else
					{
						gamerTag = data[k].Gamertag;
					}
				}
				if (k < 0)
					continue;

				if (first)
				{
					newRankingData[i].Gamertag = RankingData[k].Gamertag;
					newRankingData[i].MatchPlayed = RankingData[k].MatchPlayed;
					newRankingData[i].MatchWon = RankingData[k].MatchWon;
				}
				else
				{
					newRankingData[i].Gamertag = data[k].Gamertag;
					newRankingData[i].MatchPlayed = data[k].MatchPlayed;
					newRankingData[i].MatchWon = data[k].MatchWon;
				}
			}

			// copy new ranking data to main ranking data
			for (i = 0; i < RankingData.Length; ++i)
			{
				RankingData[i].Gamertag = newRankingData[i].Gamertag;
				RankingData[i].MatchPlayed = newRankingData[i].MatchPlayed;
				RankingData[i].MatchWon = newRankingData[i].MatchWon;
			}
		}

		private void SelectData(
			TRankingData[] data1, TRankingData[] data2,
			ref int data1Index, ref int data2Index, ref int dataIndex, 
			ref bool isData1)
		{
			if (data1Index < data1.Length && data2Index < data2.Length)
			{
				if (data1[data1Index].GetWinRate() > data2[data2Index].GetWinRate())
				{
					dataIndex = data1Index++;
					isData1 = true;
				}
				else
				{
					dataIndex = data2Index++;
					isData1 = false;
				}
			}
			else if (data2Index < data2.Length)
			{
				dataIndex = data2Index++;
				isData1 = false;
			}
			else if (data1Index < data1.Length)
			{
				dataIndex = data1Index++;
				isData1 = true;
			}
			else
			{
				// Both lists are used up.
				dataIndex = -1;
			}
		}

		public bool IsGamerTagExisted(TRankingData[] data, string gamerTag)
		{
			for (int i = 0; i < data.Length; i++)
			{
				if (data[i].Gamertag == null)
				    continue;

				if (string.Equals(data[i].Gamertag, gamerTag))
				    return true;
			}

			return false;
		}

		public void UpdateRankingData(string gamerTag)
		{
			Gamertag = gamerTag;
			float winRate = 0;

			if (MatchPlayed > 0)
			{
				// calculate current match's win rate
				winRate = (float)MatchWon / (float)MatchPlayed;
			}

			int gamerTagIndex = -1;

			// find gamertag index
			for (int i = 0; i < RankingData.Length; i++)
			{
				if (RankingData[i].Gamertag == null)
				    continue;

				if (string.Equals(gamerTag, RankingData[i].Gamertag))
				{
					gamerTagIndex = i;
					break;
				}
			}

			bool update = true;

			// if gamertagIndex exists, remove the old rank by moving up all rankings below it.
			if (gamerTagIndex >= 0)
			{
				AllRankingMoveUp(gamerTagIndex);
			}

			// if the game hasn't been played yet, there's no need to sort a data.
			if (update && MatchPlayed > 0)
			{
				for (int i = 0; i < RankingData.Length; i++)
				{
					// find right place of the rank.
					if (RankingData[i].GetWinRate() <= winRate)
					{
						AllRankingMoveDown(i);
						RankingData[i].Gamertag = gamerTag;
						RankingData[i].MatchPlayed = MatchPlayed;
						RankingData[i].MatchWon = MatchWon;
						break;
					}
				}
			}
		}

		private void AllRankingMoveDown(int startIndex)
		{
			for (int i = RankingData.Length - 1; i >= startIndex; i--)
			{
				if (i <= 0)
				    continue;

				RankingData[i].Gamertag = RankingData[i - 1].Gamertag;
				RankingData[i].MatchPlayed = RankingData[i - 1].MatchPlayed;
				RankingData[i].MatchWon = RankingData[i - 1].MatchWon;
			}
		}

		private void AllRankingMoveUp(int startIndex)
		{
			for (int i = startIndex; i < RankingData.Length; i++)
			{
				// erase last rank.
				if (i == RankingData.Length - 1)
				{
					RankingData[i].MatchPlayed = 0;
					continue;
				}

				// move all rank except last rank.
				RankingData[i].Gamertag = RankingData[i + 1].Gamertag;
				RankingData[i].MatchPlayed = RankingData[i + 1].MatchPlayed;
				RankingData[i].MatchWon = RankingData[i + 1].MatchWon;
			}
		}

		// erase duplicate data
		private void EraseDuplicateData(TRankingData[] data1, TRankingData[] data2)
		{
			for (int i = 0; i < data1.Length; i++)
			    {
			    for (int j = 0; j < data2.Length; j++)
				    {
				    if (string.Equals(data1[i].Gamertag, data2[j].Gamertag))
					    {
					    // erase the one which has shorter match played.
					    if (data1[i].MatchPlayed > data2[j].MatchPlayed)
					    {
							data2[j].MatchPlayed = 0;
							break;
					    }
					    else
					    {
							data1[i].MatchPlayed = 0;
							break;
					    }
					    }
				    }
			    }
		}

		private void AllDataMoveUp(TRankingData[] data, int startIndex)
		{
			for (int i = startIndex; i < data.Length; i++)
			    {
					// erase last rank.
					if (i == data.Length - 1)
					{
						data[i].MatchPlayed = 0;
						continue;
					}

					// move all rank except last rank.
					data[i].Gamertag = data[i + 1].Gamertag;
					data[i].MatchPlayed = data[i + 1].MatchPlayed;
					data[i].MatchWon = data[i + 1].MatchWon;
			    }
		}
	}
}
