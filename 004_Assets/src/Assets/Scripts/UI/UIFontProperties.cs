/*
 * Pushes a FontProperties asset onto the sibling TMP_Text on wake, on every assignment and through
 * Apply; running in edit mode lets inspector changes show without playing.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using TMPro;

namespace DalleNia.UI
{
	[RequireComponent(typeof(TMP_Text))]
	[ExecuteInEditMode]
	[HideMonoScript]
	public class UIFontProperties : MonoBehaviour
	{
		[SerializeField] [HideInInspector]
		private FontProperties fontProperties_;

		[ShowInInspector]
		[AssetsOnly]
		public FontProperties FontProperties
		{
			get
			{
				return fontProperties_;
			}
			set
			{
				fontProperties_ = value;
				Apply();
			}
		}

		void Awake()
		{
			Apply();
		}

		[ShowInInspector]
		public void Apply()
		{
			// A missing asset or text component leaves the text untouched.
			if (FontProperties != null)
			{
				var tmpText = GetComponent<TMP_Text>();

				if (tmpText != null)
				{
					FontProperties.ApplyProperties(tmpText);
				}
			}
		}
	}
}
