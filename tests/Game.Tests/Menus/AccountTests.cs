using System.IO;
using System.Threading;
using DalleNia;
using DalleNia.Events;
using DalleNia.UI;
using DalleNia.UI.Menus;
using DalleNia.UI.Popups;
using Game.Tests.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.Menus
{
    // The splash screen's account buttons while the start runs: switching account signs the player out and runs the
    // start again (ResetHelper loads "Empty", then "startup").
    [Collection("Game")]
    public class AccountTests : MenuTest
    {
        public AccountTests(GameStart game, ITestOutputHelper output) : base(game, output) { }

        static SplashScreen Splash()
        {
            SplashScreen splash = null;
            Assert.True(Ui.Run(() => (splash = Object.FindObjectOfType<SplashScreen>()) != null), "the start did not run again");
            return splash;
        }

        [Fact]
        public void SwitchingAccountSignsOutAndRunsTheStartAgain()
        {
            string accounts = Path.Combine(Auth.AuthTests.server, "auth", "api");
            string account = Path.Combine(accounts, "accounts", File.ReadAllText(Path.Combine(accounts, "device")).Trim());
            string token = File.ReadAllText(account);
            string player = AccountManager.UserBBBID;
            int starts = 0;
            EventManager.EventDelegate<StartupCompleteEvent> started = e => starts++;
            EventManager.Instance.Subscribe(started);
            try
            {
                ServerErrorHandler.Instance.SaveAndReset();
                Ui.Click(Splash().switchAccountButton);

                Assert.True(Ui.Run(() => starts == 1 && Object.FindObjectOfType<SplashScreen>() == null, 60f), "the start did not end");
                Ui.Menu<MainMenu>();
                Assert.Equal(player, AccountManager.UserBBBID);
                Assert.NotEqual(token, File.ReadAllText(account));
            }
            finally { EventManager.Instance.Unsubscribe(started); }
        }
    }

    // The account info popup that the splash screen's account button opens during the program's first start, before
    // the main scene (and UIManager's back key) is there: the start waits while it is open; it shows the player's
    // account once signed in, and its close button closes it, so the start goes on to the main menu.
    public class FirstStartAccountTests
    {
        [Fact]
        public void TheAccountInfoPopupShowsTheAccountAndClosesAtItsButtonDuringTheStart()
        {
            using (var start = new OwnStart())
            {
                start.host.Start();
                SplashScreen splash = null;
                Assert.True(Ui.Run(() => (splash = Object.FindObjectOfType<SplashScreen>()) != null), start.Log);
                Thread.Sleep(600); // PopupManager takes no popup within half a second of waking with the scene
                var info = Ui.Open<AccountInfoPopup>(() => Ui.Click(splash.transform.Find("AccountButton")));
                var text = info.Get<TMP_Text>("descriptionText");
                Assert.True(Ui.Run(() => AccountManager.Current != null && text.text.Contains(AccountManager.UserBBBID)), text.text);
                Assert.Contains(AccountManager.Current.name, text.text);
                Assert.True(Ui.Run(() => splash.statusLabel.text == "Loading game"), splash.statusLabel.text);
                Ui.Wait(2f);
                Assert.False(UIManager.Exists, "the main scene loaded with the popup open");

                Ui.Click(info.transform.Find("CloseButton"));
                Assert.True(Ui.Closed(info), "the popup did not close");
                Assert.True(start.host.RunToMainMenu(60f), start.Log);
            }
        }
    }
}
