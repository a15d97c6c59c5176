using UnityEngine;

namespace DalleNia.UI
{
	public static class SelectableUIHelper
	{
		public static void SetSelected(this Component target, bool selected)
		{
			foreach (ISelectable selectable in target.GetComponentsInChildren<ISelectable>(true))
			{
				selectable.Selected = selected;
			}
		}

		public static void SetActivated(this Component target, bool activated)
		{
			foreach (ISelectable selectable in target.GetComponentsInChildren<ISelectable>(true))
			{
				selectable.Activated = activated;
			}
		}
	}
}
