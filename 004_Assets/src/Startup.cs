using DLC;
using UnityCommon;
using DalleNia;
using DalleNia.Events;
using DalleNia.Tutorial;
using DalleNia.UI;
using Localization;
using RentaLia.BI.Endpoints;

#if UNITY_EDITOR
using UnityEditor;
#endif

using UnityEngine;
using UnityEngine.SceneManagement;

using System;
using System.Collections;
using System.Collections.Generic;
using RSG;
using System.Linq;
using Newtonsoft.Json.Linq;
using RentaLia.Client;
using RentaLia.Client.Auth2;
using RentaLia.BI;
using State = DalleNia.State;

public class Startup : MonoBehaviour
{
    public StaticDataRef staticDataRef;
    public ClientDataRef clientDataRef;

    private SplashScreen splashScreen;

    public GameObject errorPopup;

    private int connectionRetryNum = 0;

    private int totalLoadingSteps = 0;
    private int completedLoadingSteps = 0;

    // Use this for initialization
    void Start()
    {
        DontDestroyOnLoad(gameObject);
        Application.runInBackground = true;

        ServerSettings.CheckOverride();
        InitMetrics();
        Metrics.LogEvent("startup_event", "step", (JToken)"startup_event_start");

        FindObjectOfType<Reporter>().enabled = false;
        CodeStage.AdvancedFPSCounter.AFPSCounter.Dispose ();

        Debug.unityLogger.logEnabled = false;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        splashScreen = FindObjectOfType<SplashScreen>() as SplashScreen;
        splashScreen.loginButton.onClick.AddListener(OnLoginButton);

        LoadPlayer();
    }

    private void LoadPlayer()
    {
        if (ServerSettings.authEnabled)
        {
            AuthClientPlugin.Instance.OnLoginSuccess -= OnLoginSuccess;
            AuthClientPlugin.Instance.OnLoginSuccess += OnLoginSuccess;
        }

        Metrics.LogEvent("startup_event", "step", (JToken)"load_player_start");
        RegisterLoadingStatus("LOGGING_IN")()
        .Then(() => AccountManager.Instance.Load())
        .Then(delegate
        {
            // Needed for the first transition, before the loading
            // screen has been initialized.
            AccountManager.Current.ChangePerformanceSetting(
                AccountManager.Current.performance);
        })
        .Then(delegate
        {
            Metrics.LogEvent("startup_event", "step", (JToken)"auth_complete");
        })
        .Then(() =>
        {
            splashScreen.UpdateSupportLabel();
        })
        .Then(RegisterLoadingStatus("CHECKING_DLC"))
        .Then(() => AccountManager.Instance.CheckDLC())
        .Then(() =>
        {
            Metrics.LogEvent("startup_event", "step", (JToken)"check_dlc_complete");
        })
        .Then(RegisterLoadingStatus("LOADING_DLC"))
        .Then(() => InitDLCAsync())
        .Then(() =>
        {
            Metrics.LogEvent("startup_event", "step", (JToken)"init_dlc_complete");
        })
        .Then(RegisterLoadingStatus("LOADING_LOCALIZATION"))
        .Then(() => InitLocalizationAsync())
        .Then(RegisterLoadingStatus("LOADING_DATA"))
        .Then(() => InitAllDataAsync())
        .Then(RegisterLoadingStatus("LOADING_DATA"))
        .Then(() => InitClientDataAsync())
        .Then(RegisterLoadingStatus("LOADING_PLAYER"))
        .Then(() => AccountManager.Instance.InitPlayerData())
        .Then(() =>
        {
            Metrics.LogEvent("startup_event", "step", (JToken)"init_player_data_complete");
        })
        .Then(() => AccountManager.Instance.sendStartupCommands())
        .Then(() =>
        {
            Metrics.LogEvent("startup_event", "step", (JToken)"startup_commands_complete");
        })
        .Then(RegisterLoadingStatus("LOADING_GAME"))
        .Then(() => LoadSceneBundles()) // No progress réporting
        .Then(() => WaitForPopups())
        .Then(() => UpdateStatus(new GlobalLookupManager.StatusUpdate { status = "LOADING_GAME", numerator = 1f, denominator = 1f }))
        .Then(() => LoadingScreen.Instance.CloseDoor("startup"))
        .Then(() => LoadMainSceneAsync())
        .Then(() => // Sync steps here
        {
            IAPStoreManager.Instance.Init();

            TouchBlocker.Instance.init();

            TutorialManager.Instance.Init();

            AccountManager.Current.ClientXP = AccountManager.Current.XP;
            AccountManager.Current.ClientLevel = AccountManager.Current.level;

            UIManager.Instance.playerBar.Init();

            if (!State.GameLeaderBonusData.loaded())
            {
                State.GameLeaderBonusData.Load(StaticData.Instance.allLeaderBonuses.GetLeaderBonusDataList());
            }
            if (!State.GameAbilityData.loaded())
            {
                State.GameAbilityData.Load(StaticData.Instance.allAbilities.GetAbilityDataList());
            }
            if (!State.GameUnitData.loaded())
            {
                State.GameUnitData.Load(StaticData.Instance.allUnits.GetUnitDataList());
            }

            if (!TutorialManager.TutorialsEnabled || TutorialManager.Instance.HasInitialTutorialBeenCompleted())
            {
                UIManager.Instance.MenuMode();
            }

            UIManager.Instance.playerBar.UpdateAllCurrencies();
            AccountManager.Current.UpdateEvents();
        })
        .Then(() =>
        {
            AccountManager.Instance.CheckForMail(300, false, AccountManager.CheckMailMode.FOREVER);
        })
        .Then(() =>
        {
            Metrics.LogEvent("startup_event", "step", (JToken)"check_mail");
        })
        .Then(() =>
        {
            UIManager.Instance.LoadCards();
        })
        .Then(() =>
        {
            AccountManager.StartingUp = false; // Do this after init'ing player data and loading mail
            EventManager.Instance.Send(new StartupCompleteEvent());

            // Send the last event we expect to be received, so any listeners who registered after the upgrade process are called. 
            EventManager.Instance.Send(new UpgradeAvailableEvent());
        })
        .Then(() =>
        {
            Metrics.LogEvent("startup_event", "step", (JToken)"startup_event_complete");
        })
        .Then(() => UnloadStartupAsync())
        .Then(() => LoadingScreen.Instance.OpenDoor("startup"))
        .Then(() => DestroyStartup())
        .Catch(handlePlayerLoadError)
        .Done();
    }

