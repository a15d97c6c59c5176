using System;
using System.Linq;
using DalleNia;
using DalleNia.Server;
using DalleNia.Shared;
using Game.Tests.Server;
using RentaLia.Client.Commands;
using Xunit;

namespace Game.Tests.Commands
{
    // The event menu's commands, each executed as its caller executes it, after the game's start (whose UpdateEvents
    // added the events of the active schedules).
    public class EventCommandsTests : ServerClient
    {
        const int Event = 1;

        public EventCommandsTests(ServerProcess server) : base(server, true)
        {
        }

        static EventMissionChainData Chain { get { return DalleNia.StaticData.Instance.allEventMissionChains.GetMissionChainData(Event); } }

        // EventMenu.OnClick_BattleButton on the event's first mission.
        static ExecutionResult Enter() { return AccountManager.CommandQueue.Execute(new EnterEventMission(PlayerTime.Now, Event, Chain.missionStatics[0].gameData.ID)); }

        [Fact]
        public void AddEventMissionAddsEachScheduledEventAtTheStart()
        {
            Assert.Equal(new[] { 0, 1, 2 }, Same(p => p.eventMissionInfo.Keys.OrderBy(k => k)));
            Assert.Equal(GameConstants.MAX_DAILY_EVENT_ATTEMPTS, Player.eventMissionInfo[Event].attemptsRemaining);
        }

        // PlayerConfig.RemoveInactiveEvents, as UpdateEvents calls it, once an event has ended.
        [Fact]
        public void RemoveEventMissionRemovesAnEndedEvent()
        {
            Grant(p => p.eventMissionInfo[Event] = new EventInfoData(Event, MissionChainData.MissionType.CHARACTER_EVENT, DateTime.UtcNow.AddDays(-1)));

            Sent(Player.RemoveInactiveEvents);

            Assert.False(Same(p => p.eventMissionInfo.ContainsKey(Event)));
        }

        [Fact]
        public void EnterEventMissionUsesAnAttempt()
        {
            Done(Enter());

            Assert.Equal(GameConstants.MAX_DAILY_EVENT_ATTEMPTS - 1, Same(p => p.eventMissionInfo[Event].attemptsRemaining));
        }

        // EventMenu.RefillAttempts, confirmed.
        [Fact]
        public void RefillEventAttemptsRefillsForDynore()
        {
            Done(Enter());
            Grant(p => p.currencies[Currency.Dynore] = GameConstants.REFILL_EVENT_ATTEMPTS);

            Done(AccountManager.CommandQueue.Execute(new RefillEventAttempts(PlayerTime.Now, Event)));

            Assert.Equal(GameConstants.MAX_DAILY_EVENT_ATTEMPTS, Same(p => p.eventMissionInfo[Event].attemptsRemaining));
            Assert.Equal(0, Same(p => p.currencies[Currency.Dynore]));
        }

        // EventMenu.OnClick_OpenCrate with the keys the locked crate needs.
        [Fact]
        public void OpenLockedCrateSpendsTheKeysAndGivesTheCrate()
        {
            int keys = DalleNia.StaticData.Instance.allCrates.Get(GameConstants.lockedCrates[0]).NumKeysRequired;
            Grant(p => p.currencies[Currency.Key] = keys);

            Done(AccountManager.CommandQueue.Execute(new OpenLockedCrateCommand(PlayerTime.Now)));

            Assert.Equal(1, Same(p => p.lockedCrateIndex));
            Assert.NotEmpty(Same(p => p.rewards));
            Same(p => p.currencies);
        }

        // PlayerConfig.MissionCompleted after a won event mission.
        [Fact]
        public void LastCompletedEventMissionRecordsTheEventsMission()
        {
            Player.CurrentMissionChain = Chain;
            Player.CurrentMission = Chain.missionStatics[0];

            Sent(Player.MissionCompleted);

            Assert.Equal(Chain.missionStatics[0].gameData.ID, Same(p => p.eventMissionInfo[Event]).lastMissionCompletd);
        }

        // EventRewardPopup.OnClicked_Collect for the crate of a reached milestone, a character chosen.
        [Fact]
        public void CollectCharacterEventRewardGivesTheMilestonesCrateOnce()
        {
            var crate = Chain.rewards.First().Value.First();
            Grant(p => p.eventMissionInfo[Event] = new EventInfoData(Event, GameConstants.MAX_DAILY_EVENT_ATTEMPTS, 0, -1, MissionChainData.MissionType.CHARACTER_EVENT, null, crate.ID, true, p.eventMissionInfo[Event].endDate));

            Done(AccountManager.CommandQueue.Execute(new CollectCharacterEventReward(PlayerTime.Now, Event, crate.ID, UnitName.TRICERACHOPS_A1)));

            Assert.False(Same(p => p.eventMissionInfo[Event]).rewardsToCollect);
            Assert.NotEmpty(Same(p => p.rewards));
            Same(p => p.Characters);
            Assert.Equal(ValidationCodes.EVENT_REWARD_MISMATCH, AccountManager.CommandQueue.Execute(new CollectCharacterEventReward(PlayerTime.Now, Event, crate.ID, UnitName.TRICERACHOPS_A1)).ValidationCode);
        }

        // Rules.

        [Fact]
        public void AnEventWithoutAttemptsCannotBeEntered()
        {
            Grant(p => p.eventMissionInfo[Event].UpdateAttemptRemaining(-GameConstants.MAX_DAILY_EVENT_ATTEMPTS));

            Assert.Equal(ValidationCodes.INSUFFICIENT_CURRENCY, Enter().ValidationCode);
            Assert.Equal(0, Same(p => p.eventMissionInfo[Event].attemptsRemaining));
        }

        [Fact]
        public void ALockedCrateWithoutItsKeysStaysShut()
        {
            var result = AccountManager.CommandQueue.Execute(new OpenLockedCrateCommand(PlayerTime.Now));

            Assert.Equal(ValidationCodes.INSUFFICIENT_CURRENCY, result.ValidationCode);
            Assert.Equal(0, Same(p => p.lockedCrateIndex));
        }

        [Fact]
        public void AnEventTheDataLacksIsNotAdded()
        {
            var result = AccountManager.CommandQueue.Execute(new AddEventMission(PlayerTime.Now, 99, DateTime.UtcNow.AddDays(1)));

            Assert.Equal(ValidationCodes.INVALID_EVENT_MISSION_ID, result.ValidationCode);
            Assert.False(Same(p => p.eventMissionInfo.ContainsKey(99)));
        }
    }
}
