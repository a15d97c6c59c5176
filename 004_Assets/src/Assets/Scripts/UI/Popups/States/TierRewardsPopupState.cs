/*
 * Parameterless state that registers the arena tier rewards popup under its name.
 */
namespace DalleNia.UI.Popups.States
{
    [RegisterPopup("arena_tier_rewards_popup")]
    public class TierRewardsPopupState : PopupState
    {
        public TierRewardsPopupState()
        {
        }
    }
}
