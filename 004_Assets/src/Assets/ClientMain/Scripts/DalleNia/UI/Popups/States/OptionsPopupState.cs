namespace DalleNia.UI.Popups.States
{
    /// <summary>
    /// Registered under "options_popup"; it carries no data of its own.
    /// </summary>
    [RegisterPopup("options_popup")]
    public class OptionsPopupState : PopupState
    {
    }
}
