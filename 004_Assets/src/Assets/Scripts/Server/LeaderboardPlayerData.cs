using System;

namespace DalleNia.Server
{
	[Serializable]
	public class LeaderboardPlayerData
	{
		public int rank;
		public string name;
		public int score;
		public int avatarId;
		public int avatarBorderId;
	}
}