    private void DestroyStartup()
    {
        Destroy(gameObject);
    }

    private void handlePlayerLoadError(Exception e)
    {
        if (e is AuthException)
        {
            AuthException ex = e as AuthException;
            string message = string.Format("{0}", ex.Message);
            if (ex.ErrorCode != AuthClientPlugin.AuthClientError.AC_ERROR_NONE)
            {
                message += string.Format(" ({0})", ex.ErrorCode);
            }
            PopupManager.ShowNotificationPopup((LocalizedString)"AUTH_ERROR", (LocalizedString)message, null, 
                       delegate { ShowLoginButton(); }, 
                       errorPopup);
            // Authentication failure is critical, and we do not proceed beyond this point.
            // We could still try to get a new token here, but it's probably not worth it.
            return;
        }

        if (e is UnityWebRequestException)
        {
            if (ServerErrorHandler.Instance.ShowingErrorPopup || !ServerSettings.serverEnabled)
            {
                return;
            }
            connectionRetryNum++;
            if (connectionRetryNum >= ServerSettings.MaxRetries)
            {
                ServerErrorHandler.Instance.ShowShutdownPopup("MAJOR_SERVER_ISSUE_TITLE", "CHECK_CONNECTION", null, errorPopup);
                return;
            }
            if (!AccountManager.Instance.SuccessfullyTalkedToServer)
            {
                UpdateStatus(new GlobalLookupManager.StatusUpdate { status = "FAILED_CONNECT_RETRYING" });
                StartCoroutine(LoadPlayerRetry());
                return;
            }
        }

        if (e.Message.Contains("Error processing commands"))
        {
            return;
        }

        ServerErrorHandler.Instance.ShowShutdownPopup("PLAYER_LOAD_ERROR", "FAILURE_TRY_AGAIN_LATER", null, errorPopup);
    }

    IEnumerator LoadPlayerRetry()
    {
        yield return new WaitForSeconds(2);
        LoadPlayer();
    }

