/*
 * A state with no data, registered under the key for the arena results popup.
 */
using DalleNia.UI.Popups;
using DalleNia.UI.Popups.States;

namespace DalleNia.UI.Popups.States
{
    [RegisterPopup("arena_results_popup")]
    public class ArenaResultsPopupState : PopupState
    {
    }
}
