/*
 * Resolves GUIDs of object references to an asset bundle and asset path, and loads those bundles
 * and assets through coroutines on a singleton MonoBehaviour. Startup must run first. It reads the
 * persisted versions and DLC URL, the manifest shipped with the app and the version stored in the
 * master bundle. UpdateDLC then picks the server manifest, loads the lookup and bundle data from
 * the master bundle, builds the GUID cache and can preload bundles. Object loads go through
 * ObjLoadRequest, which loads the bundle and its dependencies through LoadBundleAsync and then
 * extracts the asset. Per-bundle AssetBundleState records and one manager-wide error value are
 * shared by all of these paths.
 */
namespace DLC {
	using UnityEngine;
	using UnityEngine.Networking;
	using UnityCommon;
	using UnityCommon.Util;
	using UnityCommon.Singleton;
	using System.Collections;
	using System.Collections.Generic;
	using DownloadHandlerAssetBundle = UnityEngine.Networking.DownloadHandlerAssetBundle;
	using System;
	using System.IO;
	
	/// <summary>
	/// Forms the basis of the Dynamic Lookup Content system, is connected to the GUID, and key fields. Is a singleton providing access to global content.
	/// </summary>
	public class GlobalLookupManager : SingletonBehaviour<GlobalLookupManager> {
		/// <summary>
		/// Reserved paths in assetbundles and db
		/// </summary>
		public const string GLOBAL_LOOKUP_DATA_ASSET = "Assets/GlobalLookupData.asset";
		public const string GLOBAL_BUNDLE_DATA_ASSET = "Assets/GlobalBundleData.asset";
		/// <summary>
		/// Bundle that holds the lookup and bundle data assets. Startup reads only its version, and
		/// UpdateDLC reads both data assets.
		/// </summary>
		public const string MASTER_BUNDLE = "master.unity3d";

		/// <summary>
		/// State data
		/// </summary>		
		private List<Coroutine> coroutines = new List<Coroutine>();
		/// <summary>
		/// localManifest is set by Startup. serverManifest is set by UpdateDLC, either from the DLC
		/// URL or as the local manifest when no URL is known. LoadFromLocalOrCacheOrDownload
		/// compares bundle hashes from both.
		/// </summary>
		private AssetBundleManifest serverManifest, localManifest;
		/// <summary>
		/// Entries are created lazily by the indexer and never removed; unloading only clears the
		/// bundle inside an entry.
		/// </summary>
		private UDictionary<string, AssetBundleState> bundleStates = new UDictionary<string, AssetBundleState>();
		public float forceWaitBundle = 0f;

		//used to resolve guid -> bundle + path of object
		public GlobalLookupData globalData; //contains also bundle usage data, per instance usage checks etc...
		public GlobalBundleData globalBundleData;
		/// <summary>
		/// Filled by buildGuidCache; stays empty until UpdateDLC has loaded globalData.
		/// </summary>
		private Dictionary<string, BundleObj> guid2BundleObj = new Dictionary<string, BundleObj>(); 
		/// <summary>
		/// Persisted by save and load. UpdateDLC makes a URL it receives end with "/" so that
		/// bundle names can be appended directly.
		/// </summary>
		private string currentDLCURL = string.Empty; //current url used for DLC
		public float forceWaitObject = 0f;

		private struct BundleObj {
			public BundleInfo Info;
			public string Path;
		}

		//error reporting
		public enum DLCError { None, LocalManifest, RemoteManifest, LocalBundle, RemoteBundle, UnbundledReference }
		public delegate void DLCErrorDelegate(DLCError error, string description);
		public DLCError error { get; private set; }
		public event DLCErrorDelegate OnError;

		/// <summary>
		/// The error is stored even when it is None, and it stays until the next call.
		/// LoadBundleAsync and WaitForLoaded test this shared value, so one failure makes later
		/// loads fail until Startup or UpdateDLC resets it. OnError fires only for errors other
		/// than None.
		/// </summary>
		public void setError(DLCError error, string description = null) {
			this.error = error;
			if (this.error != DLCError.None && OnError != null) {
				OnError(this.error, description);
			}
		}

