/*
 * Popup state registered as "loot_details_popup", carrying the reward, its base and bonus amounts,
 * and whether the bonus comes from a subscription.
 */
using SOLVEDEX;
using DalleNia.Shared;

namespace DalleNia.UI.Popups.States
{
    [RegisterPopup("loot_details_popup")]
    public class LootDetailsPopupState : PopupState
    {
        public LootDetailsPopupState(RewardStatic reward, RewardAmount rewardAmount, bool isSubscriptionBonus)
        {
            // The values are stored as given, with no null checks.
            this.rewardAmount = rewardAmount;
            this.isSubscriptionBonus = isSubscriptionBonus;
            this.reward = reward;
        }
        public RewardStatic reward { get; set; }
        public RewardAmount rewardAmount { get; set; }
        public bool isSubscriptionBonus { get; set; }
    }
}
