/*
 * Sample scene controller that drives AuthClientPlugin. Start subscribes to the plugin's events
 * and initializes it. Public methods suited to UI buttons start each flow and show the result in a
 * Text, and the event handlers report outcomes the same way. It needs AuthClientPlugin.Instance to
 * be set before its Start, which holds when the plugin's Awake has already run in the loaded
 * scene. A silent-login stress test chains logins through OnFinished.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

class TestGame : MonoBehaviour
{
	bool showGUI = true;
	/// <summary>
	/// Passed to the plugin as a decimal string.
	/// </summary>
	public int gameId = 9;
	[Tooltip("https://auth2-dev2.game.example/auth/api/\nhttps://auth.game.example/auth/api/")]
	public string authUrl = "https://auth2-dev2.game.example/auth/api/";
	public string overlayUrl = "http://localhost:3000";
	private bool lastLoginIsBindable = false;
	/// <summary>
	/// False selects the page packaged in the Android assets; true uses overlayUrl instead.
	/// </summary>
	public bool useOverlayUrl = false;
	public Button bindButton;
	public Text message;
	/// <summary>
	/// While true, OnFinished starts the next silent login until lotsOfLoginsTestCount reaches 10.
	/// </summary>
	private bool lotsOfLoginsTest = false;
	private int lotsOfLoginsTestCount = 0;

	void Start ()
	{
		AuthClientPlugin.Instance.OnLoginSuccess += OnLoginSuccess;
		AuthClientPlugin.Instance.OnLoginCancelled += OnLoginCancelled;
		AuthClientPlugin.Instance.OnBindSuccess += OnBindSuccess;
		AuthClientPlugin.Instance.OnBindCancelled += OnBindCancelled;
		AuthClientPlugin.Instance.OnLoginError += OnLoginError;
		AuthClientPlugin.Instance.OnNativeUserLogout += OnNativeLogout;
		AuthClientPlugin.Instance.OnFinished += OnFinished;

		// Subscriptions come before Initialize, so any event raised after init reaches these
		// handlers. OnLogout is not subscribed.
		AuthClientPlugin.Instance.Initialize(!useOverlayUrl ? AuthClientPlugin.EmbeddedWebsiteURLForPath("www/index.html") : overlayUrl, authUrl, gameId.ToString());
		AuthClientPlugin.Instance.SetFaqUrl("https://support.example/game-faq");
		// Stays disabled until a login reports isBindable.
		bindButton.interactable = false;
	}

	void OnLoginSuccess(AuthClientLoginData loginData)
	{
		Debug.Log("Test Game OnLoginSuccess: userGameId " + loginData.userGameId + " loginType " + loginData.type);
		message.text = "OnLoginSuccess:  userGameId: " + loginData.userGameId + " token: " + loginData.token;
		Debug.Log("isBindable " + loginData.isBindable);
		Debug.Log("User Changed " + loginData.userChanged);
		Debug.Log("New Account " + loginData.isNewAccount);
		lastLoginIsBindable = loginData.isBindable;
		bindButton.interactable = loginData.isBindable;
		// The CSR file set is cleared and rebuilt on each login. It ends up holding one UTF-8 text
		// file written without a byte-order mark and one raw binary file.
		AuthClientPlugin.Instance.ClearCSRFiles();
		var utfEncoding = new System.Text.UTF8Encoding(false);
		AuthClientPlugin.Instance.AddCSRFile("testfile.txt", utfEncoding.GetBytes("énothing much is in here"));
		AuthClientPlugin.Instance.AddCSRFile("testfile.bin", new byte[]{0x12, 0xEF, 0x00, 0x11, 0x34});
		// Sends one user entry whose third item has canDisplay set to false, exercising the
		// hidden-data case.
		AuthClientPlugin.Instance.SetUserGameData(new UserGameData()
		{
			userGameId = loginData.userGameId,
			gameData = new List<GameData>(){
				new GameData("displayName", "TestPlayer", canDisplay:true),
				new GameData("name", "Not a name", canDisplay:true),
				new GameData("Tester's secret data", "!@#$$%", canDisplay:false)
			}
		});
	}

	void OnFinished()
	{
		Debug.Log("Test Game OnFinished");
		// Test starts the count at 0, so finishes 1 through 9 each trigger another silent login,
		// and the tenth finish ends the test: ten silent logins in all. The chain advances only
		// when OnFinished fires.
		if(lotsOfLoginsTest)
		{
			lotsOfLoginsTestCount++;
			if(lotsOfLoginsTestCount < 10)
			{
				message.text = "Test Game OnFinished login again " + lotsOfLoginsTestCount;
				AuthClientPlugin.Instance.SilentLogin();
			}
			else
			{
				lotsOfLoginsTest = false;
				message.text = "Test Game OnFinished login test complete";
			}
		}
	}

	void OnLoginCancelled()
	{
		Debug.Log("Test Game OnLoginCancelled");
		message.text = "OnLoginCancelled";
	}

	void OnBindSuccess(string userGameId, string username, string loginType)
	{
		Debug.Log("Test Game OnBindSuccess: userGameId " + userGameId + " username " + username + " loginType " + loginType);
		message.text = "OnBindSuccess:  userGameId: " + userGameId + " username " + username + " loginType " + loginType;
		lastLoginIsBindable = false;
	}

	void OnBindCancelled()
	{
		Debug.Log("Test Game OnBindCancelled");
		message.text = "OnBindCancelled";
	}

	void OnLoginError(AuthClientPlugin.AuthClientError errorCode, string errorMessage)
	{
		Debug.Log("Test Game OnLoginError: errorCode " + errorCode + " errorMessage " + errorMessage);
		message.text = "OnLoginError: errorCode: " + errorCode + " errorMessage: " + errorMessage;
	}

	void OnNativeLogout(string username, string loginType)
	{
		Debug.Log("Test Game OnNativeLogout: username " + username + " loginType " + loginType);
		message.text = "OnNativeLogout: username: " + username + " loginType: " + loginType;
	}

	public void Login()
	{
		if(AuthClientPlugin.Instance.Login())
		{
			message.text = "Login ...";
		}
	}

	/// <summary>
	/// Unlike the other buttons, this one also reports a false return.
	/// </summary>
	public void SilentLogin()
	{
		if(AuthClientPlugin.Instance.SilentLogin())
		{
			message.text = "Silent Login ...";
		}
		else
		{
			message.text = "FAILED: Silent Login";
		}
	}

	public void Show()
	{
		if(AuthClientPlugin.Instance.ShowOverlay())
		{
			message.text = "Show ...";
		}
	}

	public void Test()
	{
		// Presses while a run is in progress are ignored, so the count is not reset mid-run.
		if(!lotsOfLoginsTest)
		{
			lotsOfLoginsTest = true;
			lotsOfLoginsTestCount = 0;
			AuthClientPlugin.Instance.SilentLogin();
			message.text = "Test lots of silent logins ...";
		}
	}

	public void Logout()
	{
		if(AuthClientPlugin.Instance.Logout())
		{
			message.text = "Logout";
		}
	}

	public void IsLoggedOut()
	{
		message.text = "IsLoggedOut? " + AuthClientPlugin.Instance.IsLoggedOut();
	}

	public void HasSaveData()
	{
		message.text = "HasSaveData? " + AuthClientPlugin.Instance.HasSaveData();
	}

	public void Bind()
	{
		if(AuthClientPlugin.Instance.Bind())
		{
			message.text = "Bind ...";
		}
	}

	public void Support()
	{
		if(AuthClientPlugin.Instance.GetSupport())
		{
			message.text = "Support ...";
		}
	}

	public void ClearSaveData()
	{
		message.text = "Clear Save Data";
		AuthClientPlugin.Instance.ClearSaveData();
	}
}
