/*
 * State for the store menu, registered as "store_menu", with a fixed sort order and an optional
 * currency to open on.
 */
using DalleNia.Shared;
using UnityEngine;

namespace DalleNia.UI.Menus.States
{
    [RegisterMenu("store_menu")]
    public class StoreMenuState : MenuState
    {
        public StoreMenuState()
        {
            SortOrder = -200;
        }
        public StoreMenuState(Currency targetCurrency) : this()
        {
            TargetCurrency = targetCurrency;
            // This flag tells a supplied currency apart from the default value that the
            // parameterless constructor leaves in TargetCurrency.
            HasTargetCurrency = true;
        }
        public Currency TargetCurrency { get; private set; }
        public bool HasTargetCurrency { get; private set; }
    }
}
