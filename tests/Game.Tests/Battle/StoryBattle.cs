using System;
using System.Threading;
using DalleNia;
using DalleNia.UI;
using DalleNia.UI.Menus.States;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.Tests.Battle
{
    // The story's next mission entered from the main menu as the player enters it, and left by quitting to the main
    // menu, where the other tests of the game find the player. As a class fixture, it is the battle beside which the
    // rules' tests run their own matches: the combat scene's game manager is what the state calls on.
    public sealed class StoryBattle : IDisposable
    {
        public readonly bool entered = Enter();

        // The mission chain's menu on the main menu: opened, continued to the mission's details, continued again
        // (EnterMission, and UIManager loads the mission's level with the combat scene); then the game manager has
        // preloaded and started the battle, and the loading screen has opened on it.
        public static bool Enter()
        {
            var chain = Object.FindObjectOfType<MissionChainMenu>();
            if (chain == null) return false;
            chain.Open();
            chain.Continue();
            chain.Continue();
            return Run(() => GameManager_Local.Instance != null && GameManager_Local.Instance.GetCurrentGameState() != null && !UIManager.Instance.Transitioning, 60f);
        }

        // The player's pause menu: quit, back to the main menu.
        public static bool Quit()
        {
            if (GameManager_Local.Instance != null) GameManager_Local.Instance.hud.QuitGame();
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
