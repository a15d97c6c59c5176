/*
 * Gates a UI element by player level: on Awake and on every level-up event it compares the account
 * level with levelConstraint, then either makes an optional Button interactable and removes the
 * tooltip, or makes it non-interactable and adds the tooltip.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using UnityCommon.Singleton;

namespace DalleNia.Tooltips
{
	public class LevelDisabler : MonoBehaviour
	{
		public int levelConstraint;
		public bool handleButtons;
		private Button but;

		public bool handleToolTip;
		[SerializeField, ShowIf("handleToolTip", true)]
		public string tooltipTextId = string.Empty;

		void Awake()
		{
			but = GetComponent<Button>();
			CheckActivated();
			EventManager.Instance.Subscribe<Events.PlayerLeveledUpEvent>(e =>  CheckActivated());
		}
		
		void CheckActivated()
		{
			// Equal level counts as met, so levelConstraint 5 unlocks at level 5.
			if(AccountManager.Current.level >= levelConstraint)
			{
				enable();
			}
			else
			{
				disable();
			}
		}
		private void enable()
		{
			if (handleButtons && but != null)
			{
				but.interactable = true;
			}
			if (handleToolTip)
			{
				DalleNiaTooltip.RemoveTooltip(this.gameObject);
			}
		}
		private void disable()
		{
			if (handleButtons && but != null)
			{
				but.interactable = false;
			}
			if (handleToolTip)
			{
				DalleNiaTooltip.AddTooltip(this.gameObject, tooltipTextId);
			}
		}
	}
}