		//status reporting
		public struct StatusUpdate {
			public string status;
			public float numerator;
			public float denominator;
			public string info;
			public float downloadProgress;
			public Dictionary<string, long> bundleSizes;
		}
		public delegate void OnStatusUpdateDelegate(StatusUpdate statusUpdate);
		public static OnStatusUpdateDelegate OnStatusUpdate;
		public static void DoStatusUpdate(StatusUpdate statusUpdate) {
			if (OnStatusUpdate != null) {
				OnStatusUpdate(statusUpdate);
			}
		}
		public static void DoStatusUpdate(string status, float numerator, float denominator, string info = "", float downloadProgress = 0f, Dictionary<string, long> bundleSizes = null) {
			if (OnStatusUpdate != null) {
				OnStatusUpdate(new StatusUpdate() {
					status = status,
					numerator = numerator,
					denominator = denominator,
					info = info,
					downloadProgress = downloadProgress,
					bundleSizes = bundleSizes
				});
			}
		}
		//dlc finish event
		public delegate void OnDLCEndedDelegate(bool dlcIsNew, int version);
		public static event OnDLCEndedDelegate OnDLCEnded;

		/// <summary>
		/// Always false, so GetURL(false) always returns currentDLCURL.
		/// </summary>
		public static bool ignoreDLC {
			get {				
				return false;
			}
		}

		/// <summary>
		/// Utility functions for loading bundle asynchronously
		/// </summary>
		/// <param name="bundleName"></param>
		/// <returns></returns>
		public IEnumerator LoadBundleAsync(string bundleName, bool loadDependencies) {
			// Bundles that are LOADED or IN_USE return at once.
			if (IsBundleLoaded(bundleName)) {
				yield break;
			}
			// useCount stays raised while this load runs and is lowered on every exit path.
			AssetBundleState abs = this[bundleName];
			abs.useCount++;
			// A second caller for the same bundle only waits for the first load to leave LOADING.
			// It does not check the outcome, so callers must inspect the bundle themselves, as
			// WaitForLoaded does.
			if (abs.state == AssetBundleState.State.LOADING) {
				//already loading, wait until its not
				while (abs.state == AssetBundleState.State.LOADING) {
					yield return null;
				}
				abs.useCount--;
				yield break;
			}
			abs.state = AssetBundleState.State.LOADING;

			DoStatusUpdate("DLC_PREPARING_CONTENT", 0, 0);

			if (serverManifest != null) {
				// The dependencies are loaded without their own dependencies, because
				// GetAllDependencies already returns the full transitive set. Each nested iterator
				// is stepped by hand and its yields are passed on, so everything runs inside the
				// caller's coroutine.
				if (loadDependencies) {
					//load deps if there is
					string[] deps = serverManifest.GetAllDependencies(bundleName);

					for (int i = 0 ; i < deps.Length; i++) {
						if (deps[i].CompareTo(bundleName) != 0 && !IsBundleLoaded(deps[i])) {
							var e = LoadBundleAsync(deps[i], false);
							while (e.MoveNext()) {
								yield return e.Current;
							}
						}
						if (error != DLCError.None) {
							abs.useCount--;
							// With no bundle held, this sets the state to UNLOADED, which ends the
							// wait loop of any concurrent callers.
							abs.setBundle(null, false, false);
							yield break;
						}
					}
				}
			}
			bool isLocal; //dont actually need this
			using (UnityWebRequest www = LoadFromLocalOrCacheOrDownload(bundleName, out isLocal)) {
				yield return www.SendWebRequest();
				// A failed request is fatal only for bundles marked required or serverOnly. A
				// bundle without a property counts as required. Other failures fall through and
				// store whatever GetContent returns.
				if (!string.IsNullOrEmpty(www.error)) {
					bool required = true;
					bool serverOnly = false;
					if (globalBundleData != null) {
						GlobalBundleData.BundleProperty prop = globalBundleData.GetProperty(bundleName);
						if (prop != null) {
							required = prop.required;
							serverOnly = prop.serverOnly;
						}
					}
					if (required || serverOnly) {
						setError(DLCError.RemoteBundle, www.error);
						abs.useCount--;
						abs.setBundle(null, false ,false);
						yield break;
					}
				}
				abs.useCount--;
				// If no bundle was held before and a non-null bundle is stored, the state moves to
				// LOADED.
				abs.setBundle(DownloadHandlerAssetBundle.GetContent(www), false, false);
			}
			yield return null;
		}

