/*
 * Displays the dialog text and one optional portrait on the left or right, restarting the teletype
 * whenever the text is set.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace DalleNia.UI.Dialogs
{
	public class DialogBox : MonoBehaviour
	{
		public TMP_Text body;
		public Image portraitLeft, portraitRight;

		public TeleType teleType;

		DialogLayout layout = DialogLayout.NONE;

		public void SetBodyText(string text_id)
		{
			body.text = text_id;

            teleType.ResetAndRun();
		}

		/// <summary>
		/// Applies only to the side that matches the current layout, so SetLayout must run first;
		/// the NONE layout shows no portrait.
		/// </summary>
		public void SetPortrait(Sprite portraitSprite)
		{
			if (layout == DialogLayout.LEFT &&
				portraitLeft)
			{
				portraitLeft.sprite = portraitSprite;
			}

			if (layout == DialogLayout.RIGHT &&
				portraitRight)
			{
				portraitRight.sprite = portraitSprite;
			}
		}

		public void SetLayout(DialogLayout layout)
		{
			if (this.layout != layout)
			{
				this.layout = layout;

				if (portraitLeft)
					portraitLeft.gameObject.SetActive(layout == DialogLayout.LEFT);

				if (portraitRight)
					portraitRight.gameObject.SetActive(layout == DialogLayout.RIGHT);


				RectTransform rect = (transform as RectTransform);
				// On a layout change only, shifts the box 100 right for LEFT and 100 left for any
				// other layout; starting from NONE, LEFT then RIGHT returns it to its starting
				// spot.
				rect.anchoredPosition = new Vector2(rect.anchoredPosition.x + (layout == DialogLayout.LEFT ? 100 : -100), rect.anchoredPosition.y);
			}
		}
	}
}
