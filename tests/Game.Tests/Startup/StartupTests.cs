using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DalleNia;
using DalleNia.Server;
using DalleNia.Shared;
using DalleNia.UI;
using DalleNia.UI.Menus.States;
using DalleNia.UI.Popups;
using DaltaRel;
using Game.Tests.Menus;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests.Startup
{
    [Collection("Game")]
    public class StartupTests
    {
        readonly GameStart game;

        public StartupTests(GameStart game) { this.game = game; }

        [Fact]
        public void TheProgramStartsToTheMainMenuWithThePlayerRecordTheServerHolds()
        {
            Assert.True(game.started, game.Log);
            Assert.IsType<MainMenuState>(UIManager.MenuManager.ActiveMenuState);
            var record = PlayerConfig.create(File.ReadAllText(Path.Combine(game.host.root, "server", "players", AccountManager.UserBBBID + ".json")));
            Assert.Equal(record.playerID, AccountManager.Current.playerID);
            Assert.Equal(record.level, AccountManager.Current.level);
            Assert.Equal(record.currencies[Currency.Gold], AccountManager.Current.currencies[Currency.Gold]);
        }

        // The player build's metrics configuration (Resources/MetricsConfig) gives the Tenjin adapter its key: the start
        // connects the Tenjin instance of that key and opts it in once the player has signed in, and the start's events
        // that the configuration names reach it.
        [Fact]
        public void TheMetricsConfigGivesTheTenjinAdapterItsKeyAndTheStartsEvents()
        {
            Assert.True(game.started, game.Log);
            var tenjin = JObject.Parse(Resources.Load<TextAsset>("MetricsConfig").text)["tenjin"];
            var instance = Tenjin.getInstance((string)tenjin["apiKey"]);
            Assert.True(instance.connected);
            Assert.True(instance.optedIn);
            lock (instance.queued) Assert.Contains(instance.queued, e => e.StartsWith("startup_event"));
        }

        // News on launch: once the story's first mission is won (the command that its battle's win sends), the next
        // launch of the program (a restart with the news not yet shown in this process) asks NewsFlash for the news;
        // NewsFlash cannot reach the news service from this machine, so the load fails: the page stays hidden, the
        // wrapper ends itself (its failure path) and the menus go on.
        [Fact]
        public void AfterTheTriggerMissionTheNextLaunchAsksForTheNewsAndTakesTheFailurePath()
        {
            Assert.True(game.started, game.Log);
            Ui.Home(game);
            var chain = StaticData.Instance.mission(1).gameData;
            var trigger = chain.GetMission(0);
            if (!AccountManager.Current.HasMissionCompleted(trigger))
            {
                AccountManager.CommandQueue.Execute(new LastCompletedStoryMission(PlayerTime.Now, trigger.gameData.ID, chain.ID, GameConstants.DifficultySetting.EASY,
                    chain.missionStatics.Last().gameData.ID, (int)trigger.gameData.battleMode, 1, 0, 0, 0, new Dictionary<int, int>()));
                Assert.True(Ui.Run(() => Ui.Record(game).HasMissionCompleted(trigger)), "the mission was not completed on the server");
            }
            var logged = new List<string>();
            Application.LogCallback log = (message, stackTrace, type) => { lock (logged) logged.Add(message); };
            Application.logMessageReceivedThreaded += log;
            try
            {
                typeof(NewsOnLaunchWrapper).GetField("newsHasShown", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
                int mark = game.printed.Count;
                ServerErrorHandler.Instance.SaveAndReset();
                Assert.True(Ui.Run(() => game.printed.Skip(mark).Any(l => l.StartsWith("startup complete")), 60f), game.Log);
                Ui.Home(game);
                Assert.True(Ui.Run(() => Object.FindObjectOfType<NewsOnLaunchWrapper>() == null), "the news did not fail");
                lock (logged) Assert.Contains("NewsOnLaunch_onJsonDidFail: news_on_launch", logged);
                lock (logged) Assert.DoesNotContain("NewsOnLaunchConfig: Show", logged);
                Assert.Equal(Vector3.zero, NewsOnLaunchConfig.Instance.view.transform.localScale);
                Assert.Empty(Ui.Errors(game, mark));
            }
            finally { Application.logMessageReceivedThreaded -= log; }
        }
    }

    // Starts of the program's own that fail: Startup's error popups (the player build's, before the DLC is there).
    [Collection("Own start")]
    public class FailedStartupTests
    {
        // server.txt's auth address is one this machine cannot reach (the game's own): the start's sign-in fails at the
        // connect time-out, and the sign-in error shows with its message and an OK that reads OK, which gives the
        // splash's login button (hidden until then); pressed, it tries again, and the same error shows again.
        [Fact]
        public void AnUnreachableSignInShowsTheSignInErrorWhoseOkGivesTheLoginButtonThatTriesAgain()
        {
            var initialized = typeof(AuthClientPlugin).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static);
            using (var start = new OwnStart())
            {
                start.host.Start();
                string settings = Path.Combine(Application.streamingAssetsPath, "server.txt");
                File.WriteAllText(settings, File.ReadAllText(settings).Replace("file://" + start.host.auth, ServerSettings.DEFAULT_AUTH_SERVER_ADDRESS));
                initialized.SetValue(null, false); // the plug-in takes the address once per process: this start is a new one
                try
                {
                    SplashScreen splash = null;
                    Assert.True(Ui.Run(() => (splash = Object.FindObjectOfType<SplashScreen>()) != null), start.Log);
                    Assert.False(splash.loginButton.gameObject.activeSelf);
                    string message = "Cannot reach the sign-in service at " + ServerSettings.DEFAULT_AUTH_SERVER_ADDRESS + "/auth/api/ (AC_ERROR_CONTACTING_AUTH)";

                    var popup = Ui.Popup<NotificationPopup>();
                    Assert.Equal("Signing in", splash.statusLabel.text);
                    Assert.Equal("Sign-in error", popup.Get<TMP_Text>("titleLabel").text);
                    Assert.Equal(message, popup.Get<TMP_Text>("descriptionLabel").text);
                    Assert.Equal("OK", popup.Get<TMP_Text>("continueButtonLabel").text);
                    Assert.False(splash.loginButton.gameObject.activeSelf);

                    Ui.Click(popup.transform.Find("ContinueButton"));
                    Assert.True(Ui.Closed(popup), "the popup did not close");
                    Assert.True(splash.loginButton.gameObject.activeSelf);
                    Assert.False(splash.status.activeSelf);

                    Ui.Click(splash.loginButton);
                    Assert.False(splash.loginButton.gameObject.activeSelf);
                    Assert.Equal(message, Ui.Popup<NotificationPopup>().Get<TMP_Text>("descriptionLabel").text);
                    Assert.False(start.host.MainMenuOpen);
                }
                finally { initialized.SetValue(null, false); }
            }
        }

        // The sign-in service of server.txt is not the one whose accounts the game server knows (on a device with no
        // saved session): the server refuses the signed-in player (401), the game signs in once more and asks again, is
        // refused again, and the start ends there, in place of signing in and asking again without end.
        [Fact]
        public void AServerThatRefusesTheSignedInPlayerIsAskedAgainAfterOneMoreSignInOnly()
        {
            var initialized = typeof(AuthClientPlugin).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static);
            using (var start = new OwnStart())
            {
                string session = Path.Combine(start.host.auth, "auth", "api", "session");
                if (File.Exists(session)) File.Delete(session);
                start.host.Start();
                string settings = Path.Combine(Application.streamingAssetsPath, "server.txt");
                File.WriteAllText(settings, File.ReadAllText(settings).Replace("file://" + start.host.auth, "file://" + Path.Combine(start.host.root, "other-auth")));
                initialized.SetValue(null, false);
                try
                {
                    Assert.True(Ui.Run(() => AuthClientPlugin.Instance != null), start.Log);
                    int signIns = 0;
                    AuthClientPlugin.Instance.OnLoginSuccess += data => signIns++;
                    Assert.False(start.host.RunToMainMenu(10f), start.Log);
                    Assert.Equal(2, signIns);
                }
                finally { initialized.SetValue(null, false); }
            }
        }

        // server.txt names a game server that nothing answers: the start tries again twice, then shows the server
        // problem.
        [Fact]
        public void AStartWhoseServerIsUnreachableShowsTheServerProblem()
        {
            using (var start = new OwnStart())
            {
                start.host.Start();
                int port = Host.FreePort();
                string settings = Path.Combine(Application.streamingAssetsPath, "server.txt");
                File.WriteAllText(settings, File.ReadAllText(settings).Replace("server=http://127.0.0.1:" + start.host.port, "server=http://127.0.0.1:" + port));

                Assert.False(start.host.RunToMainMenu(60f), start.Log);
                Assert.Equal("error popup: Server problem: Please check your connection and try again.", start.host.failure);
                var popup = Ui.Popup<NotificationPopup>();
                Assert.True(popup.gameObject.activeInHierarchy);
                Assert.Equal("OK", popup.Get<TMP_Text>("continueButtonLabel").text);
                Assert.Contains("status: Could not connect, retrying", start.printed);
            }
        }
    }
}
