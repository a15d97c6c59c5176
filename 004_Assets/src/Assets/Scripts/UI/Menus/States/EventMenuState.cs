/*
 * Registers the event menu as "events_menu" with sort order 200.
 */
namespace DalleNia.UI.Menus.States
{
    [RegisterMenu("events_menu")]
    public class EventMenuState : MenuState
    {
        public EventMenuState() : base()
        {
            SortOrder = 200f;
        }
    }
}
