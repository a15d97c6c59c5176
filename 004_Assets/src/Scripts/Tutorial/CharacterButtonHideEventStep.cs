/*
 * Shows or hides the first CharacterButton whose base ability matches abilityId. The search covers
 * inactive objects too, so a hidden button can be shown again, and a missing button is silently
 * skipped.
 */
using System.Linq;
using UnityEngine;

namespace DalleNia.Tutorial
{
    public class CharacterButtonHideEventStep : TutorialStep
    {
        public AbilityId abilityId;
        public bool active;

        protected override void Activate()
        {
            var characterButton = Resources.FindObjectsOfTypeAll<UI.Menus.CharacterButton>( ).Where( x => x.staticData.baseAbilityId == abilityId ).FirstOrDefault( );
            if ( characterButton != null ) characterButton.gameObject.SetActive( active );
            activating = false;
            if ( !wait )
                EventManager.Instance.Send( new GenericTutorialEvent( ) );
        }
    }
}
