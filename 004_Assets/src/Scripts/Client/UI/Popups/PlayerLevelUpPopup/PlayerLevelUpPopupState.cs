/*
 * Carries the newly reached player level. The popup shows Level - 1 as the previous level and
 * Level as the new one.
 */
using DalleNia.UI.Popups;
using DalleNia.UI.Popups.States;

namespace DalleNia.UI.Popups.States
{
    [RegisterPopup("player_levelup_popup")]
    public class PlayerLevelUpPopupState : PopupState
    {
        public int Level { get; private set; }

        public PlayerLevelUpPopupState(int level)
        {
            Level = level;
        }

    }
}
