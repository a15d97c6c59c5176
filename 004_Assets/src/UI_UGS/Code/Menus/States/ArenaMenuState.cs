/*
 * Menu state for the arena screen, tagged with RegisterMenu and given sort order 100.
 */
using UnityEngine;

using Newtonsoft.Json;

using DalleNia.UI.Menus;

using DalleNia.Shared;

namespace DalleNia.UI.Menus.States
{
	[RegisterMenu("arena_mission_menu")]
	public class ArenaMenuState : MenuState
	{
		public ArenaMenuState()
		{
			SortOrder = 100;
		}
    }
}
