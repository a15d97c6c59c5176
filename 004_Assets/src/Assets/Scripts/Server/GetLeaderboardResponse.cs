using System.Collections.Generic;
using RentaLia.Server.Commands.Shared;

namespace DalleNia.Server
{
	public class GetLeaderboardResponse : ICommandResponse
	{
		public List<LeaderboardPlayerData> topPlayers;
	}
}
