/*
 * Monthly rewards state registered under "daily_rewards_20_day_popup"; adds no data.
 */
namespace DalleNia.UI.Popups.States
{
    [RegisterPopup("daily_rewards_20_day_popup")]
    public class MonthlyRewardsPopupState : DailyRewardsPopupState
    {
    }
}
