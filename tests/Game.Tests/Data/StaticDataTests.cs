using System;
using System.Linq;
using DalleNia;
using DalleNia.UI.Menus;
using DalleNia.UI.Menus.States;
using DalleNia.UI.Popups;
using DalleNia.UI.Popups.States;
using Xunit;

namespace Game.Tests.Data
{
    // The game's tables as Startup loads them from the shipped DLC: StaticData, then ClientData.
    public class StaticDataTests : IDisposable
    {
        readonly ShippedDlc dlc = new ShippedDlc();

        public void Dispose() { dlc.Dispose(); }

        static void LoadAsStartup()
        {
            ShippedDlc.Run(promise => DalleNia.StaticData.PerformLoad(new StaticDataRef { guid = "static-data" }, promise));
            ShippedDlc.Run(promise => ClientData.PerformLoad(new ClientDataRef { guid = "client-data" }, promise));
        }

        [Fact]
        public void TheTablesAnswerLookupsByIdAndTheCratesByType()
        {
            LoadAsStartup();
            var data = DalleNia.StaticData.Instance;

            var unit = data.allUnits.units.Last();
            Assert.Same(unit, data.unit(unit.gameData.ID));
            var ability = data.allAbilities.abilities.Last();
            Assert.Same(ability, data.ability(ability.gameData.ID));
            var bonus = data.allLeaderBonuses.leaderBonuses.Last();
            Assert.Same(bonus, data.leaderBonus(bonus.gameData.ID));
            var chain = data.allMissionChains.missionchain.Last();
            Assert.Same(chain, data.mission(chain.gameData.ID));
            var eventChain = data.allEventMissionChains.missionchain.Last();
            Assert.Same(eventChain, data.eventMission(eventChain.gameData.ID));
            var reward = data.allRewards.rewards.Last();
            Assert.Same(reward, data.reward(reward.gameData.ID));
            Assert.Equal(CrateType.EPIC, data.crate(CrateType.EPIC).Type);
            Assert.Null(data.unit(-1));
        }

        [Fact]
        public void MenusAndPopupsAreFoundByTheirStateTypeOrNameAndLoadTheirPrefabs()
        {
            LoadAsStartup();
            var client = ClientData.Instance;

            var menu = client.menus.GetMenuByType(typeof(StoreMenuState));
            Assert.Same(menu, client.menus.GetMenuByName("store_menu"));
            Assert.NotNull(ShippedDlc.Load(menu).GetComponent<StoreMenu>());
            var popup = client.popups.GetPopupByType(typeof(NotificationPopupState));
            Assert.Same(popup, client.popups.GetPopupByName("notification_popup"));
            Assert.NotNull(ShippedDlc.Load(popup).GetComponent<NotificationPopup>());
            Assert.Null(client.menus.GetMenuByType(typeof(MenuState)));
            Assert.Null(client.popups.GetPopupByName("no_such_popup"));
            Assert.Equal(CardDisplayData.FrameType.SPELL, client.cardDisplay.GetCardDisplay(CardDisplayData.FrameType.SPELL).frameType);
        }

        [Fact]
        public void ARefTheDlcLacksLoadsNoTableAndStillEndsTheStep()
        {
            LoadAsStartup();

            ShippedDlc.Run(promise => DalleNia.StaticData.PerformLoad(new StaticDataRef { guid = "no-such-asset" }, promise));
            ShippedDlc.Run(promise => ClientData.PerformLoad(new ClientDataRef { guid = "no-such-asset" }, promise));

            Assert.Null(DalleNia.StaticData.Instance);
            Assert.Null(ClientData.Instance);
        }
    }
}
