using System;
using System.IO;
using DalleNia;
using RentaLia.Client.Auth2;
using RSG;
using UnityEngine;
using Xunit;

namespace Game.Tests.Auth
{
    using Auth = RentaLia.Client.Auth2.Auth;

    // Signing in as GameServer does (Auth.Login, Auth.SilentLogin) through the AuthClientPlugin of the Startup scene and
    // the native sign-in stand-in, whose service keeps its accounts in the folder that server.txt's auth address names.
    // The plug-in is initialised once per process, so every test uses the same folder and empties it first.
    public class AuthTests : IDisposable
    {
        internal static readonly string server = Path.Combine(Path.GetTempPath(), "authclient-tests-" + Environment.ProcessId);

        public AuthTests()
        {
            PlayerLoop.Reset();
            PlayerLoop.dataRoot = Path.Combine(server, "player");
            if (Directory.Exists(Path.Combine(server, "auth"))) Directory.Delete(Path.Combine(server, "auth"), true);
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "server.txt"), "auth=file://" + server + "\n");
            ServerSettings.CheckOverride();
            Resources.Register("Prefabs/LoadingScreen", new GameObject("LoadingScreen"));
            new GameObject("AuthClientPlugin").AddComponent<AuthClientPlugin>();
        }

        public void Dispose()
        {
            PlayerLoop.Reset();
            Directory.Delete(server, true);
        }

        static T Settle<T>(IPromise<T> promise, out Exception error)
        {
            T value = default(T);
            Exception rejected = null;
            bool settled = false;
            promise.Then(v => { value = v; settled = true; }).Catch(e => { rejected = e; settled = true; });
            Assert.True(PlayerLoop.RunUntil(() => settled, 10));
            error = rejected;
            return value;
        }

        static Auth.AuthResult SignIn(IPromise<Auth.AuthResult> promise)
        {
            var result = Settle(promise, out Exception error);
            Assert.Null(error);
            return result;
        }

        static AuthClientPlugin.AuthClientError Refused(IPromise<Auth.AuthResult> promise)
        {
            Settle(promise, out Exception error);
            return Assert.IsType<AuthException>(error).ErrorCode;
        }

        [Fact]
        public void TheFirstSignInCreatesTheAccountTheNextFindsItAndLoggingOutIsReported()
        {
            var first = SignIn(Auth.Login());
            Assert.True(first.loginData.isNewAccount);
            Assert.False(string.IsNullOrEmpty(first.loginData.token));

            var next = SignIn(Auth.Login());
            Assert.False(next.loginData.isNewAccount);
            Assert.Equal(first.loginData.userGameId, next.loginData.userGameId);

            bool loggedOut = false;
            AuthClientPlugin.Instance.OnLogout += () => loggedOut = true;
            Assert.True(AuthClientPlugin.Instance.Logout());
            Assert.True(PlayerLoop.RunUntil(() => loggedOut, 10));
            Assert.True(AuthClientPlugin.Instance.IsLoggedOut());
        }

        [Fact]
        public void ASilentSignInNeedsTheSessionOfASignInNotLoggedOut()
        {
            Assert.Equal(AuthClientPlugin.AuthClientError.AC_ERROR_SILENT_LOGIN_FAILED, Refused(Auth.SilentLogin()));

            var signedIn = SignIn(Auth.Login());
            var silent = SignIn(Auth.SilentLogin());
            Assert.Equal(signedIn.loginData.userGameId, silent.loginData.userGameId);
            Assert.Equal(signedIn.loginData.token, silent.loginData.token);

            Assert.True(AuthClientPlugin.Instance.Logout());
            Assert.Equal(AuthClientPlugin.AuthClientError.AC_ERROR_SILENT_LOGIN_FAILED, Refused(Auth.SilentLogin()));
        }
    }
}
