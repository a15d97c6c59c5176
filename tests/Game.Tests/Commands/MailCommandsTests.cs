using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalleNia;
using DalleNia.Server;
using DalleNia.Shared;
using Game.Tests.Server;
using Xunit;

namespace Game.Tests.Commands
{
    // The inbox's commands on mail the server held for the player, brought by GetMailboxCommand (as the game's start
    // and its mail check send it), each executed as InboxPopup executes it.
    public class MailCommandsTests : ServerClient
    {
        public MailCommandsTests(ServerProcess server) : base(server, true)
        {
            int dynore = DalleNia.StaticData.Instance.allRewards.rewards.First(r => r.gameData.IsDynore()).gameData.ID;
            Directory.CreateDirectory(Path.Combine(server.Data, "mail"));
            File.WriteAllText(Path.Combine(server.Data, "mail", AccountManager.UserBBBID + ".json"),
                "[{\"id\": 7, \"title\": \"Gift\", \"content\": {\"Text\": \"Dynore\", \"Items\": [{\"rewardId\": " + dynore + ", \"stack\": 10}], \"Collected\": false}}]");
            Done(AccountManager.CommandQueue.Execute(new GetMailboxCommand(Player.mailbox.mailMessages, PlayerTime.Now), true));
        }

        static List<DalleNiaMail> Selected { get { return new List<DalleNiaMail> { Player.mailbox.mailMessages.Single() }; } }

        [Fact]
        public void CollectMailGivesTheAttachments()
        {
            Done(AccountManager.CommandQueue.Execute(new CollectMailCommand(Selected, PlayerTime.Now)));

            Assert.True(Same(p => p.mailbox.mailMessages.Single().Content.Collected));
            Assert.Equal(10, Same(p => p.currencies[Currency.Dynore]));
        }

        [Fact]
        public void DeleteMailRemovesItCollectingItsAttachments()
        {
            Done(AccountManager.CommandQueue.Execute(new DeleteMailCommand(Selected, PlayerTime.Now)));

            Assert.Empty(Same(p => p.mailbox.mailMessages));
            Assert.Equal(10, Same(p => p.currencies[Currency.Dynore]));
        }

        // Rules.

        [Fact]
        public void AMailsAttachmentsAreGivenOnce()
        {
            Done(AccountManager.CommandQueue.Execute(new CollectMailCommand(Selected, PlayerTime.Now)));

            Done(AccountManager.CommandQueue.Execute(new DeleteMailCommand(Selected, PlayerTime.Now)));

            Assert.Equal(10, Same(p => p.currencies[Currency.Dynore]));
        }
    }
}
