/*
 * Turns the auth plugin's event-driven login into a promise. Login and SilentLogin each
 * re-initialise the shared plugin instance, create a fresh helper and start the login. The helper
 * subscribes to the plugin's success, error, cancel and finished events, and the promise is
 * returned at once. The success, error and cancel handlers only record into the helper's result.
 * The promise settles only when the plugin raises its finished event, after which the helper
 * unsubscribes.
 */
using System;
using RSG;
using UnityEngine;

namespace RentaLia.Client.Auth2
{
	using Debug = TaggedLogger.Logger.Debug;

	/// <summary>
	/// Carries the plugin's error code along with the message; a cancelled login is rejected with
	/// the message "Login Cancelled" and AC_ERROR_NONE as its code.
	/// </summary>
	public class AuthException : Exception
	{
		public AuthClientPlugin.AuthClientError ErrorCode { get; private set; }

		public AuthException( string message, AuthClientPlugin.AuthClientError errorCode = AuthClientPlugin.AuthClientError.AC_ERROR_NONE )
			: base( message )
		{
			ErrorCode = errorCode;
		}
	}

	[TaggedLogger.Labels]
	public static class Auth
	{
		public static string FaqUrl { get; set; } = string.Empty;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private static int _Game = 16;
		public static int GameID { get { return _Game; } }

		/// <summary>
		/// Runs before every login. The API address is the configured auth server address followed
		/// by "/auth/api/". FaqUrl is pushed right after Initialize, so set it before calling Login
		/// or SilentLogin.
		/// </summary>
		private static void Initialize()
		{
			AuthClientPlugin.Instance.Initialize(
                AuthClientPlugin.EmbeddedWebsiteURLForPath( "www/index.html" ),
                string.Format( "{0}/auth/api/", DalleNia.ServerSettings.authServerAddress ),
				GameID.ToString(),
				null );
			AuthClientPlugin.Instance.SetFaqUrl( FaqUrl );
		}

		public struct AuthResult
		{
			public AuthClientLoginData loginData;
			public bool cancelled;
			public AuthClientPlugin.AuthClientError errorCode;
			public string errorMessage;
		}

		private class AuthPromiseHelper
		{
			private AuthResult result;
			public RSG.Promise<AuthResult> promise = new RSG.Promise<AuthResult>();

			public void OnLoginSuccess( AuthClientLoginData loginData )
			{
				result.loginData = loginData;
				result.errorCode = AuthClientPlugin.AuthClientError.AC_ERROR_NONE;
				result.cancelled = false;
			}

			public void OnLoginError( AuthClientPlugin.AuthClientError errorCode, string errorMessage )
			{
				result.errorCode = errorCode;
				result.errorMessage = errorMessage;
				result.cancelled = false;
			}

			public void OnLoginCancel()
			{
				result.cancelled = true;
			}

			/// <summary>
			/// Deregisters first so later plugin events no longer reach this helper. Precedence: a
			/// recorded cancel wins, then any login data resolves, otherwise the stored error
			/// rejects. If only an error arrived, errorMessage and errorCode come from that error
			/// event.
			/// </summary>
			public void OnFinished()
			{
				deregister();
				if ( result.cancelled )
				{
					promise.Reject( new AuthException( "Login Cancelled", AuthClientPlugin.AuthClientError.AC_ERROR_NONE ) );
				}
				else if ( result.loginData != null )
				{
					promise.Resolve( result );
				}
				else
				{
					promise.Reject( new AuthException( result.errorMessage, result.errorCode ) );
				}
			}

			public void Login()
			{
				register();
				AuthClientPlugin.Instance.Login();
			}

            public void SilentLogin()
            {
                register();
                AuthClientPlugin.Instance.SilentLogin();
            }

            private void register()
			{
				AuthClientPlugin.Instance.OnLoginSuccess += OnLoginSuccess;
				AuthClientPlugin.Instance.OnLoginError += OnLoginError;
				AuthClientPlugin.Instance.OnLoginCancelled += OnLoginCancel;
				AuthClientPlugin.Instance.OnFinished += OnFinished;
			}

			private void deregister()
			{
				AuthClientPlugin.Instance.OnLoginSuccess -= OnLoginSuccess;
				AuthClientPlugin.Instance.OnLoginError -= OnLoginError;
				AuthClientPlugin.Instance.OnLoginCancelled -= OnLoginCancel;
				AuthClientPlugin.Instance.OnFinished -= OnFinished;
			}
		}

        public static RSG.IPromise<AuthResult> Login()
		{
            Initialize();
			var helper = new AuthPromiseHelper();
			helper.Login();
			return helper.promise;
		}

        public static RSG.IPromise<AuthResult> SilentLogin()
        {
            Initialize();
			var helper = new AuthPromiseHelper();
            helper.SilentLogin();
            return helper.promise;
        }
    }
}
