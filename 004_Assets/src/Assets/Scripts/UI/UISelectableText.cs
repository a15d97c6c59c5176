/*
 * Colours a TMP text from a ColorRefGroup asset by state, and reapplies the colour on enable and
 * on every change to Selected or Activated. It uses the disabled colour when not activated, the
 * active colour when selected, and the default colour otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;

namespace DalleNia.UI
{
	[ExecuteInEditMode]
	[RequireComponent (typeof (TMP_Text))]
	public class UISelectableText : MonoBehaviour, ISelectable
	{
		[AssetsOnly]
		public ColorRefGroup colors;

		private TMP_Text target;
		/// <summary>
		/// Looked up on first use and then cached, so setters work even before Awake.
		/// </summary>
		public TMP_Text Target
		{
			get
			{
				if (target == null)
				{
					target = GetComponent<TMP_Text>();
				}

				return target;
			}
		}

		[SerializeField] [HideInInspector]
		bool selected;
		[ShowInInspector]
		public bool Selected
		{
			get
			{
				return selected;
			}

			set
			{
				selected = value;
				Refresh();
			}
		}

		[SerializeField] [HideInInspector]
		bool activated = true;
		[ShowInInspector]
		public bool Activated
		{
			get
			{
				return activated;
			}

			set
			{
				activated = value;
				Refresh();
			}
		}

		void OnEnable()
		{
			Refresh();
		}

		void Refresh()
		{
			// Without a colour group, the text keeps its current colour.
			if (colors == null)
			{
				return;
			}

			// Activation wins over selection: a selected but deactivated text shows the disabled
			// colour.
			if (!activated)
			{
				Target.color = colors.DisabledColor;
				return;
			}

			if (selected)
			{
				Target.color = colors.ActiveColor;
				return;
			}

			Target.color = colors.DefaultColor;
		}
	}
}