    IPromise InitDLCAsync()
    {
        Promise promise = new Promise();

        DLCData dlcData = new DLCData();
        if ( ServerSettings.serverEnabled && !GlobalLookupManager.ignoreDLC )
        {            
            dlcData = AccountManager.DLCData;
        }

        promise.Catch(ex => HandleDlcError(GlobalLookupManager.DLCError.None, ex.Message));

        StartCoroutine(InitDLC(dlcData, promise));

        return promise;
    }

    private IEnumerator InitDLC(DLCData dlcData, Promise promise)
    {
        GlobalLookupManager.OnStatusUpdate += UpdateStatus;

        UpdateStatus(new GlobalLookupManager.StatusUpdate { status = "STATUS_DLC_STARTUP" });
        yield return StartCoroutine(GlobalLookupManager.Instance.Startup());

        GlobalLookupManager.Instance.OnError += HandleDlcError;

        UpdateStatus(new GlobalLookupManager.StatusUpdate { status = "STATUS_DLC_UPDATE" });
        yield return StartCoroutine(GlobalLookupManager.Instance.UpdateDLC(dlcData.static_data_version, dlcData.url, true));

        if (GlobalLookupManager.Instance.error == GlobalLookupManager.DLCError.None)
        {
            GlobalLookupManager.OnStatusUpdate -= UpdateStatus;
            GlobalLookupManager.Instance.OnError -= HandleDlcError;

            promise.Resolve();
        }
    }

    private void HandleDlcError(GlobalLookupManager.DLCError error, string description)
    {
        GlobalLookupManager.Instance.OnError -= HandleDlcError;
        GlobalLookupManager.OnStatusUpdate -= UpdateStatus;

        PopupManager.ShowNotificationPopup(
            (LocalizedString)global::Localization.MTFLocalizationManagerStringExtensions.Localize_Get("DLC_ERROR").Replace("{0}", error.ToString()),
            (LocalizedString)"DLC_ERROR_DESCRIPTION", 
            null, 
            delegate { LoadPlayer(); }, 
            errorPopup);
    }

    IPromise InitLocalizationAsync()
    {
        IPromise promise = new Promise();

        StartCoroutine(DLCLocalization.Instance.Load((Promise)promise));

        return promise;
    }

    IPromise InitAllDataAsync()
    {
        IPromise promise = new Promise();

        StartCoroutine(StaticData.PerformLoad(staticDataRef, (Promise)promise));

        return promise;
    }

    IPromise InitClientDataAsync()
    {
        IPromise promise = new Promise();

        StartCoroutine(ClientData.PerformLoad(clientDataRef, (Promise)promise));

        return promise;
    }

    void UpdateStatus(GlobalLookupManager.StatusUpdate s)
    {
        string str = global::Localization.MTFLocalizationManagerStringExtensions.Localize_Get(s.status);

        if (!string.IsNullOrWhiteSpace(s.info))
        {
            str = string.Format("{0} {1:0}%", str, (s.numerator / s.denominator) * 100f);
        }

        if (splashScreen != null)
        {
            splashScreen.DoStatusUpdate(str, s.numerator, s.denominator);
        }
    }

    public IPromise LoadSceneBundles()
    {
        Promise promise = new Promise();

        StartCoroutine(LoadSceneBundlesCo((Promise)promise));

        return promise;
    }

    private IEnumerator LoadSceneBundlesCo(Promise promise = null)
    {
        var sceneBundleNames = from x in StaticData.Instance.allLevels.levels
                               select GlobalLookupManager.Instance.getBundleName(x.scene);

        foreach (string bundleName in sceneBundleNames.Distinct())
        {
            yield return StartCoroutine(GlobalLookupManager.Instance.LoadBundleAsync(bundleName, false));
        }

        promise?.Resolve();
    }

    public IPromise WaitForPopups()
    {
        Promise promise = new Promise();

        StartCoroutine(WaitForPopupsCo(promise));

        return promise;
    }

    private IEnumerator WaitForPopupsCo(Promise promise = null)
    {
        while (PopupManager.Instance.NumActive > 0)
        {
            yield return null;
        }

        promise?.Resolve();
    }

    public IPromise LoadMainSceneAsync()
    {
        Promise promise = new Promise();

        StartCoroutine(loadMainScene(promise));

        return promise;
    }

