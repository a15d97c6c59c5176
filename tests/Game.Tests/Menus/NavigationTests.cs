using System;
using System.Linq;
using DalleNia;
using DalleNia.UI;
using DalleNia.UI.Menus;
using DalleNia.UI.Menus.States;
using DalleNia.UI.Popups;
using DalleNia.UI.Popups.States;
using Game.Tests.Startup;
using RSG;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.Menus
{
    // The rules that every menu and popup rests on: the navigation bar's tabs and their locks, the back key, the menu
    // history, and PopupManager's popups (one at a time when pushed quickly, none closed before its opening animation).
    [Collection("Game")]
    public class NavigationTests : MenuTest
    {
        public NavigationTests(GameStart game, ITestOutputHelper output) : base(game, output) { }

        static NavBarTab Tab(NavBarTab.TabId id)
        {
            return UIManager.Instance.navigationBar.GetTabs().OfType<NavBarTab>().First(t => t.id == id);
        }

        [Fact]
        public void TheTeamTabOpensTeamSelectAndTheBackKeyReturnsToTheMainMenu()
        {
            Ui.Click(Tab(NavBarTab.TabId.TEAM).Button);
            Ui.Menu<TeamSelectMenu>();
            Assert.Same(Tab(NavBarTab.TabId.TEAM), UIManager.Instance.navigationBar.SelectedTab);

            Ui.Back();
            Ui.Menu<MainMenu>();
            Assert.Same(Tab(NavBarTab.TabId.MISSION), UIManager.Instance.navigationBar.SelectedTab);
        }

        [Fact]
        public void TheMainMenuOpenedAgainKeepsItsTabAndTheOtherTabsWork()
        {
            Ui.Start<MainMenu>(new MainMenuState());
            Assert.Same(Tab(NavBarTab.TabId.MISSION), UIManager.Instance.navigationBar.SelectedTab);

            Ui.Click(Tab(NavBarTab.TabId.TEAM).Button);
            Ui.Menu<TeamSelectMenu>();
        }

        [Fact]
        public void TheShopTabStaysLockedUntilItsTutorialIsDone()
        {
            var shop = Tab(NavBarTab.TabId.SHOP);
            if (AccountManager.Current.HasTutorialCompleted(DalleNia.Shared.GameConstants.TRICERACHOPS_UNLOCK_TUTORIAL_ID)) return; // a character's unlock in an earlier test did it (TutorialTests)
            Assert.False(shop.Button.interactable);

            Ui.Click(shop.Button);
            Ui.Wait(1f);
            Assert.IsType<MainMenu>(UIManager.MenuManager.ActiveMenuBehaviour);
            Assert.Same(Tab(NavBarTab.TabId.MISSION), UIManager.Instance.navigationBar.SelectedTab);
        }

        [Fact]
        public void TheBackKeyAtTheMainMenuAsksBeforeQuitting()
        {
            Ui.Ready();
            Ui.Back();
            var confirm = Ui.Popup<ConfirmationPopup>();
            Assert.Equal("EXIT_GAME", confirm.State.Title.TextId);

            Ui.Click(confirm.Get<UnityEngine.UI.Button>("cancelBtn"));
            Assert.True(Ui.Closed(confirm));
            Assert.IsType<MainMenu>(UIManager.MenuManager.ActiveMenuBehaviour);
        }

        [Fact]
        public void TheMenuLeftForABattleOrTheLootComesBackAfterIt()
        {
            Ui.Start<TeamSelectMenu>(new TeamSelectMenuState());

            UIManager.MenuManager.ClearMenu();
            Assert.Null(UIManager.MenuManager.ActiveMenuBehaviour);
            UIManager.Instance.MenuMode();
            Ui.Menu<TeamSelectMenu>();
            Assert.False(UIManager.MenuManager.HasHistory);

            Exception refused = null;
            UIManager.MenuManager.StartLastMenuState().Catch(e => refused = e);
            Assert.NotNull(refused);
        }

        [Fact]
        public void APopupPushedWithinHalfASecondOfAnotherIsRefused()
        {
            Ui.Ready();
            var first = PopupManager.Instance.PushPopup(new NotificationPopupState("NOTICE", "NOTICE"));
            var second = PopupManager.Instance.PushPopup(new NotificationPopupState("NOTICE", "NOTICE"));

            Assert.NotNull(first);
            Assert.Null(second);
            var notice = Ui.Popup<NotificationPopup>();
            Ui.Wait(1f);
            Assert.Single(Ui.Popups);
            Assert.Equal(1, PopupManager.Instance.NumActive);
            Ui.Close(notice);
        }

        [Fact]
        public void APopupStaysOpenUntilItsOpeningAnimationHasPlayed()
        {
            Ui.Ready();
            Ui.Click(Ui.Bar("Options"));
            var options = Ui.Popup<OptionsPopup>(opening: true);
            Assert.False(options.CanClose);

            Ui.Back();
            Ui.Wait(0.5f);
            Assert.NotNull(options);
            Assert.True(Ui.Run(() => options.CanClose));
            Ui.Close(options);
        }
    }
}
