/*
 * Sets this rect's width between minSize and its width at Awake according to a fill amount clamped
 * to 0–1.
 */
using UnityEngine;

namespace DalleNia.UI
{
	public class UIProgressBar : MonoBehaviour
	{
		public float minSize;
		float maxSize;

		float fillAmount;

		public float FillAmount
		{
			get
			{
				return fillAmount;
			}

			set
			{
				fillAmount = Mathf.Clamp01(value);
				
				UpdateDisplay();
			}
		}

		RectTransform rectTransform
		{
			get
			{
				return transform as RectTransform;
			}
		}

		void Awake()
		{
			// Awake must run before FillAmount is set, or the maximum is 0.
			maxSize = rectTransform.rect.width;
		}

		void UpdateDisplay()
		{
			var size = rectTransform.rect.size;
			// With minSize 20, a maximum of 220 and a fill of 0.5, the width becomes 120.
			size.x = ((maxSize - minSize) * fillAmount) + minSize;
			rectTransform.sizeDelta = size;
		}
	}
}
