using System.Linq;
using DalleNia;
using DalleNia.UI.Menus;
using DalleNia.UI.Popups;
using Game.Tests.Startup;
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.Menus
{
    // A card's details from team select: its stats with their numbers, and the info of its triggered abilities.
    [Collection("Game")]
    public class CardDetailsTests : MenuTest
    {
        public CardDetailsTests(GameStart game, ITestOutputHelper output) : base(game, output) { }

        [Fact]
        public void ACardsDetailsShowItsStatsNumbersAndItsSuperAbilitysInfoUntilTapped()
        {
            var card = Ui.Team().GetComponentsInChildren<CharacterButtonListItem>().First(i => i.LeaderId == (int)UnitName.DALLENIA_A1).leaderButton;
            var details = Ui.Open<DetailsPopup>(() => Ui.Click(card));

            var stats = details.statHolderObj.GetComponentsInChildren<UIModStat>().Where(s => s.statInfo.stat != null).ToArray();
            Assert.Matches(@"^\d[\d,]*$", stats.First(s => s.statInfo.stat is ModStatDamage).Get<TextMeshProUGUI>("valueLabel").text);
            Assert.Matches(@"^\d[\d,]*$", stats.First(s => s.statInfo.stat is ModStatHitPoints).Get<TextMeshProUGUI>("valueLabel").text);

            var super = details.Get<TriggerAbilityButton>("superAbilityButton");
            Ui.Click(super.GetComponent<Button>());
            var info = Assert.Single(details.GetComponentsInChildren<LeaderAbilityInfoPopup>());
            Assert.Equal(super.GameData.Name, info.abilityName.text);
            Assert.StartsWith(TriggerAbilityButton.TriggerAbilityType.SUPER_ABILITY.ToString().Localize_Get(), info.abilityDesc.text);

            Ui.Click(info.GetComponent<Button>());
            Assert.True(Ui.Run(() => info == null), "the info stayed");
            Assert.Empty(details.GetComponentsInChildren<LeaderAbilityInfoPopup>());
            Ui.Close(details);
        }
    }
}
