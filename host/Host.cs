// The Unity player's part: a folder for the player's data, the settings that point the game at this machine, the
// game-server stand-in as a child process, the scenes "Startup" and "MainScene" made of the project's own classes, and
// the player loop run until the main menu is open. It prints what the player would see.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using CodeStage.AdvancedFPSCounter;
using DalleNia;
using DalleNia.Events;
using DalleNia.Shared;
using DalleNia.UI;
using DalleNia.UI.Dialogs;
using DalleNia.UI.Menus;
using DalleNia.UI.Menus.States;
using DalleNia.UI.Popups;
using DalleNia.UI.Popups.States;
using DaltaRel;
using Localization;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Object = UnityEngine.Object;

public sealed partial class Host : IDisposable
{
    public static readonly string dlc = Path.Combine(Repo(AppContext.BaseDirectory), "004_Assets", "DLC");
    public readonly string root = Path.Combine(Path.GetTempPath(), "dallenia-" + Guid.NewGuid().ToString("N"));
    public readonly string auth;
    public readonly int port = FreePort();
    public Action<string> print = Console.WriteLine;
    public string failure;
    public bool MainMenuOpen { get; private set; }
    Process server;
    SplashScreen splash;
    Startup startup;
    string status;
    bool startupComplete;
    readonly HashSet<PopupBehaviourBase> popups = new HashSet<PopupBehaviourBase>();
    readonly List<GameObject> roots = new List<GameObject>();
    AssetBundle build;

    // auth: the folder where the sign-in stand-in keeps its accounts (by default one of this run).
    public Host(string auth = null) { this.auth = auth ?? Path.Combine(root, "auth"); }

    public static int Main()
    {
        int code = 0;
        using (var host = new Host())
        {
            host.Start();
            if (!host.RunToMainMenu(120f))
            {
                Console.Error.WriteLine(host.failure ?? "time-out: the main menu did not open");
                code = 1;
            }
        }
        Environment.Exit(code); // the player quits, and the game's threads end with it
        return code;
    }

