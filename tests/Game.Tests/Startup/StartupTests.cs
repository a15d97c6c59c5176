using System.IO;
using DalleNia;
using DalleNia.Shared;
using DalleNia.UI;
using DalleNia.UI.Menus.States;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests.Startup
{
    [Collection("Game")]
    public class StartupTests
    {
        readonly GameStart game;

        public StartupTests(GameStart game) { this.game = game; }

        [Fact]
        public void TheProgramStartsToTheMainMenuWithThePlayerRecordTheServerHolds()
        {
            Assert.True(game.started, game.Log);
            Assert.IsType<MainMenuState>(UIManager.MenuManager.ActiveMenuState);
            var record = PlayerConfig.create(File.ReadAllText(Path.Combine(game.host.root, "server", "players", AccountManager.UserBBBID + ".json")));
            Assert.Equal(record.playerID, AccountManager.Current.playerID);
            Assert.Equal(record.level, AccountManager.Current.level);
            Assert.Equal(record.currencies[Currency.Gold], AccountManager.Current.currencies[Currency.Gold]);
        }
    }
}
