using System.Linq;
using DalleNia;
using DalleNia.Shared;
using DalleNia.UI;
using DalleNia.UI.Menus;
using Game.Tests.Startup;
using UnityEngine.EventSystems;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.Menus
{
    // Team select's three slots, each where the menu's data puts it: a character dropped on a slot takes that place.
    [Collection("Game")]
    public class TeamSlotTests : MenuTest
    {
        public TeamSlotTests(GameStart game, ITestOutputHelper output) : base(game, output) { }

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

        [Fact]
        public void ACharacterDroppedOnTheThirdSlotTakesTheThirdPlace()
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
    }
}
