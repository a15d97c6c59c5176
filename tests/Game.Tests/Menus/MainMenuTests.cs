using System.Linq;
using DalleNia;
using DalleNia.Shared;
using DalleNia.UI;
using DalleNia.UI.Menus;
using Localization;
using Game.Tests.Startup;
using TMPro;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.Menus
{
    // The main menu's story: a mission chain for each of StaticData's, its missions from the player's progress, a
    // mission's details and back, and the difficulties the player has not earned.
    [Collection("Game")]
    public class MainMenuTests : MenuTest
    {
        public MainMenuTests(GameStart game, ITestOutputHelper output) : base(game, output) { }

        static MissionChainMenu Chain(MainMenu menu)
        {
            return menu.missionChainController.GetComponentsInChildren<MissionChainMenu>().First();
        }

        [Fact]
        public void TheMainMenuShowsTheMissionChainsWithTheNextMissionSelected()
        {
            var menu = Ui.Home(game);
            var chains = menu.missionChainController.GetComponentsInChildren<MissionChainMenu>();
            var data = StaticData.Instance.allMissionChains.missionchain;
            Assert.Equal(data.Select(c => c.gameData.ID), chains.Select(c => c.GameData.ID));

            var chain = chains[0];
            Assert.Equal(data[0].viewData.name.Localize_Get(), chain.Get<TMP_Text>("titleLabel").text);
            var listing = chain.Get<MissionListingMenu>("missionListing");
            var buttons = listing.GetComponentsInChildren<MissionButton>();
            Assert.Equal(data[0].gameData.missionStatics.Length, buttons.Length);
            int next = AccountManager.Current.GetLastCompletedStoryMission(GameConstants.DifficultySetting.EASY) + 1;
            Assert.Equal(next, listing.SelectedMissionButton.GameData.ID);
            Assert.Equal(MissionButton.MissionState.UNLOCKED, listing.SelectedMissionButton.state);
            Assert.All(buttons.Where(b => b.GameData.ID > next), b => Assert.Equal(MissionButton.MissionState.LOCKED, b.state));
        }

        [Fact]
        public void ContinueShowsTheMissionsDetailsAndTheBackKeyTheListAgain()
        {
            var chain = Chain(Ui.Home(game));
            var mission = chain.Get<MissionListingMenu>("missionListing").SelectedMissionButton;
            var details = chain.Get<MissionDetailsMenu>("missionDetails");

            Ui.Click(chain.transform.Find("ContinueButton"));
            Assert.True(Ui.Run(() => details.gameObject.activeSelf && !chain.Get<MissionListingMenu>("missionListing").gameObject.activeSelf));
            Assert.Equal(mission.Title, details.Get<TMP_Text>("title").text);
            Assert.Equal(AccountManager.Current.teams[GameConstants.PLAYER_TEAM_LOADOUTS.TEAM_1].Count, details.GetComponentsInChildren<CharacterButton>().Length);

            Ui.Back();
            Assert.True(Ui.Run(() => !details.gameObject.activeSelf && chain.Get<MissionListingMenu>("missionListing").gameObject.activeSelf));
            Assert.IsType<MainMenu>(UIManager.MenuManager.ActiveMenuBehaviour);
        }

        [Fact]
        public void ADifficultyThePlayerHasNotEarnedRefusesTheClick()
        {
            var chain = Chain(Ui.Home(game));
            var extreme = chain.GetComponentsInChildren<DifficultyTab>().First(t => t.Difficulty == GameConstants.DifficultySetting.EXTREME);
            Assert.False(AccountManager.Current.PreviousMissionChainDifficultyCompleted(GameConstants.DifficultySetting.EXTREME, chain.GameData.ID));
            Assert.False(extreme.Activated);
            Assert.True(extreme.Get<GameObject>("lockObj").activeSelf);

            Ui.Click(extreme.Button);
            Assert.False(extreme.Selected);
            Assert.Equal(GameConstants.DifficultySetting.EASY, AccountManager.Current.CurrentDifficulty);
        }
    }
}
