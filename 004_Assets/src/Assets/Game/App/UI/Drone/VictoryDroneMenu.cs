/*
 * Sets up the menu for a win or a draw. A draw hides every victory object, a win leaves them as
 * they are, and the title is the localized VICTORY or DRAW key.
 */
using Localization;

namespace DalleNia.UI
{
    public class VictoryDroneMenu : DroneMenu
    {
        public enum State
        {
            VICTORY, DRAW
        }
        public UnityEngine.GameObject[] victoryObjs;

        public void SetState(State state)
        {
            if (state == State.DRAW)
            {
                foreach (var obj in victoryObjs)
                    obj.SetActive(false);
            }

            titleLabel.text = ( state == State.VICTORY ? "VICTORY" : "DRAW" ).Localize_Get();
        }
    }
}
