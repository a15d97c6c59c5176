/*
 * Shows a spinning wheel while loading and gives up after 5.5 s of real time: it closes the cross
 * promo through cpConfig, stops that component's coroutines and hides itself. Update runs only
 * while the object is active, so the timeout counts from StartLoading.
 */
using UnityEngine;

namespace DaltaRel
{
    public class LoadingOverlay : MonoBehaviour
    {
        public GameObject loadingWheel;
        public CPConfig cpConfig;
        const float timeOutSec = 5.5f;

        private float loadTimeStart;
        public void StartLoading()
        {
            gameObject.SetActive(true);
            loadTimeStart = Time.realtimeSinceStartup;
        }

        public void StopLoading()
        {
            gameObject.SetActive(false);
        }

        private void Awake()
        {
            StopLoading();
        }

        private void Update()
        {
            if (Time.realtimeSinceStartup - loadTimeStart > timeOutSec)
            {
                TimeOut();
            }

            if (loadingWheel)
            {
                // At 360 degrees per second the wheel makes one full turn each second.
                loadingWheel.transform.Rotate(-Vector3.forward, 360 * Time.deltaTime);
            }
        }

        private void TimeOut()
        {
            Debug.LogError("Loading Timed Out");
            cpConfig.CloseCrossPromo();
            cpConfig.StopAllCoroutines();
            gameObject.SetActive(false);
        }
    }
}