    IEnumerator loadMainScene(Promise promise = null)
    {
        yield return SceneManager.LoadSceneAsync("MainScene", LoadSceneMode.Additive);

        yield return null; // Wait for scene initialization to run

        if (promise != null)
        {
            promise.Resolve();
        }
    }

    IPromise UnloadStartupAsync()
    {
        Promise promise = new Promise();

        StartCoroutine(UnloadStartupCo(promise));

        return promise;
    }

    IEnumerator UnloadStartupCo(Promise promise)
    {
        Scene startupScene = SceneManager.GetSceneByName("Startup");

        if (startupScene.IsValid())
        {
            yield return SceneManager.UnloadSceneAsync(startupScene);
        }

        promise.Resolve();
    }

    void ShowLoginButton()
    {
        splashScreen.status.SetActive(false);
        splashScreen.loginButton.gameObject.SetActive(true);
    }

    void OnLoginButton()
    {
        splashScreen.status.SetActive(true);
        splashScreen.loginButton.gameObject.SetActive(false);
        LoadPlayer();
    }

    void InitMetrics()
    {
        HTTPMetricsEndpoint endpoint = new HTTPMetricsEndpoint(Metrics.ArtemisEndpoint("dallenia"));

        Metrics.SetDeviceInformation(
            platform: UnityCommon.DeviceInfo.Platform,
            osVersion: UnityCommon.DeviceInfo.OSVersion,
            deviceModel: UnityCommon.DeviceInfo.Model,
            clientVersion: Application.version,
            packageName: Application.identifier,
            language: UnityCommon.DeviceInfo.Language,
            deviceIdentifiers: UnityCommon.DeviceInfo.IDs
        );

        // Initialize the lookup for all events with this client revision
        Dictionary<string, object> addedEventData = new Dictionary<string, object>();
        addedEventData.Add("client_revision", ClientVersion.Revision);
        Metrics.AddDefaultEventData(addedEventData);

        // The player data will not be populated until the data has been reloaded from the server
        Metrics.SetPlayerDataMethod(() =>
            !AccountManager.Exists || AccountManager.Context == null || AccountManager.Current == null ? new JObject() : AccountManager.Current.GetPlayerMetricsInfo(AccountManager.Context)
        );

        // Configure metrics with default endpoint (HTTP)
        Metrics.Init(String.Empty, endpoint, new JObject(), null);

        // If there is a configuration file, configure the metrics system.
        try
        {
            Metrics.AddTenjinAdapter();

            TextAsset config = Resources.Load<TextAsset>("MetricsConfig");
            if (config != null && config.text != null)
            {
                JObject configObject = JObject.Parse(config.text);
                Metrics.Configure(configObject);
                Metrics.ConfigureTutorialEvents(configObject);
            }
        }
        catch (MetricsException) { }
    }

    /// <summary>
    /// On a successful login, stash the player's user game id in the metrics core. Will make it easy for all metrics endpoints to type this field if needed.
    /// Must also give data tracking consent here, as this is a sensitive step.
    /// </summary>
    /// <param name="loginData">The response from the auth server.</param>
    private void OnLoginSuccess(AuthClientLoginData loginData)
    {
        global::RentaLia.BI.Metrics.AddDefaultEventData("user_game_id", loginData.userGameId);
        global::RentaLia.BI.Metrics.GiveDataTrackingConsent(true);
        AuthClientPlugin.Instance.OnLoginSuccess -= OnLoginSuccess;
    }

    /// <summary>
    /// Registers a loading step and returns a function that shows its status and resolves once the step is counted as completed.
    /// </summary>
    /// <param name="status"> The localization key of the status to show </param>
    private Func<IPromise> RegisterLoadingStatus(string status)
    {
        totalLoadingSteps++;
        return () =>
        {
            Promise promise = new Promise();
            StartCoroutine(DelayedStatusUpdate(new GlobalLookupManager.StatusUpdate { status = status }, promise));
            return promise;
        };
    }

    IEnumerator DelayedStatusUpdate(GlobalLookupManager.StatusUpdate status, Promise promise)
    {
        status.numerator = completedLoadingSteps;
        status.denominator = totalLoadingSteps;
        UpdateStatus(status);
        yield return null;
        status.numerator = ++completedLoadingSteps;
        UpdateStatus(status);
        promise.Resolve();
    }
}
