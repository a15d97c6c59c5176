/*
 * Base menu state with a sort order and a close notification.
 */
using System;

namespace DalleNia.UI.Menus
{
    public class MenuState
    {
        public event Action<MenuState> OnClose;

        public float SortOrder { get; set; }

        /// <summary>
        /// Raises OnClose with this state, if anything subscribed.
        /// </summary>
        public void Closed()
        {
            OnClose?.Invoke(this);
        }
    }
}