		/// <summary>
		/// Per-bundle record. useCount counts loads in progress and asset extractions, and IN_USE
		/// marks a bundle whose assets are being extracted.
		/// </summary>
		class AssetBundleState {
			public enum State {
				UNLOADED,
				LOADING,
				LOADED,
				IN_USE
			}
			public string name;
			protected AssetBundle bundle = null;
			public State state = State.UNLOADED;
			public int useCount = 0;
			public AssetBundleState(string name) {
				this.name = name;
				this.bundle = null;
				this.state = State.UNLOADED;
			}
			public AssetBundle getBundle() {
				return this.bundle;
			}
			/// <summary>
			/// Rules: an IN_USE state blocks any change unless ignoreInUse is set, and unloading a
			/// held bundle is refused while useCount is nonzero unless ignoreInUse is set.
			/// Replacing one non-null bundle with another keeps the state and does not unload the
			/// old bundle. Example: with useCount 1, ClearBundles(false, false) leaves the bundle
			/// loaded, while OnDestroy's ClearBundles(true, true) unloads it.
			/// </summary>
			public void setBundle(AssetBundle value, bool forceUnload = false, bool ignoreInUse = false) {
				if (state == State.IN_USE && !ignoreInUse) {
					return;
				}
				if (this.bundle == null && value != null) {
					this.state = State.LOADED;
				}
				else if (this.bundle != null && value == null) {
					if (useCount != 0 && !ignoreInUse) {
						return;
					}
					this.state = State.UNLOADED;
					this.bundle.Unload(forceUnload);
				}
				else if (this.bundle == null && value == null) {
					this.state = State.UNLOADED;
				}
				this.bundle = value;
			}
		}
		/// <summary>
		/// Accessor for persistence of current AssetBundle state.
		/// </summary>
		/// <param name="bundleName"></param>
		/// <returns></returns>
		private AssetBundleState this[string bundleName] {
			// Unlike IsBundleLoaded, this getter creates and stores a fresh UNLOADED state for an
			// unknown name.
			get {
				AssetBundleState abs;
				if (!this.bundleStates.TryGetValue(bundleName, out abs)) {
					this.bundleStates.Add(bundleName, abs = new AssetBundleState(bundleName));
				}
				return abs;
			}
		}
		public int serverVersion {
			get; private set;
		}
		public int localVersion {
			get; private set;
		}
		public int currentVersion {
			get {
				// load turns 0 into 1, so a value of 1 or less means no server version is known.
				// Example: server 1 and local 5 gives 5, and server 3 gives 3.
				return (serverVersion <= 1)? localVersion: serverVersion;
			}
		}
		
		/// <summary>
		/// Checks if the system is ready to load objects.
		/// </summary>
		public bool IsReady {
			get {
				return (serverManifest != null && globalData != null);
			}
		}

		/// <summary>
		/// Platform identifier for DLC deployment.		
		/// </summary>
		public string platform {
			get {
				// The result is also the name of the server's manifest bundle. Platforms not
				// listed here return null.
				switch (Application.platform) {
				case RuntimePlatform.Android:
					return "Android";
				case RuntimePlatform.IPhonePlayer:
					return "iOS";
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
					return "Windows";
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
					return "Mac";
				default:
					return null;
				}
			}
		}

		/// <summary>
		/// Gets the UnityWebRequest from local or downloaded or cached.
		/// </summary>
		/// <param name="bundleName">Bundle name.</param>
		/// <param name="isLocal">If set to <c>true</c> is local.</param>
		public UnityWebRequest LoadFromLocalOrCacheOrDownload(string bundleName, out bool isLocal) {
			//default to local 
			Hash128 localHash = localManifest.GetAssetBundleHash(bundleName);
			// Both manifests must already be set, so Startup and UpdateDLC have to run before this
			// is called.
			Hash128 serverHash = serverManifest.GetAssetBundleHash(bundleName);

			if (this.globalBundleData != null) {
				//make sure server only data is only loaded from server
				var prop = this.globalBundleData.GetProperty(bundleName);
				if (prop != null && prop.serverOnly) {
					// A zeroed local hash can never equal the server hash, so serverOnly bundles
					// are always fetched from the DLC URL.
					localHash = new Hash128(0, 0, 0, 0);
				}
			}

			string url;
			//server manifest contains a later version of volume, so download the whole bundle
			if (localHash.Equals(serverHash)) {
				url = GetURL(true);
				isLocal = true;
			}
			else {
				url = GetURL(false);
				isLocal = false;
			}

			url = string.Format("{0}{1}", url, bundleName);
			// The server hash is passed as the cache version, so Unity's cache stores the bundle
			// under that hash. A CRC of 0 turns off the CRC check.
			UnityWebRequest www = UnityWebRequestAssetBundle.GetAssetBundle(url, serverHash, 0);
			return www;
		}

