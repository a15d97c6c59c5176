using System;

namespace DalleNia.State
{
	[Serializable]
	public class GameUnitSpell : GameUnit
	{
		public GameUnitSpell(int unitDataId, int id, int level = 1, Rarity rarity = Rarity.BASIC) : base(unitDataId, id, level, rarity)
		{
		}

		protected GameUnitSpell(GameUnitSpell copy) : base(copy)
		{
		}

		public override object Clone()
		{
			return new GameUnitSpell(this);
		}
	}
}
