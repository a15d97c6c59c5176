/*
 * Opponent player that keeps Player_Local's state but runs no HUD round hooks.
 */
namespace DalleNia
{
	public class Player_PvP_Oppenent : Player_Local
	{

		void Start()
		{
			playerUI.player = this;
		}

		void Update()
		{

		}

		public override void RoundStarted()
		{
		}

		public override void RoundEnded() { }
	}
}
