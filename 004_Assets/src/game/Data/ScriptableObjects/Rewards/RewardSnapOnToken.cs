/*
 * Snap-on token reward. Its constructor creates fresh reward data typed SNAPON_TOKEN, and snapOnId
 * keeps its enum default.
 */
using Sirenix.OdinInspector;
using DalleNia.Shared;

namespace DalleNia {
	[HideMonoScript]
	public class RewardSnapOnToken : RewardStatic {
		[ShowInInspector]
		public AbilityId snapOnId;

		public RewardSnapOnToken() {
			this.gameData = new RewardData();
			this.viewData = new ViewRewardData();
			this.gameData.type = RewardType.SNAPON_TOKEN;
		}
	}
}
