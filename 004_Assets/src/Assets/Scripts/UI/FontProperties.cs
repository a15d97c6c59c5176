using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;

namespace DalleNia.UI
{
	[HideMonoScript]
	[CreateAssetMenu(menuName = "DalleNia/UI/FontProperties")]
	public class FontProperties : ScriptableObject
	{
		public TMP_FontAsset font;
		public float fontSize = 36f;
		public FontStyles fontStyle;

		public void ApplyProperties(TMP_Text text)
		{
			if (font != null)
			{
				text.font = font;
			}
			text.fontSize = fontSize;
			text.fontStyle = fontStyle;
		}
	}
}
