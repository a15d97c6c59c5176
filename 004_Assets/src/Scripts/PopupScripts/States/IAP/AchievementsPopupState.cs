/*
 * Popup state registered as "achievements_popup". It carries which tab to open, goals or
 * achievements, and goals is the default.
 */
namespace DalleNia.UI.Popups.States
{
    [RegisterPopup("achievements_popup")]
    public class AchievementsPopupState : PopupState
    {
        

        public enum TabId
        {
            GOALS,
            ACHIEVEMENTS
        }

        public TabId Tab { get; private set; }

        public AchievementsPopupState(TabId tab = TabId.GOALS)
        {
            Tab = tab;
        }

    }
}
