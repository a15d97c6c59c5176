/*
 * A tab for one difficulty setting that locks itself while not activated and can show a blinking
 * notification.
 */
using DalleNia.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI
{
    public class DifficultyTab : UITab
    {
        [SerializeField]
        private GameConstants.DifficultySetting difficulty;
        [SerializeField]
        private NotificationItem notification;

        [SerializeField]
        private GameObject lockObj;

        public GameConstants.DifficultySetting Difficulty { get { return difficulty; } }

        protected override void Refresh() {
            base.Refresh();

            // Inactive tabs cannot be clicked and show the lock object instead.
            Button.interactable = Activated;
            lockObj.SetActive(!Activated);
        }

        void OnEnable()
        {
            // Reapplies the notification's own Enabled state each time the tab is enabled, which
            // calls Blink again when it is on.
            ShowNotification(notification.Enabled);
        }

        public void ShowNotification(bool show)
        {
            if (show)
            {
                notification.gameObject.SetActive(true);
                notification.Blink();
            }
            else
            {
                notification.Off();
            }
        }
    }
}
