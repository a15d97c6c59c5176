/*
 * Wraps the static NewsFlash calls behind one scene component and a set of static members. Init
 * fills a parameter dictionary once, and Load joins the game name and those parameters into a
 * query string for a placement. The instance methods named after download results turn their
 * string argument into static events. When image data for a placement completes, its native JSON
 * is parsed into a NativeAdPlacement and cached by name. Ad lookups, click reports and impression
 * reports act only on placements in that cache. Granting consent can clear the parameters and the
 * initialized flag, so the next Init runs again.
 */
using SOLVEDEX;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DaltaRel
{
	public class CrossPromotion : MonoBehaviour
	{
		/// <summary>
		/// Cache of parsed placements keyed by placement name; addNativePlacement fills it, and
		/// getNativeAds and the two report methods read it.
		/// </summary>
		private static Dictionary<string, NativeAdPlacement> placements = new Dictionary<string, NativeAdPlacement>();

		/// <summary>
		/// Query parameters added by AddParameter and appended by Load; the initialized flag below
		/// makes Init add them only once, until consent resets both.
		/// </summary>
		private static Dictionary<string, string> customParameters = new Dictionary<string, string>();

		private static bool initialized = false;

		/// <summary>
		/// Set by the first Awake; Revision reads it without a null check, so Init, which reads
		/// Revision, needs that Awake to have run.
		/// </summary>
		private static CrossPromotion _instance;

		public string revision;

		public string game;

		public static string Revision
		{
			get
			{
				return _instance.revision;
			}
		}

		public static string GameName
		{
			get
			{
				if (_instance == null)
				{
					return string.Empty;
				}
				return _instance.game;
			}
		}

		public static CrossPromotion Instance
		{
			get
			{
				return _instance;
			}
		}

		private void OnDestroy()
		{
			if (_instance != this)
			{
			}
		}

		private void Awake()
		{
			if (_instance == null)
			{
				_instance = this;
			}
			else
			{
				// Only this component is removed, not its GameObject, so the first instance stays
				// the one the statics use.
				UnityEngine.Object.Destroy(this);
			}
		}

		public static void Init()
		{
			// The log comes before the guard, so it appears on every call, including the one each
			// Load makes.
			Debug.Log("CrossPromotion: init <R" + Revision);
			if (initialized)
			{
				return;
			}
			initialized = true;
			string platform = string.Empty;
			platform = "android";
			AddParameter("platform", platform);
			AddParameter("crosspromo_rev", Revision.Trim());
			AddParameter("load_images", "true");
			NewsFlash.Init(GameName.Trim(), platform);
		}

		public static void GiveDataTrackingConsent(bool hasConsent)
		{
			string platform = string.Empty;
			platform = "android";
			NewsFlash.Init(GameName.Trim(), platform);
			NewsFlash.GiveDataTrackingConsent(hasConsent);
			// The parameters and flag are reset only when consent is granted and a CPConfig
			// instance exists; the next Init then adds platform, revision and image parameters
			// again without duplicate warnings.
			if (hasConsent)
			{
				CPConfig instance = CPConfig.Instance;
				if (instance != null)
				{
					instance.CloseCrossPromo();
					customParameters.Clear();
					initialized = false;
				}
			}
		}

		public static void Load(string placement)
		{
			Init();
			// With game 'Foo ' and revision 'R7' this builds
			// game=Foo&platform=android&crosspromo_rev=R7&load_images=true, the parameters
			// following in the dictionary's enumeration order; names and values are joined as
			// given, without escaping.
			string gameParameter = "game=" + GameName.Trim();
			foreach (KeyValuePair<string, string> customParameter in customParameters)
			{
				gameParameter = gameParameter + '&' + customParameter.Key + '=' + customParameter.Value;
			}
			Debug.Log("Load parameters: " + gameParameter);
			NewsFlash.Load(placement, gameParameter);
		}

		public static string GetNativeJson(string placement)
		{
			return NewsFlash.GetNativeJson(placement);
		}

		public void jsonDataDownloaded(string placement)
		{
			if (onJsonDidLoad != null)
			{
				onJsonDidLoad(placement);
			}
		}

		public void jsonDataFailed(string data)
		{
			// Expects 'placement&message': part 0 is the placement and part 1 the error text
			// passed to onJsonDidFail.
			string[] parsedData = data.Split('&');
			if (onJsonDidFail != null)
			{
				onJsonDidFail(parsedData[0], parsedData[1]);
			}
		}

		public void imageDataDownloaded(string placement)
		{
			if (onImageDataDownloaded != null)
			{
				onImageDataDownloaded(placement);
			}
		}

		public void imageDataFailed(string data)
		{
			string[] parsedData = data.Split('&');
			if (onImageDataDownloadFailed != null)
			{
				onImageDataDownloadFailed(parsedData[0], parsedData[1]);
			}
		}

		public void imageDataDownloadComplete(string placement)
		{
			// The placement is cached before the event is raised, so handlers can call
			// getNativeAds for it straight away.
			string nativeJson = GetNativeJson(placement);
			addNativePlacement(placement, new NativeAdPlacement(nativeJson));
			if (onImageDataDownloadComplete != null)
			{
				onImageDataDownloadComplete(placement);
			}
		}

		public static void addNativePlacement(string placementName, NativeAdPlacement placement)
		{
			// An existing entry is replaced, so a repeated download leaves only the newest parse.
			if (placements.ContainsKey(placementName))
			{
				placements[placementName] = placement;
			}
			else
			{
				placements.Add(placementName, placement);
			}
		}

		public static List<NativeAd> getNativeAds(string key)
		{
			if (placements.ContainsKey(key))
			{
				return placements[key].getAds();
			}
			// Unknown placements give null rather than an empty list.
			return null;
		}

		public static void onPromoClicked(string placement, int uniqueId)
		{
			// Clicks, like impressions below, are reported only for placements that finished
			// downloading and were cached.
			if (placements.ContainsKey(placement))
			{
				NewsFlash.reportAdClicked(placement, uniqueId);
			}
		}

		public static void onAdImpression(string placement, int uniqueId)
		{
			if (placements.ContainsKey(placement))
			{
				NewsFlash.reportAdImpression(placement, uniqueId);
			}
		}

		public static event JsonDidLoadCallback onJsonDidLoad;
		public static event ImageDataDownloadedCallback onImageDataDownloaded;
		public static event ImageDataDownloadCompleteCallback onImageDataDownloadComplete;
		public static event ImageDataDownloadFailedCallback onImageDataDownloadFailed;
		public static event JsonDidFailCallback onJsonDidFail;

		public static void AddParameter(string parameter, string value)
		{
			// The first value for a name wins; later ones only log a warning.
			if (customParameters.ContainsKey(parameter))
			{
				Debug.LogWarning("DaltaReltion: Adding duplicate parameter (" + parameter + ")");
			}
			else
			{
				customParameters.Add(parameter, value);
			}
		}

		public delegate void ImageDataDownloadCompleteCallback(string placement);

		public delegate void ImageDataDownloadFailedCallback(string placement, string errorMsg);

		public delegate void ImageDataDownloadedCallback(string placement);

		public delegate void JsonDidFailCallback(string placement, string errorMsg);

		public delegate void JsonDidLoadCallback(string placement);
	}
}
