/*
 * Base menu that holds a title label and forwards Retry and Exit calls to their events; each call
 * does nothing when no handler is subscribed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI
{
    public class DroneMenu : MonoBehaviour
    {
        [SerializeField]
        protected TMP_Text titleLabel;

        public delegate void OnRetryDelegate();
        public event OnRetryDelegate OnRetry;

        public delegate void OnExitDelegate();
        public event OnExitDelegate OnExit;

        public void Retry()
        {
            if (OnRetry != null)
                OnRetry();
        }

        public void Exit()
        {
            if (OnExit != null)
                OnExit();
        }
    }
}
