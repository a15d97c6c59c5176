/*
 * Holds the unit and the selected mod index that a details popup is built from; the index is -1
 * when none is given.
 */
namespace DalleNia.UI.Popups.States
{
    [RegisterPopup("detail_popup")]
    public class DetailsPopupState : PopupState
    {
        public UnitStatic Unit { get; private set; }
        public int ModSelected { get; private set; }

        public DetailsPopupState(UnitStatic defaultUnit, int modSelected = -1)
        {
            Unit = defaultUnit;
            ModSelected = modSelected;
        }
    }
}
