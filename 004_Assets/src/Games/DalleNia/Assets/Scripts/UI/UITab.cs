/*
 * A Button-backed tab that raises OnClick with itself, and pushes its selected and activated flags
 * to SelectableUIHelper on enable and on every change; subclasses may extend Awake and Refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace DalleNia.UI
{
	public class UITab : MonoBehaviour
	{
		public event System.Action<UITab> OnClick;

		[SerializeField]
		Button button;
		public Button Button
		{
			get
			{
				// Uses the Button on this object when none is assigned in the inspector.
				if (button == null)
				{
					button = GetComponent<Button>();
				}

				return button;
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

		protected virtual void Awake()
		{
			// Without a Button, the tab can still be clicked through Click.
			if (Button != null)
			{
				Button.onClick.AddListener(Click);
			}
		}

		void OnEnable()
		{
			Refresh();
		}

		protected virtual void Refresh()
		{
			// Selected is applied before Activated, so the activation state is written last.
			SelectableUIHelper.SetSelected(this, selected);
			SelectableUIHelper.SetActivated(this, activated);
		}

		public void Click()
		{
			// With no listeners, a click does nothing.
			if (OnClick == null)
			{
				return;
			}

			OnClick(this);
		}
	}
}
