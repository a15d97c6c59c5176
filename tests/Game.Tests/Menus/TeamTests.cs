using System.Linq;
using DalleNia;
using DalleNia.Shared;
using DalleNia.State;
using DalleNia.UI;
using DalleNia.UI.Menus;
using DalleNia.UI.Popups;
using Game.Tests.Startup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.Menus
{
    // The team select menu: a character unlocked with the tokens the mail brought and dragged into the team, and a card's
    // details popup upgrading it.
    [Collection("Game")]
    public class TeamTests : MenuTest
    {
        public TeamTests(GameStart game, ITestOutputHelper output) : base(game, output) { }

        // The card dragged as the player drags it, onto the team's slot.
        static void Drag(ModButton card, TeamSelectMenu menu, int slot)
        {
            var target = menu.teamListObj.GetComponentsInChildren<EmptyCardSlot>()[slot];
            var pointer = new PointerEventData(EventSystem.current) { position = UICamera.Instance.Camera.WorldToScreenPoint(target.transform.position) };
            ExecuteEvents.Execute(card.gameObject, pointer, ExecuteEvents.beginDragHandler);
            Ui.Wait(0.1f);
            ExecuteEvents.Execute(card.gameObject, pointer, ExecuteEvents.dragHandler);
            Ui.Wait(0.1f);
            ExecuteEvents.Execute(card.gameObject, pointer, ExecuteEvents.endDragHandler);
        }

        static ModButton Leader(TeamSelectMenu menu, UnitName unit)
        {
            return menu.GetComponentsInChildren<CharacterButtonListItem>().First(i => i.LeaderId == (int)unit).leaderButton;
        }

        // Each slot stands where the menu's data puts it: the character dropped on the third takes the third place.
        [Fact]
        public void ANewCharacterIsUnlockedForItsTokensAndDroppedOnTheThirdSlotTakesTheThirdPlace()
        {
            var newcomer = Ui.Newcomer(game);
            var team = GameConstants.PLAYER_TEAM_LOADOUTS.TEAM_1;
            var before = AccountManager.Current.teams[team].ToArray();
            Assert.DoesNotContain(newcomer, before);
            var menu = Ui.Team();

            Drag(Leader(menu, newcomer), menu, 2);
            Assert.True(Ui.Run(() => Ui.Record(game).teams[team][2] == newcomer), "the third place did not change on the server");
            Assert.Equal(new[] { before[0], before[1], newcomer }, AccountManager.Current.teams[team]);

            Drag(Leader(menu, before[2]), menu, 2);
            Assert.True(Ui.Run(() => Ui.Record(game).teams[team].SequenceEqual(before)), "the team did not change back on the server");
        }

        [Fact]
        public void TheClassFilterShowsTheUnlockedCharactersOfItsClassThenAllAgain()
        {
            var menu = Ui.Team();
            var items = menu.GetComponentsInChildren<CharacterButtonListItem>(true);

            Ui.Click(menu.transform.Find("classificationToggles/TANK").GetComponent<Toggle>());
            Assert.True(Ui.Run(() => items.All(i => i.gameObject.activeSelf == (!i.Locked && i.leaderButton.GameData.classType == GameAbilityData.ClassType.TANK))), "the list is not filtered");
            Assert.Contains(items, i => i.gameObject.activeSelf);
            Ui.Click(menu.transform.Find("classificationToggles/All").GetComponent<Toggle>());
            Assert.True(Ui.Run(() => items.All(i => i.gameObject.activeSelf)), "the list is not whole again");
        }

        [Fact]
        public void TheExpandToggleShowsTheCondensedCardsAndTheCharactersWithTheirCardsAgain()
        {
            var menu = Ui.Team();
            CharacterList expanded = menu.Get<CharacterList>("expandedList"), condensed = menu.Get<CharacterList>("condensedList");
            var leaders = expanded.GetComponentsInChildren<CharacterButtonListItem>(true).Select(i => i.LeaderId).OrderBy(i => i);
            var expand = menu.transform.Find("expandToggle").GetComponent<Toggle>();

            Ui.Click(expand);
            Assert.True(Ui.Run(() => condensed.gameObject.activeSelf && !expanded.gameObject.activeSelf
                && condensed.GetComponentsInChildren<ModButtonCondensed>(true).Select(b => b.GameData.unitId).OrderBy(i => i).SequenceEqual(leaders)), "the condensed cards are not shown");
            Ui.Click(expand);
            Assert.True(Ui.Run(() => expanded.gameObject.activeSelf && !condensed.gameObject.activeSelf), "the characters are not shown again");
        }

        [Fact]
        public void ACardsDetailsUpgradeItsLevelForItsTokensAndGold()
        {
            var tech = StaticData.Instance.allRewards.rewards.First(r => r.gameData.IsTech()).gameData;
            int id = (int)tech.abilityId;
            int level = AccountManager.Current.snapOns[id].level, cards = GameConstants.GetCardsRequired(level);
            var gold = StaticData.Instance.allRewards.rewards.First(r => r.gameData.IsCircuit()).gameData.ID;
            Ui.Collect(game, Ui.Mail(game, "MAIL_TECH", tech.ID, cards, gold, GameConstants.GetLevelUpgradeCurrencyCost(level)));
            int tokens = AccountManager.Current.snapOns[id].tokensCollected; // a won crate may have brought some before
            var menu = Ui.Team();
            var card = menu.GetComponentsInChildren<ModButton>().First(b => b.GameData != null && b.GameData.ID == id);

            var details = Ui.Open<DetailsPopup>(() => Ui.Click(card));
            Ui.Click(details.levelUpgradeButton);
            Assert.Equal(level, AccountManager.Current.snapOns[id].level);
            var preview = details.GetComponentsInChildren<UIModStat>().Where(s => s.statInfo.stat != null).Select(s => s.Get<TMPro.TextMeshProUGUI>("upgradeLabel")).Where(l => l.gameObject.activeSelf).ToArray();
            Assert.NotEmpty(preview);
            Assert.All(preview, l => Assert.Matches(@"^\+\d", l.text)); // the gain previewed: "+2"
            Ui.Click(details.levelUpgradeButton);
            Assert.True(Ui.Run(() => !TouchBlocker.Instance.IsActive), "the upgrade did not end");
            Assert.True(Ui.Run(() => Ui.Record(game).snapOns[id].level == level + 1), "the upgrade did not reach the server");
            Assert.Equal(tokens - cards, Ui.Record(game).snapOns[id].tokensCollected);
            Assert.Equal(AccountManager.Current.currencies[Currency.Gold], Ui.Record(game).currencies[Currency.Gold]);
            Ui.Close(details);
        }

        [Fact]
        public void AnUpgradeThePlayerCannotAffordAsksToGoToTheStoreAndLeavesTheCard()
        {
            // The mail brings the cards for the levels the player's gold pays for and one more; the player buys those levels.
            var tech = StaticData.Instance.allRewards.rewards.First(r => r.gameData.IsTech()).gameData;
            int id = (int)tech.abilityId, level = AccountManager.Current.snapOns[id].level, levels = 0, cards = 0;
            for (long gold = AccountManager.Current.currencies[Currency.Gold]; GameConstants.GetLevelUpgradeCurrencyCost(level + levels) is var cost && cost > 0 && cost <= gold; levels++)
            {
                gold -= cost;
                cards += GameConstants.GetCardsRequired(level + levels);
            }
            Ui.Collect(game, Ui.Mail(game, "MAIL_TECH", tech.ID, cards + GameConstants.GetCardsRequired(level + levels)));
            var menu = Ui.Team();
            var card = menu.GetComponentsInChildren<ModButton>().First(b => b.GameData != null && b.GameData.ID == id);

            var details = Ui.Open<DetailsPopup>(() => Ui.Click(card.Get<Button>("upgradeButton")));
            for (int i = 1; i <= levels; i++)
            {
                Ui.Click(details.levelUpgradeButton);
                Ui.Click(details.levelUpgradeButton);
                Assert.True(Ui.Run(() => !TouchBlocker.Instance.IsActive && AccountManager.Current.snapOns[id].level == level + i), "the upgrade did not end");
            }
            level += levels;
            Assert.True(details.levelUpgradeButton.interactable);
            Ui.Ready();
            Ui.Click(details.levelUpgradeButton);
            var confirm = Ui.Popup<ConfirmationPopup>();
            Assert.Equal("MENU_NOT_ENOUGH_CIRCUITS_TITLE", confirm.State.Title.TextId);

            Ui.Click(confirm.Get<UnityEngine.UI.Button>("cancelBtn"));
            Assert.True(Ui.Closed(confirm));
            Assert.Same(details, Assert.Single(Ui.Popups));
            Assert.Equal(level, AccountManager.Current.snapOns[card.GameData.ID].level);
            Ui.Close(details);
        }
    }
}
