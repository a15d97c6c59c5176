/*
 * Wraps the native authclient library for a Unity scene. A single persistent AuthClientPlugin
 * GameObject calls native entry points for the login, bind, overlay and support flows, and pumps
 * the library every frame from Update. Results arrive at private handler methods that take one
 * string and have no caller in this C# code. The GameObject name passed in Initialize identifies
 * this receiver to the native side, and the handlers split the comma-separated text and raise C#
 * events. Initialize must run before the flows. A loading-screen prefab goes up when a flow starts
 * and comes down when the overlay reports it finished or shown.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using TaggedLogger;
using Sirenix.OdinInspector;

[Labels]
public class AuthClientPlugin : MonoBehaviour, IResettable
{
	public const string AUTH = "AUTH2";

	/// <summary>
	/// This is static so it outlives the component: after OnReset destroys this object and a new
	/// one is created, Initialize still skips the native init, so that init runs at most once per
	/// run.
	/// </summary>
	static bool initialized = false;

	static float startTime;

	/// <summary>
	/// Every entry point binds by name to the native authclient library with default string
	/// marshaling. Callers treat the bool results as whether the request was started.
	/// </summary>
	[DllImport("authclient")]
	private static extern void authclient_Init(string accountData,
		string url, string authUrl, string gameId,
		string gameObjectName);

	[DllImport("authclient")]
	private static extern bool authclient_Login();

	[DllImport("authclient")]
	private static extern bool authclient_SilentLogin();

	[DllImport("authclient")]
	private static extern bool authclient_Show();

	[DllImport("authclient")]
	private static extern bool authclient_Bind();

	[DllImport("authclient")]
	private static extern bool authclient_GetSupport();

	[DllImport("authclient")]
	private static extern bool authclient_Logout();

	[DllImport("authclient")]
	private static extern bool authclient_IsLoggedOut();

	[DllImport("authclient")]
	private static extern bool authclient_HasSaveData();

	[DllImport("authclient")]
	private static extern void authclient_Update();

	[DllImport("authclient")]
	private static extern void authclient_SetUserGameDatas(string userGameDataJson);

	[DllImport("authclient")]
	private static extern void authclient_SetFaqUrl(string url);

	[DllImport("authclient")]
	private static extern void authclient_ClearSaveData();

	[DllImport("authclient")]
	private static extern void authclient_ClearCSRFiles();

	[DllImport("authclient")]
	private static extern void authclient_AddCSRFile(string path, string contents);

	[DllImport("authclient")]
	private static extern void authclient_SetSubPlatform(string subPlatform);

	/// <summary>
	/// Values are numbered implicitly from 0 in declaration order and are matched against the
	/// integer code in OnError. Inserting or reordering members changes which native code maps to
	/// which name.
	/// </summary>
	public enum AuthClientError
	{
		AC_ERROR_NONE = 0,
		AC_ERROR_LOADING,
		AC_ERROR_CONTACTING_AUTH,
		AC_ERROR_NO_GAME_CONFIG,
		AC_ERROR_OFFLINE,
		AC_ERROR_SILENT_LOGIN_FAILED,
		AC_ERROR_INVALID_ACTION,
	};

	public delegate void OnLoginSuccessDelegate(AuthClientLoginData loginData);
	public delegate void OnLoginCancelledDelegate();
	public delegate void OnBindSuccessDelegate(string userGameId, string username, string loginType);
	public delegate void OnBindCancelledDelegate();
	public delegate void OnLoginErrorDelegate(AuthClientError errorCode, string errorMessage);
	public delegate void OnNativeUserLogoutDelegate(string username, string loginType);
	public delegate void OnFinishedDelegate();
	public delegate void OnLogoutDelegate();
	public event OnLoginSuccessDelegate OnLoginSuccess;
	public event OnLoginCancelledDelegate OnLoginCancelled;
	public event OnBindSuccessDelegate OnBindSuccess;
	public event OnBindCancelledDelegate OnBindCancelled;
	public event OnLoginErrorDelegate OnLoginError;
	public event OnNativeUserLogoutDelegate OnNativeUserLogout;
	public event OnFinishedDelegate OnFinished;
	public event OnLogoutDelegate OnLogout;

	public static AuthClientPlugin Instance;

	/// <summary>
	/// Holds the instantiated loading-screen clone while one is visible, and is null otherwise.
	/// </summary>
	GameObject loadingScreen;

    /// <summary>
    /// When false, ShowLoadingScreen does nothing for every flow. The field is hidden in the
    /// inspector, and the Odin-shown property below is its inspector entry.
    /// </summary>
    [HideInInspector][SerializeField] private bool loadingScreenEnabled = true;

    [ShowInInspector]
    public bool LoadingScreenEnabled
    {
        get { return loadingScreenEnabled; }
        set { loadingScreenEnabled = value; }
    }

    /// <summary>
    /// Off by default. SilentLogin shows a loading screen only when both this and
    /// LoadingScreenEnabled are true, while the other flows need only the latter.
    /// </summary>
    [HideInInspector][SerializeField] private bool silentLoginLoadingScreenEnabled = false;

    [ShowInInspector]
    public bool SilentLoginLoadingScreenEnabled
    {
        get { return silentLoginLoadingScreenEnabled; }
        set { silentLoginLoadingScreenEnabled = value; }
    }

	/// <summary>
	/// Keeps one instance: a later copy destroys itself before registering. The first instance
	/// survives scene loads and registers with ResetHelper so that OnReset can tear it down.
	/// </summary>
	void Awake()
	{
		if(Instance)
		{
			DestroyImmediate(gameObject);
			return;
		}

		DontDestroyOnLoad(transform.gameObject);
		ResetHelper.Register(this);
		Instance = this;
	}

	public void OnReset()
	{
		Destroy(gameObject);
	}
	// Update is called once per frame
	void Update()
	{
        // The this == null test uses Unity's overloaded comparison, so a destroyed component stops
        // pumping the native library.
        if(this == null || Instance == null)
        {
            return;
        }
		authclient_Update();
	}

	/// <summary>
	/// The native init takes the save data first and this GameObject's name last, an order unlike
	/// this method's parameters. Later calls return without effect, even if they pass different
	/// URLs or a different game id.
	/// </summary>
	public void Initialize(string authClientUrl, string auth2Url, string gameId, string oldAuth2SaveData = "")
	{
		if(initialized)
		{
			return;
		}

		initialized = true;

		authclient_Init(oldAuth2SaveData, authClientUrl, auth2Url, gameId, this.name);
	}

	/// <summary>
	/// Login, ShowOverlay, Bind and GetSupport put up the loading screen before the native call.
	/// OnOverlayFinished or OnShowComplete takes it down.
	/// </summary>
	public bool Login()
	{
		ShowLoadingScreen();
		return authclient_Login();
	}

	public bool SilentLogin()
	{
		startTime = Time.realtimeSinceStartup;
		if(silentLoginLoadingScreenEnabled)
		{
			ShowLoadingScreen();
		}
		return authclient_SilentLogin();
	}

    public bool ShowOverlay()
	{
		ShowLoadingScreen();
		return authclient_Show();
	}

	public bool Bind()
	{
		ShowLoadingScreen();
		return authclient_Bind();
	}

	public bool GetSupport()
	{
		ShowLoadingScreen();
		return authclient_GetSupport();
	}

	/// <summary>
	/// JsonUtility cannot serialize a bare list at top level, so the list is wrapped. The result
	/// has the shape
	/// {"users":[{"userGameId":...,"gameData":[{"name":...,"value":...,"canDisplay":...}]}]}.
	/// </summary>
	public void SetUserGameDatas(System.Collections.Generic.List<UserGameData> userGameDatas)
	{
		UserGameDataList userGameDataList = new UserGameDataList();
		userGameDataList.users = userGameDatas;
		string json = JsonUtility.ToJson(userGameDataList);
		authclient_SetUserGameDatas(json);
	}

	/// <summary>
	/// Sends a one-element list through SetUserGameDatas.
	/// </summary>
	public void SetUserGameData(UserGameData data)
	{
		System.Collections.Generic.List<UserGameData> list = new System.Collections.Generic.List<UserGameData>();
		list.Add(data);
		SetUserGameDatas(list);
	}

	public void SetFaqUrl(string url)
	{
		authclient_SetFaqUrl(url);
	}

	public bool Logout()
	{
		return authclient_Logout();
	}

	public bool IsLoggedOut()
	{
		return authclient_IsLoggedOut();
	}

	public bool HasSaveData()
	{
		return authclient_HasSaveData();
	}

	public void ClearSaveData()
	{
		authclient_ClearSaveData();
	}

	/// <summary>
	/// Expects seven comma-separated fields: token, userGameId, username, loginType, isBindable,
	/// userChanged, isNewAccount. Fewer fields throw IndexOutOfRangeException. bool.Parse accepts
	/// only true or false in any letter case and throws on anything else.
	/// </summary>
	void OnLogin(string param)
	{
		string[] buffers = param.Split(',');
		string token = buffers[0];
		string userGameId = buffers[1];
		string username = buffers[2];
		string loginType = buffers[3];
		bool isBindable = bool.Parse(buffers[4]);
		bool userChanged = bool.Parse(buffers[5]);
		bool isNewAccount = bool.Parse(buffers[6]);

		if(this.OnLoginSuccess != null)
		{
			this.OnLoginSuccess(new AuthClientLoginData(userGameId, token, username, loginType, isBindable, userChanged, isNewAccount));
		}
	}

	void OnLoginCancel(string param)
	{
		if(this.OnLoginCancelled != null)
		{
			this.OnLoginCancelled();
		}
	}

	/// <summary>
	/// Expects userGameId, username and loginType, in that order.
	/// </summary>
	void OnBind(string param)
	{
		string[] buffers = param.Split(',');
		string userGameId = buffers[0];
		string username = buffers[1];
		string loginType = buffers[2];

		if(this.OnBindSuccess != null)
		{
			this.OnBindSuccess(userGameId, username, loginType);
		}
	}

	void OnBindCancel(string param)
	{
		if(this.OnBindCancelled != null)
		{
			this.OnBindCancelled();
		}
	}

	/// <summary>
	/// Returns the enum member whose numeric value equals value, or defaultValue if there is none.
	/// For example, 3 gives AC_ERROR_NO_GAME_CONFIG and 42 gives the default. Enum.IsDefined throws
	/// if T is not an enum or its underlying type is not int.
	/// </summary>
	public static T GetEnumFromInt<T>(int value, T defaultValue)
	{
		if (Enum.IsDefined(typeof(T), value))
		{	
			return (T) Enum.ToObject(typeof(T), value);
		}
		else
		{
			return defaultValue;
		}
	}

	/// <summary>
	/// Expects an integer code followed by a message. An unknown code is reported as AC_ERROR_NONE,
	/// and a non-numeric code makes int.Parse throw.
	/// </summary>
	void OnError(string param)
	{
		string[] buffers = param.Split(',');
		int errorCode = int.Parse(buffers[0]);
		string errorMessage = buffers[1];

		if(this.OnLoginError != null)
		{
			this.OnLoginError(GetEnumFromInt<AuthClientError>(errorCode, AuthClientError.AC_ERROR_NONE), errorMessage);
		}
	}

	/// <summary>
	/// Expects username, then loginType.
	/// </summary>
	void OnNativeLogout(string param)
	{
		string[] buffers = param.Split(',');
		string username = buffers[0];
		string loginType = buffers[1];

		if(this.OnNativeUserLogout != null)
		{
			this.OnNativeUserLogout(username, loginType);
		}
	}

	void OnOverlayLogout(string param)
	{
		if(this.OnLogout != null)
		{
			this.OnLogout();
		}
	}

	/// <summary>
	/// Removes the loading screen before raising OnFinished. A subscriber that starts another flow
	/// from OnFinished then gets a fresh loading screen, because ShowLoadingScreen skips creation
	/// while the field is still set.
	/// </summary>
	void OnOverlayFinished(string param)
	{
		HideLoadingScreen();
		if(this.OnFinished != null)
		{
			this.OnFinished();
		}
	}

	/// <summary>
	/// Only removes the loading screen; no event is raised.
	/// </summary>
	void OnShowComplete(string param)
	{
		HideLoadingScreen();
	}

	private static UTF8Encoding UTF8Encoding = new UTF8Encoding(false);

	public void ClearCSRFiles()
	{
		authclient_ClearCSRFiles();
	}

	/// <summary>
	/// Base64 lets arbitrary bytes, including zeros, cross as an ordinary string. Each 3 input
	/// bytes become 4 characters, so 5 bytes give 8 characters with padding.
	/// </summary>
	public void AddCSRFile(string path, byte[] contents)
	{
		authclient_AddCSRFile(path, Convert.ToBase64String(contents));
	}

	/// <summary>
	/// Builds a location inside the packaged Android assets by plain concatenation; the path is
	/// neither escaped nor checked.
	/// </summary>
	public static string EmbeddedWebsiteURLForPath(string path)
	{
		return "file:///android_asset/" + path;
	}

	/// <summary>
	/// The prefab asset loaded from Resources is replaced by its clone, so on this path the field
	/// refers to the scene instance that HideLoadingScreen destroys, not to the asset. The null
	/// check keeps repeated calls from stacking clones.
	/// </summary>
	void ShowLoadingScreen()
	{
        if(LoadingScreenEnabled && loadingScreen == null)
        {
		    loadingScreen = Resources.Load("Prefabs/LoadingScreen") as GameObject;
		    loadingScreen = Instantiate(loadingScreen);
        }
	}
	
	/// <summary>
	/// Clearing the field lets the next ShowLoadingScreen create a new clone.
	/// </summary>
	void HideLoadingScreen()
	{
		if(loadingScreen != null)
		{
			Destroy(loadingScreen);
			loadingScreen = null;
		}
	}
}
