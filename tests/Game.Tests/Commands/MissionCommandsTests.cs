using System.Linq;
using DalleNia;
using DalleNia.Server;
using DalleNia.Shared;
using Game.Tests.Server;
using Xunit;

namespace Game.Tests.Commands
{
    // The story missions' and tutorials' commands, each executed as its caller executes it, after the game's start.
    public class MissionCommandsTests : ServerClient
    {
        public MissionCommandsTests(ServerProcess server) : base(server, true)
        {
        }

        static MissionChainData Chain { get { return DalleNia.StaticData.Instance.allMissionChains.missionchain[0].gameData; } }

        // TutorialData.SetCompleted, as the tutorial's last step calls it.
        [Fact]
        public void TutorialCompleteMarksTheTutorialDone()
        {
            var tutorial = DalleNia.StaticData.Instance.allTutorials.firstTutorial;

            Sent(tutorial.SetCompleted);

            Assert.Contains(tutorial.ID, Same(p => p.CompletedTutorials));
        }

        // MissionChainMenu.ChangeDifficulty to a harder difficulty not yet unlocked.
        [Fact]
        public void UnlockMissionChainDifficultyUnlocksTheChainAtThatDifficulty()
        {
            Done(AccountManager.CommandQueue.Execute(new UnlockMissionChainDifficulty((int)GameConstants.DifficultySetting.HARD, Chain.ID)));

            Assert.Equal(Chain.ID, Same(p => p.GetLastMissionChainUnlocked(GameConstants.DifficultySetting.HARD)));
        }

        // MissionChainMenu.LoadMission with the team the menus set up.
        [Fact]
        public void EnterMissionCountsADeploymentForEachCharacterOfTheTeam()
        {
            Player.ReloadPlayerTeam();

            Done(AccountManager.CommandQueue.Execute(new EnterMission()));

            Assert.All(Player.CurrentTeam.Units, u => Assert.Equal(1, Player.Characters[(UnitName)u].deploymentCount));
        }

        // PlayerConfig.MissionCompleted after a won story mission: the mission is done and its supply crate given.
        [Fact]
        public void LastCompletedStoryMissionRecordsTheMissionAndGivesItsCrate()
        {
            Player.CurrentMissionChain = Chain;
            Player.CurrentMission = Chain.missionStatics[0];

            Sent(Player.MissionCompleted);

            Assert.Equal(Chain.missionStatics[0].gameData.ID, Same(p => p.GetLastCompletedStoryMission(GameConstants.DifficultySetting.EASY)));
            Assert.NotEmpty(Same(p => p.rewards));
            Same(p => p.currencies);
        }

        // PlayerConfig.GetDailyMissions, as the event menu opens: none yet, so they are made.
        [Fact]
        public void GenerateDailyMissionsMakesTheDaysMissions()
        {
            var missions = Settle(Player.GetDailyMissions());

            Assert.Equal(GameConstants.NUM_DAILY_MISSIONS, missions.Count);
            Same(p => p.dailyMissions);
        }

        [Fact]
        public void GetDailyMissionsBringsTheServersDailyMissions()
        {
            Settle(Player.GetDailyMissions());
            var made = Player.dailyMissions.ToList();
            Player.dailyMissions.Clear();

            Done(AccountManager.CommandQueue.Execute(new GetDailyMissions(), true));

            Assert.Equal(made.Select(m => m.missionID), Player.dailyMissions.Select(m => m.missionID));
        }

        // Rules.

        [Fact]
        public void DailyMissionsAreNotMadeTwiceInADay()
        {
            Settle(Player.GetDailyMissions());

            // Built as GetDailyMissions builds it: the missions made since the daily schedule's last start.
            var daily = DalleNia.StaticData.Instance.allEventMissionChains.GetMissionChainStatic(MissionChainData.MissionType.DAILY_MISSIONS);
            var again = AccountManager.CommandQueue.Execute(new GenerateDailyMissionsCommand(PlayerTime.Now, Schedules.Instance.getSchedule(daily.gameData.ID).getPreviousStartTime()));

            Assert.Equal(ValidationCodes.CHEAT_FAILURE, again.ValidationCode);
        }

        // A story mission past the next one of its chain is not recorded.
        [Fact]
        public void AStoryMissionPastTheNextOneIsNotRecorded()
        {
            Player.CurrentMissionChain = Chain;
            Player.CurrentMission = Chain.missionStatics.Last();

            Player.MissionCompleted();

            Assert.Equal(-1, Same(p => p.GetLastCompletedStoryMission(GameConstants.DifficultySetting.EASY)));
        }

        [Fact]
        public void ReplayingADoneStoryMissionGivesNoCratePastTheDaysWoodenCrates()
        {
            Player.CurrentMissionChain = Chain;
            Player.CurrentMission = Chain.missionStatics[0];
            Sent(Player.MissionCompleted);
            Grant(p => p.numWoodenCrates = GameConstants.MAX_WOODEN_CRATES);
            var gold = Player.currencies[Currency.Gold];

            Sent(Player.MissionCompleted);

            Assert.Empty(Same(p => p.rewards));
            Assert.Equal(gold, Same(p => p.currencies[Currency.Gold]));
        }
    }
}
