/*
 * Swaps an Image's sprite from a SpriteGroup asset by state, and reapplies it on enable and on
 * every change to Selected or Activated. It uses the disabled sprite when not activated, the
 * active sprite when selected, and the default sprite otherwise.
 */
using UnityEngine.UI;
using UnityEngine;
using Sirenix.OdinInspector;

namespace DalleNia.UI
{
	[ExecuteInEditMode]
	[RequireComponent (typeof (Image))]
	public class UISelectableImage : MonoBehaviour, ISelectable
	{
		[AssetsOnly]
		public SpriteGroup sprites;

		private Image target;
		/// <summary>
		/// Looked up on first use and then cached, so setters work even before Awake.
		/// </summary>
		public Image Target
		{
			get
			{
				if (target == null)
				{
					target = GetComponent<Image>();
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
			// Without a sprite group, the current sprite stays.
			if (sprites == null)
			{
				return;
			}

			// Activation wins over selection: a selected but deactivated image shows the disabled
			// sprite.
			if (!activated)
			{
				Target.sprite = sprites.DisabledSprite;
				return;
			}

			if (selected)
			{
				Target.sprite = sprites.ActiveSprite;
				return;
			}

			Target.sprite = sprites.DefaultSprite;
		}
	}
}
