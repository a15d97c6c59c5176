/*
 * Starts the launch news once per session, guarded by a static flag. It grants tracking consent,
 * then loads and shows the news popup only if the trigger mission is completed. After that it
 * loads the cross_promo placement in either case. A failed popup destroys this object at once, and
 * a dismissed one destroys it after two scaled seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DalleNia;

namespace DaltaRel
{
    public class NewsOnLaunchWrapper : MonoBehaviour
    {
        private static bool newsHasShown = false;
        public MissionStatic triggerMission = null;
        private void Start()
        {
            if(newsHasShown)
            {
                return;
            }
            CrossPromotion.GiveDataTrackingConsent(true);
            if (AccountManager.Current.HasMissionCompleted(triggerMission))
            {
                NewsOnLaunchConfig.onNewsOnLaunch_Failed += NewsFailed;
                NewsOnLaunchConfig.onNewsOnLaunch_Dismissed += NewsDismissed;
                NewsOnLaunchConfig.Instance.Load();
                NewsOnLaunchConfig.Instance.Show();
            }
            CrossPromotion.Load("cross_promo");
            newsHasShown = true;
        }

        private void NewsFailed()
        {
            Destroy(gameObject);
        }

        private void NewsDismissed()
        {
            StartCoroutine(iSleepThenDestoy());
        }

        private IEnumerator iSleepThenDestoy()
        {
            yield return new WaitForSeconds(2);
            Destroy(gameObject);
        }
    }
}
