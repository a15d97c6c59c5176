/*
 * State for the pause popup; Quit and Resume only raise OnQuit and OnResume, and do nothing when
 * no handler is attached.
 */
using DalleNia.UI.Popups;
using System;
namespace DalleNia.UI.Popups.States
{
	[RegisterPopupAttribute("pause_game_popup")]
	public class PauseGamePopupState : PopupState
	{
		public event Action OnQuit;
		public event Action OnResume;
		public void Quit()
		{
			if ((object)OnQuit == null)
			{
			}
			else
			{
				OnQuit.Invoke();
			}
		}
		public void Resume()
		{
			if ((object)OnResume == null)
			{
			}
			else
			{
				OnResume.Invoke();
			}
		}
	}
}