		/// <summary>
		/// Checks if AssetBundle is loaded, and is available for use.
		/// </summary>
		/// <param name="bundleName">Bundle name.</param>
		/// 
		public bool IsBundleLoaded(string bundleName) {
			AssetBundleState abs;
			// This is a read-only lookup; unlike the indexer, it adds no state entry.
			if (this.bundleStates.TryGetValue(bundleName, out abs)) {
				return (abs.state == AssetBundleState.State.LOADED || abs.state == AssetBundleState.State.IN_USE);
			}
			return false;
		}

		//helpers
		public void ClearBundles(bool forceUnload, bool ignoreInUse) {
			foreach (KeyValuePair<string, AssetBundleState> bs in this.bundleStates) {
				bs.Value.setBundle(null, forceUnload, ignoreInUse);
			}
		}
		protected override void OnDestroy() {
			base.OnDestroy();
			// Forces every bundle to unload, even IN_USE ones and those with a nonzero useCount,
			// and destroys the assets loaded from them.
			ClearBundles(true, true);
		}		
		private void buildGuidCache() {
			guid2BundleObj.Clear();
			// bundleIndex indexes globalData.bundleInfo. When a key appears twice, the first entry
			// is kept.
			foreach (var guid in globalData.GUIDS.Values) {
				if (!guid2BundleObj.ContainsKey(guid.key)) {
					guid2BundleObj.Add(guid.key, new BundleObj() { 
						Info = globalData.bundleInfo[guid.bundleIndex],
						Path = guid.path
					});
				}
			}			
		}
		public string getBundleName(ObjectRefBase objRef) {
			BundleObj bundleObj;
			// An unknown GUID leaves the default struct with a null Info, which gives an empty
			// string.
			guid2BundleObj.TryGetValue(objRef.guid, out bundleObj);
			if (bundleObj.Info == null) {
				return string.Empty;
			}
			return bundleObj.Info.bundleName;
		}

		/// <summary>
		/// Tracks only the latest request. A newer startRequest or cancelRequest replaces the
		/// field, so the callbacks of older requests are dropped, although their loads still run.
		/// The callback is also skipped if the watched component has been destroyed since the
		/// request began.
		/// </summary>
		public class ObjLoadRequestManager<T> where T: UnityEngine.Object, new() {
			private ObjLoadRequest<T> activeRequest = null;

			public bool IsLoading {
				get { 
					return activeRequest != null;
				}
			}
			public void startRequest(UnityEngine.Component watchObject, ObjectRef<T> o, ObjLoadRequest<T>.LoadRequestCallback callback) {
				if (callback == null) {
					return;
				}
				bool watchingObject = watchObject != null;
				// This local shadows the field, so the closure can tell whether its own request is
				// still the active one.
				var activeRequest = SingletonBehaviour<GlobalLookupManager>.Instance.LoadObjectAsync(o);
				this.activeRequest = activeRequest;
				activeRequest.ManagedWait(null, (objref, o2) => {
					if (this.activeRequest != activeRequest) {
						return;
					}					
					if (!watchingObject || watchObject != null) {
						callback(objref, o2);
					}
					this.activeRequest = null;
				});				
			}
			public void cancelRequest() {
				this.activeRequest = null;
			}
		}
		
		/// <summary>
		/// Nothing loads until ManagedWait starts WaitForLoaded on the manager. The loaded asset
		/// then ends up in ResultObject, and for sub-asset loads in Siblings.
		/// </summary>
		public class ObjLoadRequest<T> where T: UnityEngine.Object {
			public T ResultObject = null;
			public UnityEngine.Object[] Siblings = null;
			private GlobalLookupManager manager;
			public ObjectRef<T> objref;
			private bool watchingObject = false;
			private UnityEngine.Component watchObject = null;
			public delegate void LoadRequestCallback(ObjectRef<T> objref, T o);
			private LoadRequestCallback resultCallback = null;
			public DLCError error = DLCError.None;
			private Coroutine coroutine = null;
			/// <summary>
			/// True from ManagedWait until WaitForLoaded clears the coroutine at its end;
			/// WaitForObjLoadRequest polls this value.
			/// </summary>
			public bool running {
				get {
					return coroutine != null;
				}
			}
			internal ObjLoadRequest(GlobalLookupManager manager, ObjectRef<T> objref, bool loadAll) {
				this.manager = manager;
				this.objref = objref;
			}
			
