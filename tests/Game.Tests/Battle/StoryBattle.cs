using System;
using System.Linq;
using System.Threading;
using DalleNia;
using DalleNia.UI;
using DalleNia.UI.Menus;
using DalleNia.UI.Menus.States;
using DalleNia.UI.Popups;
using Game.Tests.Menus;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Game.Tests.Battle
{
    // The story's next mission entered from the main menu as the player enters it, and left by quitting to the main
    // menu, where the other tests of the game find the player. As a class fixture, it is the battle beside which the
    // rules' tests run their own matches: the combat scene's game manager is what the state calls on.
    public sealed class StoryBattle : IDisposable
    {
        public readonly bool entered = Enter();

        // The mission chain's menu on the main menu, showing its missions (the back key leaves a mission's details).
        public static MissionChainMenu Chain()
        {
            var chain = Object.FindObjectOfType<MissionChainMenu>();
            if (chain != null && chain.Get<MissionDetailsMenu>("missionDetails").gameObject.activeSelf) Ui.Back();
            return chain;
        }

        // The chain's continue button: from the missions to the selected one's details, and from there into it
        // (EnterMission, and UIManager loads the mission's level with the combat scene).
        public static void Continue(MissionChainMenu chain)
        {
            Ui.Click(chain.transform.Find("ContinueButton"));
        }

        // The main menu's mission chain entered at its selected mission.
        public static bool Enter()
        {
            var chain = Chain();
            return chain != null && Enter(chain);
        }

        // Continued twice from the chain's missions; then the game manager has preloaded and started the battle, and the
        // loading screen has opened on it.
        public static bool Enter(MissionChainMenu chain)
        {
            Continue(chain);
            Continue(chain);
            return Run(() => GameManager_Local.Instance != null && GameManager_Local.Instance.GetCurrentGameState() != null && !UIManager.Instance.Transitioning, 60f);
        }

        // The HUD's pause button pressed: the pause popup, once it has opened.
        public static PauseGamePopup Pause()
        {
            Ui.Ready();
            Ui.Click(GameManager_Local.Instance.hud.pauseButton.GetComponent<Button>());
            return Ui.Popup<PauseGamePopup>();
        }

        // The player's way back to the main menu: during the battle, the pause popup's quit; once the round has ended,
        // the drone's Exit, and through the loot scene when it opens on the won mission's crate.
        public static bool Quit()
        {
            var gm = GameManager_Local.Instance;
            if (gm != null && gm.hud.pauseButton.activeInHierarchy)
            {
                var popup = Ui.Popups.OfType<PauseGamePopup>().FirstOrDefault() ?? Pause();
                Ui.Click(popup.transform.Find("Layout/QuitButton"));
            }
            else if (gm != null)
            {
                var drone = gm.victoryMenu.gameObject.activeInHierarchy ? gm.victoryMenu : gm.lossMenu;
                Ui.Click(drone.transform.Find("ExitButton"));
                LootMenu loot = null;
                if (Run(() => GameManager_Local.Instance == null && !UIManager.Instance.Transitioning, 60f) && (loot = Object.FindObjectOfType<LootMenu>()) != null)
                    Ui.Loot(loot);
            }
            return Run(() => GameManager_Local.Instance == null && UIManager.MenuManager.ActiveMenuState is MainMenuState && !UIManager.Instance.Transitioning, 60f);
        }

        // Runs the player in frames of a tenth of a second of game time, without waiting for them in real time.
        public static bool Run(Func<bool> done, float seconds)
        {
            for (float t = 0f; t < seconds && !done(); t += 0.1f)
            {
                Thread.Sleep(1);
                PlayerLoop.Frame(0.1f);
            }
            return done();
        }

        public void Dispose() { Quit(); }
    }
}
