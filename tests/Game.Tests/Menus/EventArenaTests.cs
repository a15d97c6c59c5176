using System.IO;
using System.Linq;
using DalleNia;
using DalleNia.Shared;
using DalleNia.UI;
using DalleNia.UI.Menus;
using DalleNia.UI.Popups;
using Game.Tests.Startup;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.Menus
{
    // The events menu and the arena menu, reached by their navigation tabs once the player's level unlocks them, with
    // the events and the arena that the server's schedules keep running; the arena's leaderboard and tier rewards.
    [Collection("Game")]
    public class EventArenaTests : MenuTest
    {
        public EventArenaTests(GameStart game, ITestOutputHelper output) : base(game, output) { }

        static void ClickTab(NavBarTab.TabId id)
        {
            Ui.Click(UIManager.Instance.navigationBar.GetTabs().OfType<NavBarTab>().First(t => t.id == id).Button);
        }

        [Fact]
        public void TheEventsTabListsTheRunningEventsAndEachEventsMissions()
        {
            Ui.LevelTo(game, GameConstants.EVENTS_TAB_UNLOCK);
            ClickTab(NavBarTab.TabId.EVENTS);
            var menu = Ui.Menu<EventMenu>();
            var tabs = menu.GetComponentsInChildren<EventMissionTab>();
            Assert.Equal(new[] { MissionChainData.MissionType.DAILY_MISSIONS, MissionChainData.MissionType.CHARACTER_EVENT }, tabs.Select(t => t.eventStatic.gameData.type));
            Assert.Equal(tabs[0].Title, menu.Get<TMP_Text>("eventTitleLabel").text);
            Assert.Equal("Daily missions are on now.", tabs[0].Get<TMP_Text>("descriptionLabel").text);

            var character = tabs[1];
            Ui.Click(character);
            Assert.Equal(character.Title, menu.Get<TMP_Text>("eventTitleLabel").text);
            var missions = menu.Get<EventMissionListingMenu>("missionListingMenu").GetComponentsInChildren<MissionButton>();
            Assert.Equal(character.eventStatic.gameData.missionStatics.Select(m => m.gameData.ID), missions.Select(m => m.GameData.ID));

            Ui.Click(menu.Get<UnityEngine.UI.Button>("continueButton"));
            Assert.True(menu.Get<GameObject>("backBtn").activeSelf);
            Assert.True(Ui.Run(() => menu.Get<EventTeamMenu>("teamMenu").gameObject.activeSelf));
            Ui.Back();
            Assert.False(menu.Get<GameObject>("backBtn").activeSelf);
            Assert.True(Ui.Run(() => !menu.Get<EventTeamMenu>("teamMenu").gameObject.activeSelf));
        }

        [Fact]
        public void TheArenaTabShowsTheArenaMissionsAndTheTeamForTheFirst()
        {
            Ui.LevelTo(game, GameConstants.ARENA_TAB_UNLOCK);
            Assert.True(Ui.Run(() => AccountManager.Current.arenaMissions.Count > 0), "the arena missions did not arrive");
            ClickTab(NavBarTab.TabId.ARENA);
            var menu = Ui.Menu<ArenaMenu>();
            var listing = menu.Get<ArenaMissionListingMenu>("missionListingMenu");
            Assert.Equal(AccountManager.Current.arenaMissions.Count, listing.GetComponentsInChildren<MissionButton>().Length);
            Assert.Equal((string)new LocalizedString("MENU_ARENA_TIER", AccountManager.Current.ArenaTier), menu.Get<TMP_Text>("tierHeaderText").text);

            Ui.Click(menu.Get<UnityEngine.UI.Button>("continueButton"));
            Assert.True(Ui.Run(() => menu.Get<ArenaTeamMenu>("teamMenu").gameObject.activeSelf));
            Assert.True(menu.Get<GameObject>("backButtonObj").activeSelf);
            Ui.Back();
            Assert.True(Ui.Run(() => listing.gameObject.activeSelf && !menu.Get<ArenaTeamMenu>("teamMenu").gameObject.activeSelf));
        }

        [Fact]
        public void TheArenasLeaderboardLoadsThePlayersFromTheServer()
        {
            Ui.LevelTo(game, GameConstants.ARENA_TAB_UNLOCK);
            ClickTab(NavBarTab.TabId.ARENA);
            var menu = Ui.Menu<ArenaMenu>();

            var leaderboard = Ui.Open<LeaderboardsPopup>(() => Ui.Click(menu.transform.Find("leaderboardButton")));
            Assert.True(Ui.Run(() => !leaderboard.Get<GameObject>("loadingObj").activeSelf), "the leaderboard did not load");
            Assert.True(leaderboard.Get<GameObject>("contentObj").activeSelf);
            var names = leaderboard.GetComponentsInChildren<LeaderboardPlayer>().Select(p => p.Get<TMP_Text>("nameText").text);
            Assert.Contains(AccountManager.Current.name, names);
            Ui.Close(leaderboard);

            var tiers = Ui.Open<TierRewardsPopup>(() => Ui.Click(menu.transform.Find("rewardsButton")));
            Assert.Equal(StaticData.Instance.allTierRewards.tierRewards.Count, tiers.GetComponentsInChildren<ArenaTierReward>().Length);
            Ui.Close(tiers);
        }
    }

    // An arena season's result, which the server's operator gives a player of the arena's level in the record
    // (arena_result): at the next start the ARENA tab opens the results popup, whose collect button gives the new tier's
    // rewards (Dynore, circuits and a crate's loot) and moves the player there: down to the lowest tier 0, which the arena
    // then shows and a restart keeps, and up again from it.
    [Collection("Own start")]
    public class ArenaSeasonTests
    {
        [Fact]
        public void TheSeasonsResultIsCollectedInItsPopupAndTheArenaOpensAtTheNewTier()
        {
            string id;
            JObject record;
            using (var first = new OwnStart())
            {
                first.host.Start();
                Assert.True(first.host.RunToMainMenu(60f), first.Log);
                id = AccountManager.UserBBBID;
                record = JObject.FromObject(Ui.Record(first.host));
            }
            record["level"] = GameConstants.ARENA_TAB_UNLOCK;
            record["arena_tier"] = 1;
            record["arena_result"] = 0.1;
            using (var start = StartFrom(id, record))
            {
                var daily = Ui.Popup<DailyRewardsPopup>();
                Ui.Click(daily.Get<UnityEngine.UI.Button>("collectBtn"));
                Ui.Close(daily);
                var results = Ui.Open<ArenaResultsPopup>(() => Ui.Click(Arena().Button));
                Assert.Equal("Tier 1", results.Get<TMP_Text>("currentTier").text);
                Assert.Equal("Tier 0", results.Get<TMP_Text>("newTier").text);
                var tier = StaticData.Instance.allTierRewards.Get(0).gameData;
                Ui.Click(results.transform.Find("collectBtn")); // tier 0's crate is no locked one: its loot is paid at once
                var before = PlayerConfig.create(record.ToString());
                PlayerConfig now = null;
                Assert.True(Ui.Run(() => (now = Ui.Record(start.host)).ArenaTier == 0 && AccountManager.Current.ArenaTier == 0), "the new tier did not come");
                Assert.Equal(0f, now.ArenaResult);
                Assert.True(now.currencies[Currency.Dynore] >= before.currencies[Currency.Dynore] + tier.dynoreAmount);
                Assert.True(now.currencies[Currency.Gold] >= before.currencies[Currency.Gold] + tier.circuitAmount);

                Ui.Ready();
                Ui.Click(Arena().Button);
                Assert.Equal("Tier 0", Ui.Menu<ArenaMenu>().Get<TMP_Text>("tierHeaderText").text);
                Assert.Empty(Ui.Popups);
                record = JObject.FromObject(now);
            }
            record["arena_result"] = 0.9; // the next season's
            using (var again = StartFrom(id, record))
            {
                var results = Ui.Open<ArenaResultsPopup>(() => Ui.Click(Arena().Button));
                Assert.Equal("Tier 0", results.Get<TMP_Text>("currentTier").text);
                Assert.Equal("Tier 1", results.Get<TMP_Text>("newTier").text);
                Ui.Click(results.transform.Find("collectBtn"));
                Ui.Loot();
                Ui.Menu<MainMenu>();
                Assert.True(Ui.Run(() => Ui.Record(again.host).ArenaTier == 1 && AccountManager.Current.ArenaTier == 1), "the new tier did not come");
                Ui.Ready();
                Ui.Click(Arena().Button);
                Assert.Equal("Tier 1", Ui.Menu<ArenaMenu>().Get<TMP_Text>("tierHeaderText").text);
            }
        }

        // The game started again on the server's record.
        static OwnStart StartFrom(string id, JObject record)
        {
            var start = new OwnStart();
            string file = Path.Combine(start.host.root, "server", "players", id + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, record.ToString());
            start.host.Start();
            Assert.True(start.host.RunToMainMenu(60f), start.Log);
            Ui.Wait(1.2f); // the main menu settles, as for Ui.Home (a day's reward comes a second after it opens)
            return start;
        }

        static NavBarTab Arena()
        {
            return UIManager.Instance.navigationBar.GetTabs().OfType<NavBarTab>().First(t => t.id == NavBarTab.TabId.ARENA);
        }
    }
}
