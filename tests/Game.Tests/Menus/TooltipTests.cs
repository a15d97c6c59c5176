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

    // A new player's navigation bar: a press on the button of the EVENTS or ARENA tab, locked below its level, shows the
    // level it unlocks at, until the press ends.
    [Collection("Own start")]
    public class FirstStartTooltipTests
    {
        [Fact]
        public void PressingALockedNavigationTabsButtonShowsTheLevelItUnlocksAt()
        {
            using (var start = new OwnStart())
            {
                start.host.Start();
                Assert.True(start.host.RunToMainMenu(60f), start.Log);
                foreach (var tab in UIManager.Instance.navigationBar.GetTabs().OfType<NavBarTab>().Where(t => t.id == NavBarTab.TabId.EVENTS || t.id == NavBarTab.TabId.ARENA))
                {
                    var press = new PointerEventData(EventSystem.current) { position = new Vector2(600f, 100f) };
                    ExecuteEvents.Execute(tab.Button.gameObject, press, ExecuteEvents.pointerDownHandler);
                    PlayerLoop.Frame(0.02f);
                    var tip = Assert.Single(TooltipManager.Instance.tooltipHolder.GetComponentsInChildren<Tooltip>());
                    Assert.Equal("Unlocks at level " + (tab.id == NavBarTab.TabId.EVENTS ? GameConstants.EVENTS_TAB_UNLOCK : GameConstants.ARENA_TAB_UNLOCK), tip.descriptionLabel.text);

                    ExecuteEvents.Execute(tab.Button.gameObject, press, ExecuteEvents.pointerUpHandler);
                    PlayerLoop.Frame(0.02f);
                    Assert.True(tip == null, "the tooltip stays");
                }
            }
        }
    }
}
