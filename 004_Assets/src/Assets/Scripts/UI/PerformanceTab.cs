/*
 * A tab that carries a performance setting value and can be clicked only while Activated.
 */
using UnityEngine;
using UnityEngine.UI;
using DalleNia.Shared;
using Sirenix.OdinInspector;

namespace DalleNia.UI {
	[System.Serializable]
	public class PerformanceTab : UITab {
		[SerializeField]
		[ShowInInspector]
		public GameConstants.PerformanceSetting setting;

		protected override void Refresh() {
			base.Refresh();
			Button.interactable = Activated;
		}
	}
}
