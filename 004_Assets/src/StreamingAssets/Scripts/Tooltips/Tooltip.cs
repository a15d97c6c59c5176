/*
 * Fills a spawned tooltip's labels, plays an optional sound when it appears, and shows one of two
 * arrows; TooltipManager calls SetTop and SetArrowOffset after placing it.
 */
using TMPro;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.Tooltips
{
    /// <summary>
    /// Tooltip that displays both the description and title.
    /// </summary>
    public class Tooltip : MonoBehaviour
    {
        public TMP_Text descriptionLabel;
        public TMP_Text titleLabel;

        public GameObject topArrow;
        public GameObject bottomArrow;

        [SerializeField]
        protected AudioClipRef spawnSound;

        private void Awake()
        {
            if (spawnSound != null)
            {
                SFXManager.Instance.PlayOneShot(spawnSound);
            }
        }

        public void Init(LocalizedString descriptionText, LocalizedString titleText = null)
        {
            descriptionLabel.text = descriptionText;

            if (titleLabel != null)
            {
                // A null title leaves the label's prefab text as it is.
                if (titleText != null)
                {
                    titleLabel.text = titleText;
                }
            }
        }

        public void SetTop(bool top)
        {
            topArrow.SetActive(top);
            bottomArrow.SetActive(!top);
        }

        /// <summary>
        /// Adds to the current x, so repeated calls accumulate; for example, a tooltip clamped 40
        /// units left receives +40, shifting its arrows right toward the original point.
        /// </summary>
        public void SetArrowOffset(float offset)
        {
            topArrow.gameObject.transform.localPosition = new Vector2(topArrow.gameObject.transform.localPosition.x + offset, topArrow.gameObject.transform.localPosition.y);
            bottomArrow.gameObject.transform.localPosition = new Vector2(bottomArrow.gameObject.transform.localPosition.x + offset, bottomArrow.gameObject.transform.localPosition.y);
        }
    }
}