			public void ManagedWait(UnityEngine.Component watchObject, LoadRequestCallback resultCallback) {
				this.watchObject = watchObject;
				if (watchObject != null) {
					this.watchingObject = true;
				}
				this.resultCallback = resultCallback;
				// StartCoroutine runs WaitForLoaded up to its first yield before it returns, and
				// only then is coroutine assigned.
				manager.coroutines.Add(coroutine = manager.StartCoroutine(WaitForLoaded()));
			}
			[System.Obsolete("Only GlobalLookupManager Should be calling this now!")]
			public IEnumerator WaitForLoaded() {
				
				GlobalLookupManager.BundleObj budleobj;
				// An unknown GUID, which is also the case before UpdateDLC has built the cache, is
				// reported as UnbundledReference.
				if (!manager.guid2BundleObj.TryGetValue(objref.guid, out budleobj)) {
					error = DLCError.UnbundledReference;
					// Waiting one frame lets StartCoroutine return and set coroutine before
					// cleanup. It also means the callback never fires inside ManagedWait.
					yield return null;
					if (!watchingObject || watchObject != null) {
						if (resultCallback != null) {
							resultCallback(objref, null);
						}
					}
					if (coroutine != null) {
						manager.coroutines.Remove(coroutine);
						coroutine = null;
					}
					yield break;
				}
				BundleInfo info = budleobj.Info;
				// The bundle is loaded with its dependencies. The error test reads the
				// manager-wide value, so an earlier failure also stops this request.
				if (!manager.IsBundleLoaded(info.bundleName)) {
					var e = manager.LoadBundleAsync(info.bundleName, true);
					while (e.MoveNext()) {
						yield return e.Current;
					}
					if (manager.error != DLCError.None) {
						error = manager.error;
						if (!watchingObject || watchObject != null) {
							if (resultCallback != null) {
								resultCallback(objref, null);
							}
						}
						if (coroutine != null) {
							manager.coroutines.Remove(coroutine);
							coroutine = null;
						}
						yield break;
					}
				}
				AssetBundleState abs = manager[info.bundleName];
				// The bundle can still be null after a tolerated download failure or a failed
				// concurrent load.
				if (abs.getBundle() == null) {
					error = DLCError.RemoteBundle;
					if (!watchingObject || watchObject != null) {
						if (resultCallback != null) {
							resultCallback(objref, null);
						}
					}
					if (coroutine != null) {
						manager.coroutines.Remove(coroutine);
						coroutine = null;
					}
					yield break;
				}
				// IN_USE together with the raised useCount makes setBundle(null) ignore the bundle
				// while assets are extracted.
				abs.useCount++; // increase use count, but hold a separate flag
				abs.state = AssetBundleState.State.IN_USE;
				yield return null;
				if (typeof(T) == typeof (UnityEngine.Sprite)) {					
					// The sprite path has the form "asset|name". Example: "Assets/ui.png|icon_0"
					// loads every sub-asset of Assets/ui.png and keeps the one named icon_0.
					string[] splitPath = budleobj.Path.Split('|');
					var request = abs.getBundle().LoadAssetWithSubAssetsAsync<T>(splitPath[0]);
					yield return request;
					if (request.allAssets != null) {
						this.Siblings = request.allAssets;
						for (int i = 0; i < request.allAssets.Length; i++) {
							if (request.allAssets[i].name.Equals(splitPath[1])) {
								ResultObject = request.allAssets[i] as T;
								break;
							}
						}
					}
				} else if (objref.GetType().BaseType.GetGenericTypeDefinition() == typeof(AssetRef<>)) {
					AssetRef<T> assetRef = objref as AssetRef<T>;
					var request = abs.getBundle().LoadAssetWithSubAssetsAsync<T>(budleobj.Path);
					yield return request;
					if (request.allAssets != null) {
						this.Siblings = request.allAssets;
						for (int i = 0; i < request.allAssets.Length; i++) {
							if (request.allAssets[i].name.Equals(assetRef.name)) {
								ResultObject = request.allAssets[i] as T;
								break;
							}
						}
					}
				} else {
					var request = abs.getBundle().LoadAssetAsync<T>(budleobj.Path);
					yield return request;
					ResultObject = request.asset as T;
				}
				abs.useCount--;
				// When no other extraction holds the bundle, it returns to LOADED, and
				// setBundle(null) may then unload it.
				if (abs.useCount <= 0) {
					abs.state = AssetBundleState.State.LOADED; //set it back to loaded so it can be unloaded again
				}

				// With a null callback, only the running flag reports that the load has finished.
				if (!watchingObject || watchObject != null) {
					if (resultCallback != null) {
						resultCallback(objref, ResultObject);
					}
				}
				if (coroutine != null) {
					manager.coroutines.Remove(coroutine);
					coroutine = null;
				}
				yield break;
			}
		}

