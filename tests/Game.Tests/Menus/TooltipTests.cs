using System.Linq;
using DalleNia;
using DalleNia.Shared;
using DalleNia.Tooltips;
using DalleNia.UI;
using DalleNia.UI.Menus;
using Game.Tests.Startup;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.Menus
{
    // The tooltips that the main menu's locked tabs carry (the navigation bar's ARENA and EVENTS below their levels, the
    // difficulties not earned yet): shown beside the press, pointing at it, until the press ends.
    [Collection("Game")]
    public class TooltipTests : MenuTest
    {
        public TooltipTests(GameStart game, ITestOutputHelper output) : base(game, output) { }

        [Fact]
        public void PressingALockedDifficultyShowsItsTooltipAtThePressUntilReleased()
        {
            var chain = Ui.Home(game).missionChainController.GetComponentsInChildren<MissionChainMenu>().First();
            var hard = chain.GetComponentsInChildren<DifficultyTab>().First(t => t.Difficulty == GameConstants.DifficultySetting.HARD);
            Assert.False(hard.Activated);

            var press = new PointerEventData(EventSystem.current) { position = new Vector2(600f, 300f) };
            ExecuteEvents.Execute(hard.gameObject, press, ExecuteEvents.pointerDownHandler);
            PlayerLoop.Frame(0.02f);
            var tip = Assert.Single(TooltipManager.Instance.tooltipHolder.GetComponentsInChildren<Tooltip>());
            Assert.Equal("Complete the previous difficulty to unlock hard.", tip.descriptionLabel.text);
            Assert.Equal(600f, tip.transform.position.x, 1);
            Assert.InRange(tip.transform.position.y - 300f, 1f, 200f);
            Assert.True(tip.bottomArrow.activeSelf);

            ExecuteEvents.Execute(hard.gameObject, press, ExecuteEvents.pointerUpHandler);
            PlayerLoop.Frame(0.02f);
            Assert.True(tip == null, "the tooltip stays");
            Assert.False(hard.Selected);
            Assert.Equal(GameConstants.DifficultySetting.EASY, AccountManager.Current.CurrentDifficulty);
        }
    }
}
