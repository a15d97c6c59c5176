using DalleNia.State;

namespace DalleNia
{
	public interface IPlayer
	{
		void SetTeam(int team);
		void RoundStarted();
		void RoundEnded();
		void OnUpdatedGamestate(GameState gamestate, float currentEnergy);
	}
}
