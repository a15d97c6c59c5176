/*
 * Popup state for leaderboard standings, registered as "arena_standings_popup".
 */
namespace DalleNia.UI.Popups.States
{
    [RegisterPopup("arena_standings_popup")]
    public class LeaderboardPopupState : PopupState
    {
        public LeaderboardPopupState()
        {
        }
    }
}
