/*
 * Shows an event reward's point value and icon, tinting both with the collected color while the
 * reward is not active.
 */
using DalleNia.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI.Menus
{
    public class EventReward : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI pointsLabel;

        [SerializeField]
        private Image icon;

        public void Init(int points, Sprite icon, bool active)
        {
            pointsLabel.text = points.ToString();
            this.icon.sprite = icon;
            SetActive(active);
        }

        /// <summary>
        /// Only tints: the background Image on this object and the icon. It does not change the
        /// GameObject's active state.
        /// </summary>
        public void SetActive(bool active)
        {
            if (active)
            {
                GetComponent<Image>().color = Color.white;
                icon.color = Color.white;
            }
            else
            {
                GetComponent<Image>().color = GameConstants.COLOR_COLLECTED;
                icon.color = GameConstants.COLOR_COLLECTED;
            }
        }
    }
}
