/*
 * Menu state registered under "teamselect_menu", which the constructor gives a SortOrder of -100.
 */
using DalleNia.UI.Popups.States;
using UnityCommon.Singleton;
using DG.Tweening;
using RentaLia.Client;
using UnityEngine.SceneManagement;
using static DalleNia.UI.MenuManager;

namespace DalleNia.UI.Menus.States
{
	/// <summary>
	/// State associated with a menu.
	/// </summary>
	[RegisterMenu("teamselect_menu")]
	public class TeamSelectMenuState : MenuState
    {
        public TeamSelectMenuState()
        {
            SortOrder = -100;
        }
    }
}
