using System;
using DalleNia;
using DalleNia.Server;
using DalleNia.Shared;
using Game.Tests.Server;
using RentaLia.Client.Commands;
using Xunit;

namespace Game.Tests.Commands
{
    // The commands of the game's start (AccountManager.sendStartupCommands) and the external states'.
    public class LoginCommandsTests : ServerClient
    {
        public LoginCommandsTests(ServerProcess server) : base(server, true)
        {
        }

        [Fact]
        public void PlayerLoginStartsTheDayWithItsGoalsAndArenaCards()
        {
            Assert.Equal(1, Same(p => p.playerLogin.numDays));
            Assert.False(Player.playerLogin.rewardCollected);
            Assert.Equal(GameConstants.MAX_ARENA_CARDS, Same(p => p.currencies[Currency.ArenaCards]));
            Assert.Equal(DalleNia.StaticData.Instance.allAchievements.achievements.Count, Same(p => p.Achievements).Count);
        }

        // Nothing in the game executes it; ExternalStateProcessor keeps the time it last received states.
        [Fact]
        public void RetrieveExternalStatesIsAcceptedByTheServer()
        {
            Done(AccountManager.CommandQueue.Execute(new RetrieveExternalStatesCommand(DateTime.UtcNow), true));
        }

        // Rules.

        [Fact]
        public void ALaterLoginTheSameDayRefillsNothing()
        {
            Grant(p => p.currencies[Currency.ArenaCards] = 0);

            Done(AccountManager.CommandQueue.Execute(new PlayerLoginCommand(), true));

            Assert.Equal(0, Same(p => p.currencies[Currency.ArenaCards]));
            Assert.Equal(1, Player.playerLogin.numDays);
        }
    }
}
