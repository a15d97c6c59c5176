/*
 * Singleton that shows one server-error popup at a time. Once the player confirms the popup, it
 * saves the account and then either resets through ResetHelper or quits the application. A flag
 * blocks further popups until the confirmation handler finishes. It can also overwrite the current
 * account in place from a JSON player snapshot.
 */
namespace DalleNia
{
    using System;
    using UnityCommon.Singleton;
    using UnityEngine;
    using Newtonsoft.Json;
    using DalleNia.UI;
    using DalleNia.Tutorial;

    public class ServerErrorHandler : SingletonBehaviour<ServerErrorHandler>
    {
        public bool ShowingErrorPopup { get; private set; }

        public void ShowResettingPopup (string title, string description, Action onClose = null, GameObject prefab = null)
        {
            showPopup(title, description, onClose, reset: true, prefab);
        }

        public void ShowShutdownPopup(string title, string description, Action onClose = null, GameObject prefab = null)
        {
            showPopup(title, description, onClose, reset: false, prefab);
        }

        private void showPopup(string title, string description, Action onClose, bool reset, GameObject prefab = null)
        {
            // A request that arrives while a popup is open is dropped entirely, including its
            // onClose callback.
            if (ShowingErrorPopup)
            {
                return;
            }

            ShowingErrorPopup = true;
            if (TutorialManager.Exists)
            {
                TutorialManager.Instance.StopTutorials();
            }
            PopupManager.ShowNotificationPopup(title, description, "OK", () =>
            {
                // onClose runs before the save and before the reset or quit.
                if (onClose != null)
                {
                    onClose();
                }

                if (reset)
                {
                    SaveAndReset();
                }
                else
                {
                    SaveAndKill();
                }

                ShowingErrorPopup = false;
            }, prefab);
        }

        public void ReloadPlayer(string player)
        {
            // Replace makes Json.NET build fresh lists and objects instead of appending into the
            // existing ones, so the account ends up matching the snapshot rather than a merge of
            // the two.
            var settings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace};
            JsonConvert.PopulateObject(player, AccountManager.Current, settings);
            AccountManager.Instance.setRequestNumber(AccountManager.Current.requestNumber);
        }

        public void SaveAndReset()
        {
            AccountManager.Instance.ForcePauseOff();
            AccountManager.Instance.Save(true);
            ResetHelper.Reset("Empty", "startup", () =>
            {
                DalleNiaCaching.ClearAllCache();
                Resources.UnloadUnusedAssets();
            });
        }

        public void SaveAndKill()
        {
            AccountManager.Instance.ForcePauseOff();
            AccountManager.Instance.Save(true);
            Application.Quit();
        }
    }
}   
