using System;
using System.IO;
using DalleNia;
using DalleNia.Server;
using DalleNia.Shared;
using RentaLia.Client.Auth2;
using RentaLia.Server.Commands.Shared;
using RSG;
using UnityEngine;
using Xunit;

namespace Game.Tests.Server
{
    public class GameServerTests : ServerClient
    {
        public GameServerTests(ServerProcess server) : base(server)
        {
        }

        [Fact]
        public void TheQueueSendsABatchAndResolvesItsPromisesFromTheServersAnswer()
        {
            var first = AccountManager.CommandQueue.Execute(new UpdatePlayerNameCommand("Ada"));
            var second = AccountManager.CommandQueue.Execute(new UpdatePlayerNameCommand("Bea"), true);

            Settle(first.Promise);
            Settle(second.Promise);
            Assert.Equal("Bea", Record().name);
        }

        [Fact]
        public void ACommandTheServerRefusesIsRolledBackByReloadingTheRecord()
        {
            AccountManager.Current.currencies[Currency.Dynore] = GameConstants.REFILL_ARENA_CARDS_COST;
            var refill = AccountManager.CommandQueue.Execute(new RefillArenaCards(PlayerTime.Now), true);
            Assert.Equal(ValidationCodes.SUCCESS, refill.ValidationCode);
            Assert.Equal(GameConstants.MAX_ARENA_CARDS, AccountManager.Current.currencies[Currency.ArenaCards]);

            Rejected(refill.Promise);
            Assert.True(PlayerLoop.RunUntil(() => AccountManager.Current.currencies[Currency.ArenaCards] == 0, 20));
            Assert.Equal(0, AccountManager.Current.currencies[Currency.Dynore]);
        }

        [Fact]
        public void NewMailTheServerHoldsReachesTheMailbox()
        {
            Directory.CreateDirectory(Path.Combine(server.Data, "mail"));
            File.WriteAllText(Path.Combine(server.Data, "mail", AccountManager.UserBBBID + ".json"),
                "[{\"id\": 7, \"title\": \"Welcome\", \"content\": {\"Text\": \"Hello\", \"Items\": [], \"Collected\": false}}]");

            Settle(AccountManager.CommandQueue.Execute(new GetMailboxCommand(AccountManager.Current.mailbox.mailMessages, PlayerTime.Now), true).Promise);

            var mail = Assert.Single(AccountManager.Current.mailbox.mailMessages);
            Assert.Equal(7ul, mail.ID);
            Assert.Equal("Welcome", mail.Title);
            Assert.Equal(7ul, Assert.Single(Record().mailbox.mailMessages).ID);
        }

        [Fact]
        public void AnImmediateCommandReturnsTheServersResponse()
        {
            Settle(AccountManager.CommandQueue.Execute(new UpdatePlayerNameCommand("Cyd"), true).Promise);

            var board = Settle(AccountManager.CommandQueue.Execute(new GetLeaderboardCommand()).Promise);

            Assert.Contains(board.topPlayers, p => p.name == "Cyd");
        }

        [Fact]
        public void ATokenTheSignInServiceNoLongerHonoursIsRefused()
        {
            Assert.True(AuthClientPlugin.Instance.Logout());

            Exception error = Run((ok, fail) => AccountManager.Server.GetWithAuthRetry("/player/" + AccountManager.UserBBBID).Then(r => ok()).Catch(fail));

            Assert.Equal(AuthClientPlugin.AuthClientError.AC_ERROR_SILENT_LOGIN_FAILED, Assert.IsType<AuthException>(error).ErrorCode);
        }

        [Fact]
        public void WhenTheServerStopsPartWayTheRestOfTheBatchIsRejected()
        {
            var first = AccountManager.CommandQueue.Execute(new UpdatePlayerNameCommand("Kim"));
            AccountManager.Current.currencies[Currency.Dynore] = GameConstants.REFILL_ARENA_CARDS_COST;
            var refill = AccountManager.CommandQueue.Execute(new RefillArenaCards(PlayerTime.Now));
            var last = AccountManager.CommandQueue.Execute(new UpdatePlayerNameCommand("Max"), true);

            Settle(first.Promise);
            Rejected(refill.Promise);
            Rejected(last.Promise);
            // the refused command restarts the game still starting up (ResetHelper), which ends the requests under way
            Assert.Equal("Kim", PlayerConfig.create(File.ReadAllText(Path.Combine(server.Data, "players", AccountManager.UserBBBID + ".json"))).name);
        }
    }
}
