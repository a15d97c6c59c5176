using System.IO;
using System.Linq;
using System.Threading;
using DalleNia;
using DalleNia.UI;
using DalleNia.UI.Menus;
using DalleNia.UI.Popups;
using Game.Tests.Startup;
using TMPro;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.Menus
{
    // The splash screen's switch-account button while the start runs again (a restart: ResetHelper loads "Empty", then
    // "startup"): pressed as the start finishes loading the main scene, it signs the player out and restarts; the start
    // that was running ends with the restart, and one start runs to the main menu, signed in anew.
    [Collection("Game")]
    public class AccountTests : MenuTest
    {
        public AccountTests(GameStart game, ITestOutputHelper output) : base(game, output) { }

        [Fact]
        public void SwitchingAccountSignsOutAndRunsOneStartAgain()
        {
            string accounts = Path.Combine(Auth.AuthTests.server, "auth", "api");
            string account = Path.Combine(accounts, "accounts", File.ReadAllText(Path.Combine(accounts, "device")).Trim());
            string token = File.ReadAllText(account);
            string player = AccountManager.UserBBBID;
            ServerErrorHandler.Instance.SaveAndReset();
            SplashScreen splash = null;
            Assert.True(Ui.Run(() => (splash = Object.FindObjectOfType<SplashScreen>()) != null && UIManager.Exists), "the start did not load the main scene again");

            int mark = game.printed.Count;
            Ui.Click(splash.switchAccountButton);
            Assert.True(Ui.Run(() => game.printed.Skip(mark).Any(l => l.StartsWith("startup complete")) && Object.FindObjectOfType<SplashScreen>() == null, 60f), "the start did not end");
            Ui.Menu<MainMenu>();
            Ui.Wait(2f);
            Assert.Single(game.printed.Skip(mark), l => l.StartsWith("startup complete"));
            Assert.Equal(player, AccountManager.UserBBBID);
            Assert.NotEqual(token, File.ReadAllText(account));
        }
    }

    // The account info popup that the splash screen's account button opens during the program's first start, before
    // the main scene (and UIManager's back key) is there: the start waits while it is open; it shows the player's
    // account once signed in, and its close button closes it, so the start goes on to the main menu.
    [Collection("Own start")]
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
