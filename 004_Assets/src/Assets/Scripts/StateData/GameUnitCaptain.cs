using System;
using FixMath.NET;

namespace DalleNia.State
{
	[Serializable]
	public class GameUnitCaptain : GameUnit
	{
		public GameUnitCaptain(int unitDataId, int id, int level = 1, Rarity rarity = Rarity.BASIC) : base(unitDataId, id, level, rarity)
		{
		}

		protected GameUnitCaptain(GameUnitCaptain copy) : base(copy)
		{
		}

		public void AssignBaseAbility(AbilityId abilityId, int level, Rarity rarity)
		{
			baseAbility = new AbilityInfo(GameAbilityData.Get((int)abilityId, level, rarity));
			ApplyAbility(baseAbility);
		}

		public override void ProcessLogic(GameState gameState)
		{
			GameUnit leader = gameState.players[team].EssentialUnit;
			if (leader != null && leader.state != State.DEATH)
			{
				position = leader.position;
				desiredPosition = position;
			}
			currentAbility.PlacementPosX = position.x;
			currentAbility.PlacementPosY = position.y;

			base.ProcessLogic(gameState);

			Fix64 chargeTime = CurrentAbility.AttackRate - CurrentAbility.AttackTime;
			gameState.UpdateLeaderBonusCharge(this, chargeTime > 0 ? (float)((CurrentAbility.AttackRate - AbilityCooldown) / chargeTime) : 1f);
		}

		public override object Clone()
		{
			return new GameUnitCaptain(this);
		}
	}
}
