using System.IO;
using DalleNia;
using DalleNia.Events;
using DalleNia.UI.Menus;
using DalleNia.UI.Popups;
using Game.Tests.Startup;
using TMPro;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.Menus
{
    // The splash screen's account buttons while the start runs: the account info popup, and switching account, which
    // signs the player out and runs the start again (ResetHelper loads "Empty", then "startup").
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
                Splash().SwitchAccount();

                var info = Ui.Open<AccountInfoPopup>(Splash().ShowAccountDetails);
                string text = info.Get<TMP_Text>("descriptionText").text;
                Assert.Contains(AccountManager.Current.name, text);
                Assert.Contains(player, text);
                Ui.Close(info);

                Assert.True(Ui.Run(() => starts == 1 && Object.FindObjectOfType<SplashScreen>() == null, 60f), "the start did not end");
                Ui.Menu<MainMenu>();
                Assert.Equal(player, AccountManager.UserBBBID);
                Assert.NotEqual(token, File.ReadAllText(account));
            }
            finally { EventManager.Instance.Unsubscribe(started); }
        }
    }
}