		/// <summary>
		/// Loads all assets referenced by the given ObjectRef from an asset bundle, and unpacks dynamically.
		/// </summary>
		/// <param name="o">O.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public ObjLoadRequest<T> LoadObjectAsync<T>(ObjectRef<T> o) where T : UnityEngine.Object {
			// Only creates the request; ManagedWait must be called to start it.
			return new ObjLoadRequest<T>(this, o, false);
		}

		/// <summary>
		/// Unloads the bundle.
		/// </summary>
		/// <param name="bundleName">Bundle name.</param>
		/// <param name="forceUnload">Force content loaded from bundle to be unloaded.</param>
		public void UnloadBundle(string bundleName, bool forceUnload = false) {
			// Uses ignoreInUse false, so this does nothing while the bundle is IN_USE or its
			// useCount is nonzero.
			this[bundleName].setBundle(null, forceUnload);
		}

		public void UnloadBundle(ObjectRefBase objref, bool forceUnload = false) {
			BundleObj bundleInfo;
			// Unknown GUIDs are ignored.
			if (!guid2BundleObj.TryGetValue(objref.guid, out bundleInfo)) {
				return;
			}
			BundleInfo info = bundleInfo.Info;
			UnloadBundle(info.bundleName, forceUnload);
		}

		//hardcoded
		private string GetURL(bool local) {
			if (!local && !ignoreDLC) {
				return currentDLCURL;
			} else {
				string assetUrl;

				if (Application.platform != RuntimePlatform.Android) {
					return "file://" + Application.streamingAssetsPath + "/DLC/";
				}
				assetUrl = Application.dataPath + "!/assets/DLC/";
				string url = "jar:file://" + assetUrl;
				return url;
			}
		}

		/// <summary>
		/// initial holds preload bundles not cached at their manifest hash, plus their uncached
		/// dependencies. remaining holds the other uncached bundles and their dependencies, minus
		/// anything already in initial. Example: preload A and non-preload C both depend on
		/// uncached B, so B lands in initial and only C in remaining.
		/// </summary>
		private static void GetBundleCollections(GlobalLookupData globaldata, AssetBundleManifest manifest, out List<string> initial, out List<string> remaining) {
			initial = new List<string>();
			foreach (BundleInfo info in globaldata.bundleInfo) {
				if (info.preload && !initial.Contains(info.bundleName) && !Caching.IsVersionCached(info.bundleName, manifest.GetAssetBundleHash(info.bundleName))) {
					initial.Add(info.bundleName);
					string[] deps = manifest.GetAllDependencies(info.bundleName);
					foreach (string str in deps) {
						if (!initial.Contains(str) && !Caching.IsVersionCached(str, manifest.GetAssetBundleHash(str))) {
							initial.Add(str);
						}
					}
				}
			}
			remaining = new List<string>();
			foreach (BundleInfo info in globaldata.bundleInfo) {
				if (!info.preload && !remaining.Contains(info.bundleName) && !initial.Contains(info.bundleName) && !Caching.IsVersionCached(info.bundleName, manifest.GetAssetBundleHash(info.bundleName))) {
					remaining.Add(info.bundleName);
					string[] deps = manifest.GetAllDependencies(info.bundleName);
					foreach (string str in deps) {
						if (!remaining.Contains(str) && !initial.Contains(str) && !Caching.IsVersionCached(str, manifest.GetAssetBundleHash(str))) {
							remaining.Add(str);
						}
					}
				}
			}
		}

