/*
 * Drives the news_on_launch placement as a one-shot popup. Awake registers this scene instance,
 * hides the view and subscribes to three CrossPromotion events; the first event for this
 * placement, success or failure, removes all three subscriptions. On success the first ad's image
 * is loaded into the view's NewsOnLaunchItem, loadState moves to DoneLoading and
 * onNewsOnLaunch_Loaded fires. Failures fire onNewsOnLaunch_Failed instead. Show waits in a
 * coroutine for DoneLoading, then shows the view and reports an impression.
 */
using SOLVEDEX;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DaltaRel
{
    public class NewsOnLaunchConfig : MonoBehaviour
    {
        public delegate void NewsOnLaunch_Loaded();
        public delegate void NewsOnLaunch_Dismissed();
        public delegate void NewsOnLaunch_Failed();

        public static event NewsOnLaunch_Loaded onNewsOnLaunch_Loaded;
        public static event NewsOnLaunch_Loaded onNewsOnLaunch_Dismissed;
        public static event NewsOnLaunch_Failed onNewsOnLaunch_Failed;

        public PromotionPage view = null;
        private static NewsOnLaunchConfig _instance;
        public static NewsOnLaunchConfig Instance
        {
            get
            {
                return _instance;
            }
        }

        private NativeAd ad = null;
        /// <summary>
        /// Load moves it from Preload to Loading and PopulateView to DoneLoading; WaitForLoaded
        /// starts a load only from Preload.
        /// </summary>
        private LoadState loadState = LoadState.Preload;

        private enum LoadState
        {
            Preload,
            Loading,
            DoneLoading,
        }

        /// <summary>
        /// Compared case-insensitively with the placement that each CrossPromotion event carries.
        /// </summary>
        const string placement = "news_on_launch";

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
            else
            {
                DestroyImmediate(this);
            }
            loadState = LoadState.Preload;
            view.transform.localScale = Vector3.zero;

            CrossPromotion.onImageDataDownloadComplete += NewsOnLaunch_onImageDataDownloadComplete;
            CrossPromotion.onJsonDidFail += NewsOnLaunch_onJsonDidFail;
            CrossPromotion.onImageDataDownloadFailed += NewsOnLaunch_onImageDataDownloadFailed;

            view.Hide();
        }

        private void Start()
        {
            // Makes sure the shared query parameters exist before any Load; a repeated Init only
            // logs and returns.
            CrossPromotion.Init();
            view.Hide();
        }

        public void Load()
        {
            loadState = LoadState.Loading;
            Debug.Log("NewsOnLaunchConfig: Load");
            CrossPromotion.Load(placement);
        }

        public void Show()
        {
            StartCoroutine(WaitForLoaded());
        }

        private IEnumerator WaitForLoaded()
        {
            // A caller that already ran Load, as NewsOnLaunchWrapper does, does not trigger a
            // second load here.
            if (loadState == LoadState.Preload)
            {
                Load();
            }
            Debug.Log("NewsOnLaunchConfig: WaitForLoaded");
            // The predicate is checked each frame, and the view is shown only once PopulateView
            // has set DoneLoading.
            yield return new WaitUntil(() => { return loadState == LoadState.DoneLoading; });
            view.Show();
            // ad is assigned in the download handler before PopulateView can reach DoneLoading, so
            // its id is set here.
            CrossPromotion.onAdImpression(placement, ad.id);
            Debug.Log("NewsOnLaunchConfig: Show");
        }

        private void NewsOnLaunch_onImageDataDownloadComplete(string _placement)
        {
            Debug.Log("NewsOnLaunchConfig: DownloadComplete " + _placement);
            // Events for other placements, such as cross_promo, are ignored and leave the
            // subscriptions in place.
            if (!placement.Equals(_placement, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            CrossPromotion.onImageDataDownloadComplete -= NewsOnLaunch_onImageDataDownloadComplete;
            CrossPromotion.onJsonDidFail -= NewsOnLaunch_onJsonDidFail;
            CrossPromotion.onImageDataDownloadFailed -= NewsOnLaunch_onImageDataDownloadFailed;

            string nativeJson = CrossPromotion.GetNativeJson(placement);
            CrossPromotion.addNativePlacement(placement, new NativeAdPlacement(nativeJson));
            var ads = CrossPromotion.getNativeAds(placement);
            // An empty result logs a warning and raises no event, leaving loadState at Loading.
            if (ads == null || ads.Count == 0)
            {
                Debug.LogWarning("NewsOnLaunchConfig: Ads are empty or null");
                return;
            }
            // Only the first ad in the placement is shown.
            ad = ads[0];
            StartCoroutine(PopulateView(ad));
        }

        private void NewsOnLaunch_onJsonDidFail(string _placement, string errorMsg)
        {
            if (!placement.Equals(_placement, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            Debug.LogError("NewsOnLaunch_onJsonDidFail: " + _placement);
            CrossPromotion.onImageDataDownloadComplete -= NewsOnLaunch_onImageDataDownloadComplete;
            CrossPromotion.onJsonDidFail -= NewsOnLaunch_onJsonDidFail;
            CrossPromotion.onImageDataDownloadFailed -= NewsOnLaunch_onImageDataDownloadFailed;
            if (onNewsOnLaunch_Failed != null)
            {
                onNewsOnLaunch_Failed();
            }
        }

        private void NewsOnLaunch_onImageDataDownloadFailed(string _placement, string errorMsg)
        {
            if (!placement.Equals(_placement, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            Debug.LogError("NewsOnLaunch_onImageDataDownloadFailed: " + _placement);
            CrossPromotion.onImageDataDownloadComplete -= NewsOnLaunch_onImageDataDownloadComplete;
            CrossPromotion.onJsonDidFail -= NewsOnLaunch_onJsonDidFail;
            CrossPromotion.onImageDataDownloadFailed -= NewsOnLaunch_onImageDataDownloadFailed;
            if (onNewsOnLaunch_Failed != null)
            {
                onNewsOnLaunch_Failed();
            }
        }

        private IEnumerator PopulateView(NativeAd data)
        {
            // The item is looked up on the view's own GameObject, which must carry a
            // NewsOnLaunchItem.
            NewsOnLaunchItem promo = view.gameObject.GetComponent<NewsOnLaunchItem>();

            if (data == null || view == null || promo == null)
            {
                Debug.LogError("NewsOnLaunchItem componenet not found");
                yield break;
            }
            // Yielding the item's enumerator runs it as a nested coroutine, so DoneLoading is set
            // only after the image has loaded.
            yield return promo.Init(data);
            loadState = LoadState.DoneLoading;
            if (onNewsOnLaunch_Loaded != null)
            {
                onNewsOnLaunch_Loaded();
            }
        }

        /// <summary>
        /// Only raises onNewsOnLaunch_Dismissed; NewsOnLaunchItem.OnCloseClicked hides and destroys
        /// the view.
        /// </summary>
        public void CloseNewsOnLaunch()
        {
            if (onNewsOnLaunch_Dismissed != null)
            {
                onNewsOnLaunch_Dismissed();
            }
        }
    }
}
