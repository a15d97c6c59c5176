/*
 * Registers the main menu under "main_menu" with sort order 0, and clears the account's current
 * mission and chain on construction.
 */
namespace DalleNia.UI.Menus.States
{
	[RegisterMenu("main_menu")]
	public class MainMenuState : MenuState
	{
		public MainMenuState() : base()
		{
			this.SortOrder = 0;
			AccountManager.Current.CurrentMission = null;
			AccountManager.Current.CurrentMissionChain = null;
		}
	}
}