    static string Repo(string dir)
    {
        while (dir != null && !File.Exists(Path.Combine(dir, "Game.csproj"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
        return dir;
    }

    // A loopback port that nothing listens on.
    public static int FreePort()
    {
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        int port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        return port;
    }

    // The player's folders with the APK's DLC, the settings file, the server, the scenes; then the player loads "Startup".
    public void Start()
    {
        PlayerLoop.Reset();
        PlayerLoop.dataRoot = Path.Combine(root, "player");
        // A new process on the device: no player loaded yet, and the VFS's packs (saves, cache) find their folders in
        // this player's data anew.
        typeof(AccountManager).GetProperty("Current").SetValue(null, null);
        ((System.Collections.IDictionary)typeof(UnityCommon.VFS).GetField("fileSystems_", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        Directory.CreateDirectory(Path.Combine(Application.dataPath, "assets"));
        Directory.CreateSymbolicLink(Path.Combine(Application.dataPath, "assets", "DLC"), dlc);
        string address = "http://127.0.0.1:" + port;
        File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "server.txt"),
            "auth=file://" + auth + "\nserver=" + address + "\nenv=local\nmetrics=" + address + "/metrics/\n");
        StartServer();

        build = Bundle(Path.Combine(dlc, "startup"));
        var version = ScriptableObject.CreateInstance<ClientVersion>();
        version.revision = 1;
        Resources.Register("version", version);
        Resources.Register("Prefabs/LoadingScreen", build.LoadAsset("Assets/Resources/Prefabs/LoadingScreen.prefab", typeof(GameObject)));
        Resources.Register("MetricsConfig", build.LoadAsset("Assets/Resources/MetricsConfig.json", typeof(TextAsset)));

        Application.logMessageReceivedThreaded += (message, stackTrace, type) =>
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) print(type + ": " + message + (type == LogType.Exception ? "\n" + stackTrace : ""));
        };

        SceneManager.RegisterScene("Startup", BuildStartup);
        SceneManager.RegisterScene("MainScene", BuildMainScene);
        RegisterBattleScenes();
        SceneManager.RegisterScene("AwesomeLootScene", BuildLootScene);
        SceneManager.LoadScene("Startup");
    }

    // The game-server stand-in (stubs/GameServer), with its records in this run's folder, handing out the same DLC.
    void StartServer()
    {
        var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "GameServer.dll"), "--port", port.ToString(),
            "--data", Path.Combine(root, "server"), "--auth", Path.Combine(auth, "auth", "api"), "--dlc", dlc })
        {
            info.ArgumentList.Add(arg);
        }
        server = Process.Start(info);
        AppDomain.CurrentDomain.ProcessExit += (s, e) => StopServer();
        print("server: " + (server.StandardOutput.ReadLine() ?? "did not start")); // its first line, once it listens
        Pass(server.StandardOutput);
        Pass(server.StandardError);
    }

    // What the server prints, printed on the player's main thread.
    void Pass(StreamReader from)
    {
        new System.Threading.Thread(() =>
        {
            for (string line; (line = from.ReadLine()) != null;)
            {
                string said = line;
                PlayerLoop.Post(() => print("server: " + said));
            }
        }) { IsBackground = true }.Start();
    }

    // What the player sees of a start: the menus and popups that open, the start's end. The game's events go through
    // its EventManager, which a restart (ResetHelper) ends with the rest, so each start is watched anew.
    void Listen()
    {
        startupComplete = MainMenuOpen = false;
        EventManager.Instance.Subscribe<MenuChangedEvent>(e =>
        {
            if (e.Event != MenuChangedEvent.EventType.TRANSITION_END) return;
            print("menu open: " + e.Menu.GetType().Name);
            MainMenuOpen = startupComplete && e.Menu is MainMenuState;
        });
        EventManager.Instance.Subscribe<PopupOpenedEvent>(e => print("dialog open: " + e.popupTypeName));
        EventManager.Instance.Subscribe<PopupCloseEvent>(e => print("popup closed: " + e.popupTypeName));
        EventManager.Instance.Subscribe<StartupCompleteEvent>(e =>
        {
            startupComplete = true;
            print("startup complete: player " + AccountManager.Current.playerID + ", level " + AccountManager.Current.level);
        });
    }

    // Runs the player until the main menu is open after Startup has finished (true), an error popup opens or time runs out.
    public bool RunToMainMenu(float timeout)
    {
        PlayerLoop.RunUntil(() => { Watch(); return failure != null || MainMenuOpen && startup == null; }, timeout);
        return failure == null && MainMenuOpen;
    }

    void Watch()
    {
        if (splash != null && splash.statusLabel.text != status && !string.IsNullOrEmpty(splash.statusLabel.text))
        {
            status = splash.statusLabel.text;
            print("status: " + status);
        }
        if (!PopupManager.Exists) return;
        foreach (var popup in PopupManager.Instance.popupContentRoot.GetComponentsInChildren<PopupBehaviourBase>(true).Where(popups.Add))
        {
            var notice = popup.PopupState as NotificationPopupState;
            print("popup open: " + popup.GetType().Name + (notice == null ? "" : " \"" + notice.Title + "\": " + notice.Description));
            if (notice != null && !MainMenuOpen) failure = "error popup: " + notice.Title + ": " + notice.Description;
        }
    }

    // The player quits: every object hears of it, then the scenes go.
    public void Dispose()
    {
        foreach (var go in Object.FindObjectsOfType<GameObject>()) go.SendMessage("OnApplicationQuit", SendMessageOptions.DontRequireReceiver);
        PlayerLoop.Reset();
        StopServer();
        try { Directory.Delete(root, true); } catch (IOException) { }
    }

    void StopServer()
    {
        if (server != null && !server.HasExited) server.Kill(true);
        server?.WaitForExit();
    }

    // The Startup scene: Startup with its data refs and the player build's error popup, the splash screen (its buttons:
    // switch account, the player build's account info popup, the privacy policy, and the login button, hidden until a
    // sign-in error), the log viewer, the sign-in plug-in, the DLC localization, the loading screen, the music and sound
    // managers, and the popup canvas that Startup's error popups go to, which stays when Startup is unloaded
    // (PopupManager keeps it) and so also holds the localization manager.
    // The DLC's GlobalLookupManager makes itself, kept across scenes.
    void BuildStartup()
    {
        Listen();
        startup = Root<Startup>("Startup");
        startup.staticDataRef = new StaticDataRef { guid = "static-data" };
        startup.clientDataRef = new ClientDataRef { guid = "client-data" };
        startup.errorPopup = (GameObject)build.LoadAsset("Assets/UI/ErrorPopup.prefab", typeof(GameObject));

        splash = Child<SplashScreen>(Root<Canvas>("SplashCanvas"), "SplashScreen");
        splash.switchAccountButton = Button(splash, "switchAccountButton", splash, "SwitchAccount");
        Button(splash, "AccountButton", splash, "ShowAccountDetails");
        Button(splash, "PrivacyPolicyButton", splash, "PrivacyPolicy");
        Set(splash, "privacyPolicyUrl", "PRIVACY_POLICY_URL");
        splash.accountInfoPopupPrefab = (GameObject)build.LoadAsset("Assets/UI/AccountInfoPopup.prefab", typeof(GameObject));
        Blank(splash);
        splash.loginButton.gameObject.SetActive(false);
        Root<Reporter>("Reporter");
        Root<AFPSCounter>("AFPSCounter");
        Root<AuthClientPlugin>("AuthClientPlugin");
        Root<DLCLocalization>("DLCLocalization").dlcSources = new List<DLCLocalizationSource>
            { (DLCLocalizationSource)build.LoadAsset("Assets/Localization/DLCLocalizationSource.asset", typeof(DLCLocalizationSource)) };
        var loading = Root<LoadingScreen>("LoadingScreen");
        loading.gameObject.AddComponent<Animator>();
        Blank(loading);
        Set(loading, "tipIds", new List<string> { "LOADING_TIP_1" });
        Blank(Root<MusicManager>("MusicManager"));
        var sfx = Root<SFXManager>("SFXManager");
        sfx.gameObject.AddComponent<AudioSource>();
        sfx.gameObject.AddComponent<AudioSource>();
        var popupCanvas = Root<Canvas>("PopupCanvas");
        popupCanvas.gameObject.AddComponent<PopupManager>().popupContentRoot = Child<RectTransform>(popupCanvas, "Popups");
        popupCanvas.gameObject.AddComponent<MTFLocalizationGlobal>().manager =
            (MTFLocalizationManager)build.LoadAsset("Assets/Localization/MTFLocalizationManager.asset", typeof(MTFLocalizationManager));
        Wake();
    }

    // The main scene: the UI camera, the UI manager with its canvas, menus, player bar, navigation bar, dialogs and the
    // layer that dragged cards move on, the touch blocker, the tooltips' canvas, news on launch and the event system;
    // kept across the scenes that UIManager loads (made once while they last), they end with the rest at a restart
    // (ResetHelper), and the next start makes them anew.
    void BuildMainScene()
    {
        if (UIManager.Exists) return; // kept from an earlier start
        var uiCamera = Root<Camera>("UICamera"); // orthographic over the screen: its screen and world points are the canvases' pixels
        uiCamera.orthographic = true;
        uiCamera.orthographicSize = Screen.height / 2f;
        uiCamera.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, -10f);
        uiCamera.gameObject.AddComponent<UICamera>();
        Root<EventSystem>("EventSystem");
        var audio = Root<AudioManager>("AudioManager");
        audio.gameMixer = Mixer<AudioMixer>("GameMixer");
        audio.defaultGroup = Mixer<AudioMixerGroup>("SFX");
        var ui = Root<UIManager>("UIManager");
        Set(ui, "menuMusic", AudioClip.Create("MenuMusic", 44100 * 60, 2, 44100, false)); // silent, as missing art is blank
        ui.mainMenuSnapshot = Mixer<AudioMixerSnapshot>("MainMenu");
        ui.battleFightingSnapShot = Mixer<AudioMixerSnapshot>("BattleFighting");
        ui.battleMovementSnapshot = Mixer<AudioMixerSnapshot>("BattleMovement");
        ui.lootRoomSnapShot = Mixer<AudioMixerSnapshot>("LootRoom");
        ui.mainCanvas = Child<Canvas>(ui, "MainCanvas");
        ui.mainCanvas.gameObject.AddComponent<GraphicRaycaster>();
        var menus = Child<MenuManager>(ui.mainCanvas, "Menus");
        menus.menuIn = Child<RectTransform>(menus, "MenuIn");
        menus.menuOut = Child<RectTransform>(menus, "MenuOut");
        Set(ui, "menuManager", menus);
        ui.playerBar = Child<PlayerBar>(ui.mainCanvas, "PlayerBar");
        ui.playerBar.gameObject.AddComponent<Animator>();
        Child<TextMeshProUGUI>(Set(ui.playerBar, "achievementsNotification", Child<Transform>(ui.playerBar, "Achievements").gameObject), "Count");
        Button(ui.playerBar, "BuyCircuits", ui.playerBar, "BuyMore", (int)Currency.Gold);
        Button(ui.playerBar, "BuyDynore", ui.playerBar, "BuyMore", (int)Currency.Dynore);
        Button(ui.playerBar, "BuyAdvancementTokens", ui.playerBar, "BuyMore", (int)Currency.AdvancementTokens);
        Button(ui.playerBar, "Options", ui, "ShowOptionsPopup");
        Button(ui.playerBar, "Profile", ui, "ShowProfilePopup");
        Button(ui.playerBar, "Inbox", ui, "ShowInboxPopup");
        Button(ui.playerBar, "AchievementsButton", ui, "ShowAchievementPopup");
        Button(ui.playerBar, "LoginRewards", ui, "ShowLoginRewardsPopup");
        ui.navigationBar = Child<NavBar>(ui.mainCanvas, "NavBar");
        ui.navigationBar.allowDeselection = false; // the bar always shows the open menu's tab
        ui.navigationBar.defaultTabs = Enum.GetValues(typeof(NavBarTab.TabId)).Cast<NavBarTab.TabId>().Where(id => id != NavBarTab.TabId.NONE)
            .Select(id =>
            {
                var tab = Child<NavBarTab>(ui.navigationBar, id.ToString());
                tab.id = id;
                typeof(UITab).GetField("button", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tab, tab.gameObject.AddComponent<Button>()); // on the tab, with its tooltip
                return (UITab)tab;
            }).ToList();
        ui.dialogManager = Child<DialogManager>(ui.mainCanvas, "Dialogs");
        ui.dialogManager.dialogRoot = ui.dialogManager.transform;
        ui.dialogManager.dialogPrefab = new PrefabRef { guid = "dialog" };
        ui.tutorialCanvas = Child<Canvas>(ui, "TutorialCanvas");
        Child<RectTransform>(ui.mainCanvas, "DragLayer").gameObject.tag = "DragLayer";
        var touch = Root<Canvas>("TouchBlocker").gameObject.AddComponent<TouchBlocker>();
        var tap = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick }; // a tap on its catcher goes to the touch blocker
        tap.callback.AddPersistentCall(touch, "OnPointerClick");
        Set(touch, "touchScreen", Child<Transform>(touch, "touchScreen").gameObject).AddComponent<EventTrigger>().triggers.Add(tap);
        var tips = Root<Canvas>("TooltipCanvas").gameObject.AddComponent<TooltipManager>();
        tips.tooltipHolder = Child<RectTransform>(tips, "Tooltips");
        tips.tooltipHolder.anchorMin = Vector2.zero;
        tips.tooltipHolder.anchorMax = Vector2.one;
        tips.tooltipHolder.sizeDelta = Vector2.zero;
        tips.toolTipPrefab = (GameObject)build.LoadAsset("Assets/UI/Tooltip.prefab", typeof(GameObject));
        tips.toolTipBasicPrefab = (GameObject)build.LoadAsset("Assets/UI/TooltipBasic.prefab", typeof(GameObject));
        BuildNewsOnLaunch();
        foreach (var c in new Component[] { ui, ui.playerBar, ui.navigationBar, touch }.Concat(ui.navigationBar.defaultTabs)) Blank(c);
        foreach (var go in roots) Object.DontDestroyOnLoad(go); // the menus outlive a battle's level (UIManager loads it and "Empty" after)
        Wake();
    }

    // News on launch over the menus, once the player is loaded: the cross-promotion that loads them through NewsFlash
    // (the object that NewsFlash's messages go to) with the news page (its image opens the news, its close button
    // dismisses them), and the wrapper that asks for them when the story's first mission is completed.
    void BuildNewsOnLaunch()
    {
        var promotion = Root<Canvas>("CrossPromotion").gameObject.AddComponent<CrossPromotion>();
        promotion.revision = "1";
        promotion.game = "dallenia";
        var config = promotion.gameObject.AddComponent<NewsOnLaunchConfig>();
        config.view = Child<PromotionPage>(promotion, "view");
        var item = config.view.gameObject.AddComponent<NewsOnLaunchItem>();
        item.mainImage = Child<RawImage>(config.view, "mainImage");
        var open = item.mainImage.gameObject.AddComponent<Button>();
        open.targetGraphic = item.mainImage;
        open.onClick.AddPersistentCall(item, "OnClicked");
        Button(config.view, "CloseButton", item, "OnCloseClicked");
        Root<NewsOnLaunchWrapper>("NewsOnLaunch").triggerMission = StaticData.Instance.mission(1).gameData.GetMission(0);
    }

    // The player build's own assets (the content's startup/ folder), read by the asset stand-in.
    static AssetBundle Bundle(string folder)
    {
        using (var www = UnityWebRequestAssetBundle.GetAssetBundle("file://" + folder))
        {
            var request = www.SendWebRequest();
            PlayerLoop.RunUntil(() => request.isDone, 10f);
            return DownloadHandlerAssetBundle.GetContent(www);
        }
    }

    T Mixer<T>(string name) where T : Object
    {
        return build.LoadAssetWithSubAssetsAsync<T>("Assets/Audio/GameMixer.mixer").allAssets.Cast<T>().First(o => o.name == name);
    }

    T Root<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        roots.Add(go);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static T Child<T>(Object parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent is GameObject p ? p.transform : ((Component)parent).transform, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    // A button of the scene, its click joined to the target's method as the scene's data joins it.
    static Button Button(Component parent, string name, Object target, string method, object argument = null)
    {
        var button = Child<Button>(parent, name);
        button.targetGraphic = button.gameObject.AddComponent<Image>();
        button.onClick.AddPersistentCall(target, method, argument);
        return button;
    }

    // The scene is loaded: every object wakes, each finding the others in place.
    void Wake()
    {
        foreach (var go in roots) go.SetActive(true);
        roots.Clear();
    }

    static T Set<T>(object target, string field, T value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        return value;
    }

    // The scene's widgets that a component refers to and nothing else does: a child named after each serialized
    // GameObject or component field still empty, as in the scene file.
    static void Blank(Component c, int depth = 0)
    {
        for (var t = c.GetType(); t != typeof(MonoBehaviour) && depth < 3; t = t.BaseType)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsDefined(typeof(NonSerializedAttribute)) || !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || f.GetValue(c) as Object != null) continue;
                var type = f.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : f.FieldType;
                if (type == typeof(GameObject)) f.SetValue(c, Child<Transform>(c, f.Name).gameObject);
                else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    var child = Child<Transform>(c, f.Name).gameObject;
                    var value = child.GetComponent(type) ?? child.AddComponent(type);
                    f.SetValue(c, value);
                    if (value is MonoBehaviour mb) Blank(mb, depth + 1);
                }
            }
        }
    }
}
