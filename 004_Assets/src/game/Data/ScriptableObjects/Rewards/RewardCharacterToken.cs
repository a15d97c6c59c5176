/*
 * Character-token reward. Its constructor creates fresh reward data typed CHARACTER_TOKEN and
 * defaults the character to BOOMER.
 */
using Sirenix.OdinInspector;
using DalleNia.Shared;

namespace DalleNia {
	[HideMonoScript]
	public class RewardCharacterToken : RewardStatic {
		[ShowInInspector]
		public UnitName characterId;

		public RewardCharacterToken() {
			this.gameData = new RewardData();
			this.viewData = new ViewRewardData();
			this.gameData.type = RewardType.CHARACTER_TOKEN;

			characterId = UnitName.BOOMER;
		}
	}
}
