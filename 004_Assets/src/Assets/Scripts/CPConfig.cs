/*
 * Drives a cross-promotion panel for the "cross_promo" placement. Init subscribes to
 * CrossPromotion's load events and starts a load. When the JSON arrives, seven list cells are
 * pre-built. When the images finish, a featured ad index is drawn from a day-seeded random
 * sequence, the cells are resized to the ad count, isReady is set, onCrossPromoReady fires and
 * then each ad is preloaded. ShowCrossPromo waits for isReady before filling the feature icon.
 * OpenCrossPromo makes an MD5 instance id, shows the list and logs an open metric, and
 * CloseCrossPromo reverses this and clears the id. One instance is kept as a static singleton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using SOLVEDEX;
using RentaLia.BI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.UI;

namespace DaltaRel
{
    /// <summary>
    /// A script used for controlling behavior of the cross promo system.
    /// </summary>
    public class CPConfig : MonoBehaviour
    {
        //DELEGATES
        public delegate void CrossPromo_OpenedCallback();
		
		public delegate void CrossPromo_ClosedCallback();
		
        public delegate void CrossPromo_ReadyCallback ();

        //CALLBACKS
        public static event CrossPromo_OpenedCallback onCrossPromoOpened;
		public static event CrossPromo_ClosedCallback onCrossPromoClosed;
        public static event CrossPromo_ReadyCallback onCrossPromoReady;

        /// <summary>
        /// Set by the first Awake and cleared in OnDestroy, but only by that same instance.
        /// </summary>
        private static CPConfig _instance;
        private const string placement = "cross_promo";
        /// <summary>
        /// Static, so text scaling runs at most once until the owning instance is destroyed and
        /// resets it.
        /// </summary>
        private static bool hasScaledText = false;

        //ASSIGNABLE ITEMS
        public RawImage featureIcon;
        public PromotionPage itemList;
        public PromotionItem featureItem;
		public AutoScroll autoScroll;
        public LoadingOverlay loadingOverlay;
        public FadeTransition fadeTransition;

        public GameObject fade;

        [Space]
        public GameObject ItemPrefab;

        //PRIVATE
        private VerticalLayoutGroup gridGroup;
        private float buttonStartLocation;
		/// <summary>
		/// Stays -1 until image download completes. It is assigned before isReady becomes true, so
		/// code that waits for isReady sees a real index.
		/// </summary>
		private int featuredIndex = -1;
        private ListItem selectedListItem;

        /// <summary>
        /// The PromotionItem cells under the grid, matched one-to-one with ads by index when the
        /// list is populated.
        /// </summary>
        private List<PromotionItem> cells = new List<PromotionItem>();
        private bool isReady = false;

        //Properties

        public static CPConfig Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Holds a 32-character hex id while the panel is open and is empty after CloseCrossPromo.
        /// </summary>
        public string cpInstanceId { get; private set; }

        public bool IsReady
        {
            get { return isReady; }
        }

        //Defaults

        private void Awake()
        {
            // A duplicate destroys only this component, and the rest of Awake still runs on it;
            // OnDestroy then skips the shared cleanup because _instance is not the duplicate.
            if (_instance == null)
                _instance = this;
            else
                GameObject.Destroy(this);
            Debug.Log("CPConfig Awake");

            // The list starts collapsed at zero scale.
            itemList.gameObject.transform.localScale = Vector3.zero;
            gridGroup = itemList.gameObject.GetComponentInChildren<VerticalLayoutGroup>();
            // Records the button's resting x so that HideCrossPromo can tween it back there.
            buttonStartLocation = featureIcon.transform.parent.localPosition.x;
            fade.SetActive(false);
        }

        void Start()
        {
            
        }


        public void Init()
        {
            // Removing each handler before adding it means repeated Init calls, for example
            // through LoadCrossPromo, never subscribe twice; removing a handler that is not
            // attached does nothing.
            CrossPromotion.onJsonDidLoad -= CrossPromotion_onjsonDataDownloaded;
            CrossPromotion.onJsonDidFail -= CrossPromotion_onJsonDidFail;
            CrossPromotion.onImageDataDownloadFailed -= CrossPromotion_onImageDataDownloadFailed;
            CrossPromotion.onImageDataDownloadComplete -= CrossPromotion_onImageDataDownloadComplete;

            CrossPromotion.onJsonDidLoad += CrossPromotion_onjsonDataDownloaded;
            CrossPromotion.onJsonDidFail += CrossPromotion_onJsonDidFail;
            CrossPromotion.onImageDataDownloadFailed += CrossPromotion_onImageDataDownloadFailed;
            CrossPromotion.onImageDataDownloadComplete += CrossPromotion_onImageDataDownloadComplete;

            CrossPromotion.Init();
            CrossPromotion.Load(placement);
        }

        public void LoadCrossPromo()
        {
            Debug.Log("LoadCrossPromo");
            Init();
        }

        public void ShowCrossPromo()
		{
            StartCoroutine(IShowCrossPromo());
		}

        IEnumerator IShowCrossPromo()
        {
            // WaitUntil checks the condition once per frame until image loading has finished and
            // the featured index is set.
            yield return new WaitUntil(delegate { return isReady == true; });

            var ads = CrossPromotion.getNativeAds(placement);
            if (ads != null && ads.Count > 0)
            {
                StartCoroutine(SetFeatureIcon(ads[featuredIndex]));
            }
            else
            {
                Debug.LogError("CPConfig: Error getting Ads");
            }
        }

        public void HideCrossPromo()
        {
            // A DOTween slide back to the recorded x over half a second.
            featureIcon.transform.parent.DOLocalMoveX(buttonStartLocation, .5f);
            PromotionItem.ClearCache();
        }


        private void Update()
        {
            // On Android, Unity maps the back button to KeyCode.Escape, so back closes the open
            // list.
            if (Input.GetKeyUp(KeyCode.Escape) && itemList.gameObject.activeInHierarchy)
            {
                CloseCrossPromo();
            }
        }

        //CALLBACKS
        private void CrossPromotion_onJsonDidFail(string _placement, string errorMsg)
        {
            // The CrossPromotion events are shared by all placements, so any other placement name,
            // compared case-insensitively, is ignored.
            if (!placement.Equals(_placement, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            //ERROR
            Debug.LogError("CrossPromotion_onJsonDidFail: " + _placement + " - " + errorMsg);

            // Detaches the failure and image handlers so that no more callbacks for this load
            // arrive; onJsonDidLoad stays attached, and Init re-subscribes everything later.
            CrossPromotion.onImageDataDownloadFailed -= CrossPromotion_onImageDataDownloadFailed;
            CrossPromotion.onImageDataDownloadFailed -= CrossPromotion_onImageDataDownloadFailed;
            CrossPromotion.onJsonDidFail -= CrossPromotion_onJsonDidFail;
            CrossPromotion.onImageDataDownloadFailed -= CrossPromotion_onImageDataDownloadFailed;
            CrossPromotion.onImageDataDownloadComplete -= CrossPromotion_onImageDataDownloadComplete;

            if (featureIcon)
            {
                featureIcon.transform.parent.gameObject.SetActive(false);
            }
            CloseCrossPromo();
        }

        private void CrossPromotion_onImageDataDownloadFailed(string _placement, string errorMsg)
        {
            if (!placement.Equals(_placement, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            //ERROR
            Debug.LogError("CrossPromotion_onImageDataDownloadFailed: " + _placement + " - " + errorMsg);

            CrossPromotion.onJsonDidFail -= CrossPromotion_onJsonDidFail;
            CrossPromotion.onImageDataDownloadFailed -= CrossPromotion_onImageDataDownloadFailed;
            CrossPromotion.onImageDataDownloadComplete -= CrossPromotion_onImageDataDownloadComplete;

            if (featureIcon)
            {
                featureIcon.transform.parent.gameObject.SetActive(false);
            }
            CloseCrossPromo();
        }

        private void CrossPromotion_onjsonDataDownloaded(string _placement)
        {
            if (!placement.Equals(_placement, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            //Success
            Debug.Log("CrossPromotion_onjsonDataDownloaded: " + _placement);

            // onImageDataDownloadComplete stays attached because image completion is still to
            // come.
            CrossPromotion.onJsonDidFail -= CrossPromotion_onJsonDidFail;
            CrossPromotion.onImageDataDownloadFailed -= CrossPromotion_onImageDataDownloadFailed;

            //build list of items to display

            StartCoroutine(BuildListView(7));
        }

        private void CrossPromotion_onImageDataDownloadComplete(string _placement)
        {
            if (!placement.Equals(_placement, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            
            Debug.Log("CrossPromotion_onImageDataDownloadComplete: " + _placement);
            
            // After this, only onJsonDidLoad remains subscribed until Init runs again.
            CrossPromotion.onJsonDidFail -= CrossPromotion_onJsonDidFail;
            CrossPromotion.onImageDataDownloadFailed -= CrossPromotion_onImageDataDownloadFailed;
            CrossPromotion.onImageDataDownloadComplete -= CrossPromotion_onImageDataDownloadComplete;

            var ads = CrossPromotion.getNativeAds(placement);
            // Saves Unity's global random state and restores it after reseeding, so other code's
            // random sequence is unaffected.
            var initState = UnityEngine.Random.state;
            // The seed depends only on the day, so the draws repeat all day, and for the same ad
            // count they usually pick the same featured ad.
            UnityEngine.Random.InitState(DateTime.Today.DayOfYear + 1);
            var startTime = DateTime.Now;

            var index = -1;
            while (true)
            {
                // Subtracting from 1 keeps u and v in (0,1]. Pairs whose squared length falls
                // outside (0,1] are redrawn while the Milliseconds part of the elapsed time is
                // under 16.
                var u = 1.0f - UnityEngine.Random.value;
                var v = 1.0f - UnityEngine.Random.value;
                var value = u * u + v * v;
                if ((value > 1.0f || 0.0f >= value) && (DateTime.Now - startTime).Milliseconds < 16)
                {
                    continue;
                }

                // Example: u = v = 0.6 gives s = 0.72, then sqrt(-2·ln 0.72 / 0.72) ≈ 0.955, which
                // rounds to index 1 and is accepted when there are at least two ads.
                value = Mathf.Sqrt(-2.0f * Mathf.Log(value) / value);
                index = Mathf.RoundToInt(value);
                if (!(index < 0 || index > ads.Count - 1))
                {
                    break;
                }

                if ((DateTime.Now - startTime).Milliseconds >= 16)
                {
                    break;
                }
            }

            // If the time budget ends with an index out of range, taking it modulo the count wraps
            // it; for example, 5 with 3 ads becomes 2. With no ads the result is 0.
            var localIndex = ads.Count > 0 ? index % ads.Count : 0;
            UnityEngine.Random.state = initState;

            featuredIndex = localIndex;
            StartCoroutine(PrePopulateListView(ads));
        }

        private IEnumerator SetFeatureIcon(SOLVEDEX.NativeAd ad)
        {


            // Yields on PromotionItem.Init so that the icon finishes loading before the coroutine
            // continues.
            yield return featureIcon.GetComponent<PromotionItem>().Init(ad, this);

            yield return new WaitUntil(delegate { return isReady == true; });
        }

        //ITEM LIST MANAGEMENT
        public void ShowItemList()
        {
            Debug.Log("ShowItemList");
            var ads = CrossPromotion.getNativeAds(placement);
            if (ads == null || ads.Count == 0)
            {
                Debug.LogError("Error getting ads data");
                return;
            }
            if (itemList)
            {
                PopulateListView(ads);
            }
        }

        IEnumerator BuildListView(int count)
        {
            // Reuses existing cells under the grid and then adds cells from the prefab or destroys
            // trailing ones, one per frame. For example, 3 existing cells and a count of 7 means 4
            // instantiations over 4 frames.
            cells = new List<PromotionItem>(gridGroup.GetComponentsInChildren<PromotionItem>());
            if (cells.Count != count)
            {
                while (cells.Count < count)
                {
                    var item = Instantiate(ItemPrefab);
                    // Passing false keeps the prefab's local transform instead of its world
                    // position under the new parent.
                    item.transform.SetParent(gridGroup.transform, false);
                    cells.Add(item.GetComponent<PromotionItem>());
                    yield return null;
                }
                while (cells.Count > count)
                {
                    var item = cells[cells.Count-1].gameObject;
                    cells.RemoveAt(cells.Count - 1);
                    Destroy(item);
                    yield return null;
                }
            }
        }

        IEnumerator PrePopulateListView(List<SOLVEDEX.NativeAd> data)
        {
            // Resizing finishes before isReady is set, so PopulateListView can index data by cell
            // position.
            yield return BuildListView(data.Count);

            isReady = true;

            if (onCrossPromoReady != null)
            {
                onCrossPromoReady();
            }

            for (int i = 0; i < data.Count; i++)
            {
                // Preloads ads one after another; each yield waits for the previous ad to finish.
                yield return PromotionItem.PreLoad(data[i]);
            }
        }


        IEnumerator ScaleText()
        {
            if (!hasScaledText)
            {
                hasScaledText = true;
                var scaler = GetComponentInParent<CanvasScaler>();
                var resolution = scaler.referenceResolution;
                // The diagonal of the reference resolution divided by 2500·√2. For example,
                // 1920×1080 gives about 2202.9 / 3535.5 ≈ 0.623, and 2500×2500 gives exactly 1.
                float fsize = Mathf.Pow(Mathf.Pow(resolution.x, 2) + Mathf.Pow(resolution.y, 2), .5f);
                fsize = fsize / (2500 * Mathf.Pow(2, .5f));
                Debug.Log("CrossPromo - Text Scale Factor: " + fsize);

                var cellText = GetComponentsInChildren<Text>();
                yield return new WaitForSeconds(.05f);
                for (int i = 0; i < cellText.Length; i++)
                {
                    cellText[i].resizeTextMinSize = Mathf.RoundToInt(cellText[i].resizeTextMinSize * fsize);
                    cellText[i].resizeTextMaxSize = Mathf.RoundToInt(cellText[i].resizeTextMaxSize * fsize);
                    cellText[i].resizeTextForBestFit = true;
                    cellText[i].SetAllDirty();

                    // realtimeSinceStartup minus unscaledTime is the time spent in the current
                    // frame. The loop yields once this passes 90% of the smoothed frame time,
                    // spreading the work across frames.
                    if (Time.realtimeSinceStartup - Time.unscaledTime >= Time.smoothDeltaTime * .9f)
                    {
                        yield return null;
                    }
                }
                yield return null;

                //find cell with longest text

                int longestIndex = 0;
                var gText = gridGroup.GetComponentsInChildren<Text>();
                for (int i = 0; i < gText.Length; i++)
                {
                    if (gText[i].text.Length > gText[longestIndex].text.Length)
                    {
                        longestIndex = i;
                    }
                    if (Time.realtimeSinceStartup - Time.unscaledTime >= Time.smoothDeltaTime * .9f)
                    {
                        yield return null;
                    }
                }

                int finalFontSize = gText[longestIndex].cachedTextGenerator.fontSizeUsedForBestFit;
                for (int i = 0; i < gText.Length; i++)
                {
                    // For example, a best-fit size of 40 with fsize 0.623 gives a fixed size of
                    // 24, and best fit is then turned off so the size stays put.
                    gText[i].fontSize = (int)(finalFontSize * fsize);
                    gText[i].resizeTextForBestFit = false;
                    gText[i].SetAllDirty();

                    if (Time.realtimeSinceStartup - Time.unscaledTime >= Time.smoothDeltaTime * .9f)
                    {
                        yield return null;
                    }
                }
            }
        }

        //Populates list for ITEM CLICK
        public void PopulateListView(List<SOLVEDEX.NativeAd> data)
        {
            loadingOverlay.StartLoading();
            if (itemList != null)
            {

                PromotionItem item;
                // Reads data at featuredIndex, so this needs image loading to have finished first.
                StartCoroutine(featureItem.Init(data[featuredIndex], this));

                // Indexes data[i] for every cell, which relies on PrePopulateListView having sized
                // cells to the ad count.
                for (int i = 0; i < cells.Count; i++)
                {
                    item = cells[i];
                    StartCoroutine(item.Init(data[i], this));
                    if (i == featuredIndex)
                    {
                        //set selected index
                        selectedListItem = item.GetComponent<ListItem>();
                        selectedListItem.Select();
                    }
                }

                autoScroll.UpdateList(featuredIndex);

                StartCoroutine(ScaleText());
            }

            //align top
            var position = gridGroup.transform.localPosition;
            position.y = 0;
            gridGroup.transform.localPosition = position;

            // Runs after the list's show completes: the overlay stops, auto-scroll starts and the
            // feature icon is hidden while the list is visible.
            itemList.Show(() =>
            {
                loadingOverlay.StopLoading();
                autoScroll.StartScroll();
                featureIcon.gameObject.SetActive(false);
            });
         
        }

        public void SetFeatureSpot(SOLVEDEX.NativeAd data)
        {
            fadeTransition.BeginFade(() => {
                StartCoroutine(featureItem.Init(data, this));
            });
        }

        //CROSSPROMO BASE OPEN/CLOSE
        public void OpenCrossPromo()
		{
            if (onCrossPromoOpened != null)
            {
                onCrossPromoOpened();
            }

            // The current time as seconds since the Unix epoch, converted to a float.
            DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            Single timestamp = Convert.ToSingle((System.DateTime.UtcNow - epochStart).TotalSeconds);
            // Two random ints are joined into a long, the first shifted into the upper 32 bits and
            // ORed with the second. The result is concatenated with the device id, placement, game
            // name, uptime and timestamp.
            string instanceId = ((long)UnityEngine.Random.Range(-int.MaxValue, int.MaxValue) << 32
                                 | UnityEngine.Random.Range(-int.MaxValue, int.MaxValue)) +
                                SystemInfo.deviceUniqueIdentifier +
                                placement + CrossPromotion.GameName +
                                Time.realtimeSinceStartup + timestamp;

            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(instanceId);
            MD5 md5 = MD5.Create();
            byte[] hash = md5.ComputeHash(bytes);
            // BitConverter gives dash-separated uppercase hex pairs; removing the dashes leaves 32
            // hex characters for the 16-byte MD5 hash.
            cpInstanceId = System.BitConverter.ToString(hash).Replace("-", String.Empty);


            fade.SetActive(true);

            ShowItemList();

            var ads = CrossPromotion.getNativeAds(placement);
            // Builds a bracketed, comma-separated list of ad ids, such as "[12,7,30]", or "[]"
            // when ads are null or empty.
            string adsList = "[" + (ads != null && ads.Count > 0 ? ads[0].id.ToString() : "");
            for (int i = 1; ads != null && i < ads.Count; i++)
                adsList += "," + ads[i].id.ToString();
            adsList += "]";

            var eventData = new Dictionary<string, string>();
            eventData.Add("InstanceID", cpInstanceId);
            eventData.Add("GameName", CrossPromotion.GameName);
            eventData.Add("AdsList", adsList);
            eventData.Add("UTCTime", DateTime.UtcNow.ToString());
            eventData.Add("LocalTime", DateTime.Now.ToString());
            eventData.Add("OperatingSystem", SystemInfo.operatingSystem);
            eventData.Add("ProcessorCount", SystemInfo.processorCount.ToString());
            eventData.Add("ProcessorFrequency", SystemInfo.processorFrequency.ToString());
            eventData.Add("SystemMemorySize", SystemInfo.systemMemorySize.ToString());
			// Sends the open event with the instance id and device details at normal priority.
			Metrics.LogEvent("CrossPromo_Open", eventData, MetricsPriority.Normal);
		}

        public void CloseCrossPromo()
		{
            fade.SetActive(false);
            featureIcon.gameObject.SetActive(true);
			autoScroll.StopScroll();
			// Hides the list only when it is active, so closing after a load failure, before the
			// list was shown, skips Hide.
			if (itemList.gameObject.activeInHierarchy)
			{
				itemList.Hide ();
			}

            cpInstanceId = string.Empty;

			if (onCrossPromoClosed != null) 
			{
				onCrossPromoClosed();
			}

        }

        private void OnDestroy()
        {
            // A duplicate that Awake destroyed reaches this method too, and it must not clear the
            // live instance's shared state.
            if (_instance != this)
                return;
            
            PromotionItem.ClearCache();
            _instance = null;
            hasScaledText = false;
        }
    }
}