		private IEnumerator bundleCoroutine(string bundleName, bool useCache, bool useLocal, uint version, Action<UnityWebRequest> handler) {
			// Version 0 forces the local URL whatever useLocal says, and the version is used as a
			// cache key only when useCache is set.
			string url = string.Format("{0}{1}", GetURL(version == 0 ? true : useLocal), bundleName);
			UnityWebRequest www;
			if (useCache) {
				www = UnityWebRequestAssetBundle.GetAssetBundle(url, version, 0);
			}
			else {
				www = UnityWebRequestAssetBundle.GetAssetBundle(url);
			}
			using (www) {
				yield return www.SendWebRequest();
				// The handler runs only on success. Any failure, local ones included, is recorded
				// as RemoteBundle.
				if (string.IsNullOrEmpty(www.error)) {
					handler(www);
				} else {
					this.setError(DLCError.RemoteBundle, www.error);
				}
			}
		}

		/// <summary>
		/// Load properties saved from disk
		/// </summary>
		private void load() {
			// Layout: local version as Int32, server version as Int32, then the URL as a string. A
			// file without the URL reads as an empty URL. Any other read failure, such as an empty
			// file just created by OpenOrCreate, resets both versions to 0.
			using (Stream file = VFS.OpenFile("cache:dlcinfo", FileMode.OpenOrCreate)) {
				try {
					if (file != null) {
						using (BinaryReader reader = new BinaryReader(file)) {
							localVersion = reader.ReadInt32();
							serverVersion = reader.ReadInt32();
							try {
								currentDLCURL = reader.ReadString();
							} catch {
								currentDLCURL = string.Empty;
							}
						}
					}
				} catch (System.Exception) {
					localVersion = 0;
					serverVersion = 0;
				}
			}
			// Zero is turned into 1, so currentVersion's "1 or less" test reads it as no server
			// version.
			if (localVersion == 0) {
				localVersion = 1;
			}
			if (serverVersion == 0) {
				serverVersion = 1;
			}
		}
		private void save() {
			// Create truncates the file, and the layout written matches what load reads.
			using (Stream file = VFS.OpenFile("cache:dlcinfo", FileMode.Create)) {
				using (BinaryWriter writer = new BinaryWriter(file)) {
					writer.Write(localVersion);
					writer.Write(serverVersion);
					if (currentDLCURL != null) {
						writer.Write(currentDLCURL);
					} else {
						writer.Write(string.Empty);
					}
				}
			}
		}

		public IEnumerator Startup() {
			setError(DLCError.None);
			load();
			// The cache must be ready before any bundle request uses it.
			while (!Caching.ready) {
				yield return null;
			}
			{
				//load local's manifest
				Coroutine coroutine = StartCoroutine(bundleCoroutine("Local", false, true, 0, (www) => {
					AssetBundle local = DownloadHandlerAssetBundle.GetContent(www);
					// Unload(false) releases the bundle but keeps the manifest object that was
					// loaded from it.
					localManifest = local.LoadAsset("AssetBundleManifest", typeof(AssetBundleManifest)) as AssetBundleManifest;
					local.Unload(false);
				}));
				coroutines.Add(coroutine);
				yield return coroutine;
				coroutines.Remove(coroutine);
				AssetBundle masterBundle = null;
				coroutine = StartCoroutine(bundleCoroutine(MASTER_BUNDLE, false, true, 0, (www) => {
					masterBundle = DownloadHandlerAssetBundle.GetContent(www);
				}));
				coroutines.Add(coroutine);
				yield return coroutine;
				coroutines.Remove(coroutine);
				// If the master bundle fails, the localVersion read from the file is kept and
				// RemoteBundle is set.
				if (masterBundle != null) {
					var r = masterBundle.LoadAssetAsync(GLOBAL_LOOKUP_DATA_ASSET, typeof(GlobalLookupData));
					yield return r;
					this.localVersion = (int)(r.asset as GlobalLookupData).version;
					// Unload(true) also destroys the GlobalLookupData asset; only its version is
					// kept.
					masterBundle.Unload(true);
				}
			}
			save();
		}

