using System;
using System.Collections.Generic;
using System.Linq;
using DalleNia;
using DalleNia.Events;
using DalleNia.Shared;
using DalleNia.UI;
using DalleNia.UI.Menus.States;
using Game.Tests.Menus;
using Game.Tests.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DalleNia.UI.Menus;
using DalleNia.UI.Popups;
using Object = UnityEngine.Object;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.Battle
{
    // The battle's other ways as the player goes them from the main menu: a lost battle and its drone.
    [Collection("Game")]
    public class BattlePathsTests : MenuTest
    {
        public BattlePathsTests(GameStart game, ITestOutputHelper output) : base(game, output) { }

        // The battle played to its end (the player's side as the player leaves it, or on autoplay): the drone that the
        // round's end shows.
        static DroneMenu Played(bool autoplay = false)
        {
            var gm = GameManager_Local.Instance;
            if (autoplay) gm.AutoPlayChange(true);
            bool ended = false;
            EventManager.EventDelegate<RoundEndingEvent> end = e => ended = true;
            EventManager.Instance.Subscribe(end);
            try { Assert.True(StoryBattle.Run(() => ended, 400f), "the round did not end"); }
            finally { EventManager.Instance.Unsubscribe(end); }
            return gm.WinningTeam == GameConstants.ENEMY_TEAM ? gm.lossMenu : gm.victoryMenu;
        }

        // The story's first mission, picked in the main menu's mission chain (replayed, if it was won before) and entered.
        static bool EnterFirstMission()
        {
            var chain = StoryBattle.Chain();
            Ui.Click(chain.GetComponentsInChildren<MissionButton>().First(b => b.GameData.ID == 0).Get<Button>("button"));
            return StoryBattle.Enter(chain);
        }

        static void Press(DroneMenu drone, string button)
        {
            Assert.True(drone.gameObject.activeInHierarchy, drone.name + " is not shown");
            Ui.Click(drone.transform.Find(button).GetComponent<Button>());
        }

        static bool InMenus()
        {
            return StoryBattle.Run(() => GameManager_Local.Instance == null && !UIManager.Instance.Transitioning && UIManager.MenuManager.ActiveMenuState != null, 60f);
        }

        // The story's next mission, the player idle against the enemy's cards: the enemy wins, the loss drone shows,
        // Retry loads the same mission again; lost again, Exit goes back to the menus; the mission is not completed.
        [Fact]
        public void ALostBattlesDroneRetriesTheMissionOrExitsToTheMenus()
        {
            int completed = AccountManager.Current.GetLastCompletedStoryMission(GameConstants.DifficultySetting.EASY);
            Assert.True(StoryBattle.Enter(), game.Log);
            var mission = AccountManager.Current.CurrentMission;
            var first = GameManager_Local.Instance;

            var drone = Played();
            Assert.Equal(GameConstants.ENEMY_TEAM, first.WinningTeam);
            Assert.Same(first.lossMenu, drone);
            Assert.Equal("Defeat", drone.Get<TMP_Text>("titleLabel").text);
            Press(drone, "RetryButton");
            Assert.True(StoryBattle.Run(() => GameManager_Local.Instance != null && GameManager_Local.Instance != first && GameManager_Local.Instance.GetCurrentGameState() != null && !UIManager.Instance.Transitioning, 60f), "the mission did not load again");
            Assert.Same(mission, AccountManager.Current.CurrentMission);

            drone = Played();
            Assert.Same(GameManager_Local.Instance.lossMenu, drone);
            Press(drone, "ExitButton");
            Assert.True(InMenus(), "the menus did not open");
            Assert.Equal(completed, AccountManager.Current.GetLastCompletedStoryMission(GameConstants.DifficultySetting.EASY));
            Assert.Equal(completed, Ui.Record(game).GetLastCompletedStoryMission(GameConstants.DifficultySetting.EASY));
        }

        // The story's next mission paused by the HUD's pause button: the battle stands still under the pause popup until
        // its resume; paused again, the popup's quit goes back to the main menu, the game's time running again and the
        // mission not completed.
        [Fact]
        public void ThePauseButtonHoldsTheBattleUntilResumedAndItsQuitGoesBackToTheMainMenu()
        {
            int completed = AccountManager.Current.GetLastCompletedStoryMission(GameConstants.DifficultySetting.EASY);
            Assert.True(StoryBattle.Enter(), game.Log);
            var gm = GameManager_Local.Instance;
            Assert.True(StoryBattle.Run(() => gm.GetCurrentGameState().time > 0, 30f), "the battle did not start");

            var popup = StoryBattle.Pause();
            int time = gm.GetCurrentGameState().time;
            StoryBattle.Run(() => false, 3f);
            Assert.Equal(time, gm.GetCurrentGameState().time);
            Ui.Click(popup.transform.Find("Layout/ResumeButton"));
            Assert.True(Ui.Closed(popup), "the pause popup stays open");
            Assert.True(StoryBattle.Run(() => gm.GetCurrentGameState().time > time, 5f), "the battle did not resume");

            popup = StoryBattle.Pause();
            Ui.Click(popup.transform.Find("Layout/QuitButton"));
            Assert.True(StoryBattle.Run(() => GameManager_Local.Instance == null && UIManager.MenuManager.ActiveMenuState is MainMenuState && !UIManager.Instance.Transitioning, 60f), "the main menu did not open");
            Assert.True(Ui.Closed(popup), "the pause popup stays open");
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(completed, AccountManager.Current.GetLastCompletedStoryMission(GameConstants.DifficultySetting.EASY));
        }

        // A won story mission grants its crate (the first time a supply crate, then a wooden one); the victory drone's Exit loads the loot scene, where the crate opens at
        // the player's tap and deals a card for each of its rewards, the same that the server's record of the player
        // got; a card's details button shows its reward's details, which its tap closes; each card is collected with a
        // tap, and the summary's continue goes back to the menus.
        [Fact]
        public void AWonMissionsCrateOpensInTheLootSceneWithTheRewardsOnThePlayersRecord()
        {
            Assert.True(EnterFirstMission(), game.Log);
            var drone = Played(autoplay: true);
            Assert.Equal(GameConstants.PLAYER_TEAM, GameManager_Local.Instance.WinningTeam);
            Assert.Equal("Victory", drone.Get<TMP_Text>("titleLabel").text);
            var granted = AccountManager.Current.rewards.ToDictionary(r => r.Key, r => r.Value.totalRewards());
            Assert.NotEmpty(granted);
            Assert.True(Ui.Run(() => Ui.Record(game).rewards.Select(r => (r.Key, r.Value.totalRewards())).SequenceEqual(granted.Select(r => (r.Key, r.Value)))),
                "the crate did not reach the server's record");

            Press(drone, "ExitButton");
            LootMenu loot = null;
            Assert.True(StoryBattle.Run(() => (loot = Object.FindObjectOfType<LootMenu>()) != null && !UIManager.Instance.Transitioning, 60f), "the loot scene did not load");
            var crate = Object.FindObjectOfType<Crate>();
            Assert.Equal(Crate.State.IDLE, crate.state);
            Assert.True(loot.CrateGroup.activeInHierarchy);
            Ui.Click(loot.CrateGroup.GetComponentInChildren<Button>());
            Assert.Equal(Crate.State.OPEN, crate.state);
            var cards = Object.FindObjectsOfType<Reward>();
            Assert.Equal(granted, cards.ToDictionary(c => c.rewardID, c => c.amount + c.bonusAmount));
            Assert.All(cards, c => Assert.Equal(c.rewardData.viewData.icon.texture, c.lootCardPlane.material.GetTexture("_MainTex")));

            Assert.True(StoryBattle.Run(() => cards.All(c => c.IntroComplete), 10f), "the cards were not dealt");
            Ui.Ready();
            Ui.Click(cards[0].transform.Find("CardCanvas/DetailsButton"));
            var details = Ui.Popup<LootDetailsPopup>();
            Assert.Same(cards[0].rewardData, details.State.reward);
            Assert.StartsWith(cards[0].amount.ToString(), details.Get<TMP_Text>("descriptionText").text);
            Assert.False(cards[0].Collected);
            Assert.True(Ui.Run(() => !cards[0].Get<bool>("detailsOpening")));
            foreach (var card in cards) Ui.Tap(card);
            Assert.All(cards, c => Assert.True(c.Collected));
            Assert.True(Ui.Closed(details), "the details stay open");
            Assert.True(StoryBattle.Run(() => loot.SummaryGroup.activeInHierarchy, 5f), "no summary");
            Ui.Click(loot.SummaryGroup.GetComponentInChildren<Button>());
            Assert.True(InMenus(), "the menus did not open");
        }

        // The character event's first mission, from the events tab: entering it uses one of the day's attempts; the won
        // battle scores the mission's points on the event and, past the event's milestones, names the last one's crate
        // to collect, on the server's record; the drone's Exit goes back to the events menu.
        [Fact]
        public void AnEventMissionFromTheEventsMenuUsesAnAttemptAndItsWinScoresTheEventsPoints()
        {
            Ui.LevelTo(game, GameConstants.EVENTS_TAB_UNLOCK);
            Ui.Click(UIManager.Instance.navigationBar.GetTabs().OfType<NavBarTab>().First(t => t.id == NavBarTab.TabId.EVENTS).Button);
            var menu = Ui.Menu<EventMenu>();
            var tab = menu.GetComponentsInChildren<EventMissionTab>().First(t => t.eventStatic.gameData.type == MissionChainData.MissionType.CHARACTER_EVENT);
            var chain = tab.eventStatic.gameData;
            Ui.Click(tab);
            var before = Ui.Record(game).eventMissionInfo[chain.ID];
            var mission = menu.Get<EventMissionListingMenu>("missionListingMenu").SelectedMission;
            Assert.Equal(Math.Min(before.lastMissionCompletd + 1, chain.missionStatics.Length - 1), mission.GameData.ID);
            Assert.Equal(MissionButton.MissionState.UNLOCKED, mission.state);
            Ui.Click(menu.Get<Button>("continueButton"));
            Ui.Click(menu.Get<Button>("continueButton"));
            Assert.True(StoryBattle.Run(() => GameManager_Local.Instance != null && GameManager_Local.Instance.GetCurrentGameState() != null && !UIManager.Instance.Transitioning, 60f), "the event's battle did not load");
            Assert.Same(chain, AccountManager.Current.CurrentMissionChain);
            Assert.Equal(before.attemptsRemaining - 1, AccountManager.Current.eventMissionInfo[chain.ID].attemptsRemaining);

            var drone = Played(autoplay: true);
            Assert.Equal(GameConstants.PLAYER_TEAM, GameManager_Local.Instance.WinningTeam);
            int points = before.points + GameConstants.GetCharacterEventPoints(mission.GameData.ID);
            Assert.True(Ui.Run(() => Ui.Record(game).eventMissionInfo[chain.ID].points == points), "the event's points did not reach the server");
            var after = Ui.Record(game).eventMissionInfo[chain.ID];
            Assert.Equal(before.attemptsRemaining - 1, after.attemptsRemaining);
            Assert.Equal(Math.Max(before.lastMissionCompletd, mission.GameData.ID), after.lastMissionCompletd);
            var milestone = chain.rewards.Last();
            Assert.Equal(milestone.Key, after.lastPointThresholdReached);
            Assert.Equal(milestone.Value.Last().ID, after.lootSetId);

            Press(drone, "ExitButton");
            Assert.True(InMenus(), "the menus did not open");
            Ui.Menu<EventMenu>();
        }

        // The arena's next mission from the arena tab: the team, then EnterArenaBattle (an arena card played) brings the
        // server's opponents; the first one fought on an arena level, each side a base with its defenses and the cards
        // of its team (the opponent's from the server's loadout); the round's result and score reach the server's
        // record of the arena missions and its current and best score, which the leaderboard shows, and the drone's Exit
        // goes back to the arena menu, whose reset then starts a new streak.
        [Fact]
        public void AnArenaBattleAgainstTheServersOpponentReachesTheArenaRecord()
        {
            Ui.LevelTo(game, GameConstants.ARENA_TAB_UNLOCK);
            Assert.True(Ui.Run(() => AccountManager.Current.arenaMissions.Count > 0), "the arena missions did not arrive");
            Ui.Click(UIManager.Instance.navigationBar.GetTabs().OfType<NavBarTab>().First(t => t.id == NavBarTab.TabId.ARENA).Button);
            var menu = Ui.Menu<ArenaMenu>();
            float cards = AccountManager.Current.currencies[Currency.ArenaCards];
            int score = AccountManager.Current.CurrentArenaScore;
            var next = menu.Get<Button>("continueButton");
            Ui.Click(next);
            Assert.True(Ui.Run(() => menu.Get<ArenaTeamMenu>("teamMenu").gameObject.activeSelf));
            Ui.Click(next);
            var opponents = menu.Get<ArenaOpponentMenu>("opponentMenu");
            Assert.True(Ui.Run(() => opponents.gameObject.activeSelf && opponents.SelectedOpponent != null), "no opponents");
            int index = AccountManager.Current.ArenaMissionIndex;
            Assert.Equal(cards - GameConstants.ARENA_PLAY_COST, AccountManager.Current.currencies[Currency.ArenaCards]);
            Ui.Click(opponents.SelectedOpponent);
            var opponent = opponents.SelectedOpponent.OpponentData;
            Assert.Equal(Ui.Record(game).name, opponent.Name); // the only other player the server has is the player
            Ui.Click(next);
            Assert.True(StoryBattle.Run(() => GameManager_Local.Instance != null && GameManager_Local.Instance.GetCurrentGameState() != null && !UIManager.Instance.Transitioning, 60f), "the arena battle did not load");

            var gm = GameManager_Local.Instance;
            var state = gm.GetCurrentGameState();
            Assert.True(state.ArenaMode());
            Assert.NotEmpty(gm.currentLoadout.opponent.waves[0].enemyDeck);
            Assert.Equal(opponent.team.SelectMany(l => l.Cards).Select(c => c.Id), gm.currentLoadout.opponent.waves[0].enemyDeck);
            Assert.All(state.players, p => Assert.True(p.EssentialUnit.unitDataId == 28000 && p.EssentialUnit.SegmentedHealth));
            Assert.All(state.players, p => Assert.Equal(LeaderBonusId.NONE, p.leaderBonusId)); // no leader of the activation level yet
            Assert.DoesNotContain(state.units.Values, u => u.unitDataId == (int)UnitName.CAPTAIN);

            var played = new List<int>();
            gm.playerSlots[GameConstants.ENEMY_TEAM].OnUseAbility += (team, card, at) => played.Add(card.ID);
            var drone = Played(autoplay: true);
            Assert.NotEmpty(played);
            Assert.All(played, id => Assert.Contains((AbilityId)id, gm.currentLoadout.opponent.waves[0].enemyDeck));
            int result = gm.WinningTeam;
            Press(drone, "ExitButton");
            var mission = AccountManager.Current.GetArenaMission(index);
            Assert.Equal(result, mission.result);
            Assert.True(InMenus(), "the menus did not open");
            Ui.Menu<ArenaMenu>();
            Assert.True(Ui.Run(() => Ui.Record(game).arenaMissions[index].result == result), "the result did not reach the server");
            Assert.Equal(mission.score, Ui.Record(game).arenaMissions[index].score);
            Assert.Equal(score + mission.score, AccountManager.Current.CurrentArenaScore);
            Assert.Equal(AccountManager.Current.CurrentArenaScore, Ui.Record(game).CurrentArenaScore);
            Assert.Equal(AccountManager.Current.BestArenaScore, Ui.Record(game).BestArenaScore);

            // The leaderboard shows the player's best score as the server keeps it.
            menu = Ui.Menu<ArenaMenu>();
            var leaderboard = Ui.Open<LeaderboardsPopup>(() => Ui.Click(menu.transform.Find("leaderboardButton")));
            Assert.True(Ui.Run(() => !leaderboard.Get<GameObject>("loadingObj").activeSelf), "the leaderboard did not load");
            var entry = leaderboard.GetComponentsInChildren<LeaderboardPlayer>().Single(p => p.Get<TMP_Text>("nameText").text == AccountManager.Current.name);
            Assert.Equal(Ui.Record(game).BestArenaScore.ToString(), entry.Get<TMP_Text>("scoreText").text);
            Ui.Close(leaderboard);

            // The arena's one mission played, the menu offers a new streak in place of the next battle: its reset starts
            // it, the missions to play again and the score from nothing, on the server's record too.
            var reset = menu.Get<Button>("resetButton");
            Assert.True(reset.gameObject.activeSelf);
            Assert.False(menu.Get<Button>("continueButton").gameObject.activeSelf);
            Ui.Click(reset);
            Assert.True(Ui.Run(() => menu.Get<Button>("continueButton").gameObject.activeSelf && !reset.gameObject.activeSelf), "no new streak");
            Assert.True(Ui.Run(() => Ui.Record(game).arenaMissions.All(m => m.result == -1)), "the missions were not reset on the server");
            Assert.Equal(0, Ui.Record(game).CurrentArenaScore);
        }
    }
}
