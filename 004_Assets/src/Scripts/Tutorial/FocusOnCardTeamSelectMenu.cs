/*
 * Focuses the first TeamSelectMenu found, inactive ones included, on abilityId's card. At least
 * one such menu must be loaded, or the index throws.
 */
using DalleNia.UI.Menus;
using UnityEngine;

namespace DalleNia.Tutorial
{
    public class FocusOnCardTeamSelectMenu : TutorialStep
    {
        public AbilityId abilityId;
        protected override void Activate()
        {
            Resources.FindObjectsOfTypeAll<TeamSelectMenu>() [0].FocusOnCard(abilityId);
            activating = false;
            if (!wait)
            {
                EventManager.Instance.Send(new GenericTutorialEvent());
            }
        }
    }
}