		/// <summary>
		/// Takes the DLC version and url given by the server: loads the server's manifest (named after the platform),
		/// the lookup and bundle data of the master bundle, builds the guid cache, loads the preload bundles and raises OnDLCEnded.
		/// </summary>
		public IEnumerator UpdateDLC(int version, string url, bool preloadBundles) {
			setError(DLCError.None);
			bool dlcIsNew = false;
			// A URL and version are taken only when both are valid; otherwise the persisted ones
			// are reused. Example: stored version 3 with URL "x/", then a call with (4, "x") gives
			// the URL "x/" and dlcIsNew true.
			if (!string.IsNullOrEmpty(url) && version > 0) {
				url = url.EndsWith("/") ? url : url + "/";
				dlcIsNew = version != serverVersion || url != currentDLCURL;
				serverVersion = version;
				currentDLCURL = url;
			}
			// Without a DLC URL, the local manifest serves as the server manifest, so every hash
			// matches and every bundle loads locally.
			serverManifest = localManifest;
			if (!string.IsNullOrEmpty(currentDLCURL)) {
				serverManifest = null;
				// The server manifest bundle is named after the platform and is fetched from
				// currentDLCURL.
				Coroutine coroutine = StartCoroutine(bundleCoroutine(platform, false, false, (uint)serverVersion, (www) => {
					AssetBundle manifestBundle = DownloadHandlerAssetBundle.GetContent(www);
					serverManifest = manifestBundle.LoadAsset("AssetBundleManifest", typeof(AssetBundleManifest)) as AssetBundleManifest;
					manifestBundle.Unload(false);
				}));
				coroutines.Add(coroutine);
				yield return coroutine;
				coroutines.Remove(coroutine);
			}
			if (serverManifest == null) {
				// RemoteManifest is set only if bundleCoroutine has not already recorded an error.
				if (error == DLCError.None) {
					setError(DLCError.RemoteManifest, currentDLCURL + platform);
				}
				yield break;
			}
			bool isLocal;
			using (UnityWebRequest www = LoadFromLocalOrCacheOrDownload(MASTER_BUNDLE, out isLocal)) {
				yield return www.SendWebRequest();
				// The master bundle is chosen by hash comparison, so it may come from streaming
				// assets or from the DLC URL.
				AssetBundle masterBundle = DownloadHandlerAssetBundle.GetContent(www);
				if (masterBundle == null) {
					setError(isLocal ? DLCError.LocalBundle : DLCError.RemoteBundle, www.error);
					yield break;
				}
				globalData = masterBundle.LoadAsset(GLOBAL_LOOKUP_DATA_ASSET, typeof(GlobalLookupData)) as GlobalLookupData;
				globalBundleData = masterBundle.LoadAsset(GLOBAL_BUNDLE_DATA_ASSET, typeof(GlobalBundleData)) as GlobalBundleData;
				// Unload(false) keeps both data assets alive after the bundle is released.
				masterBundle.Unload(false);
			}
			if (globalData == null) {
				setError(isLocal ? DLCError.LocalBundle : DLCError.RemoteBundle, GLOBAL_LOOKUP_DATA_ASSET);
				yield break;
			}
			// The cache has to be built before any ObjLoadRequest can resolve a GUID.
			buildGuidCache();
			if (preloadBundles) {
				List<string> initial, remaining;
				GetBundleCollections(globalData, serverManifest, out initial, out remaining);
				// Only the initial list is preloaded, and the loop stops at the first error.
				for (int i = 0; i < initial.Count && error == DLCError.None; i++) {
					var e = LoadBundleAsync(initial[i], false);
					while (e.MoveNext()) {
						yield return e.Current;
					}
				}
				if (error != DLCError.None) {
					yield break;
				}
			}
			// Versions are saved and OnDLCEnded is raised only when the whole update succeeded.
			save();
			if (OnDLCEnded != null) {
				OnDLCEnded(dlcIsNew, currentVersion);
			}
		}
	}

	//tags that can be used to control object storage layout when building
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field)]
	public class SeperateStorage : System.Attribute {
		public string Path = string.Empty;
		public bool CollectAll = true;
	}

	public class WaitForObjLoadRequest<T> : CustomYieldInstruction where T : UnityEngine.Object {
		private GlobalLookupManager.ObjLoadRequest<T> request;
		public WaitForObjLoadRequest(ObjectRef<T> request) {			
			// The load starts in the constructor, and its result is read from Result once
			// keepWaiting turns false.
			this.request = GlobalLookupManager.Instance.LoadObjectAsync(request);
			this.request.ManagedWait(null, null);			
		}
		public T Result {
			get { return request.ResultObject; }
		}
		public override bool keepWaiting {
			get {
				// Stays true until WaitForLoaded finishes. Result is null if the load failed.
				return request.running;
			}
		}
	}
}
