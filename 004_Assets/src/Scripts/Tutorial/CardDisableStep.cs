/*
 * Sends a CardsDisableEvent with the disable flag and the ability whitelist. Activation ends
 * before the event goes out, and the step does not wait for a reply.
 */
using DalleNia.Events;
using System.Collections.Generic;
using Sirenix.OdinInspector;

namespace DalleNia.Tutorial
{
    public class CardDisableStep : TutorialStep
    {
        public bool cardsDisabled = true;

        [ShowIf( "CardsDisabled", true)]
        public List<AbilityId> whiteList;

        protected override void Activate()
        {
            activating = false;
            EventManager.Instance.Send(new CardsDisableEvent(cardsDisabled, whiteList));
        }

        /// <summary>
        /// The ShowIf attribute finds this method by its string name, so renaming it breaks the
        /// whitelist's inspector visibility without a compile error.
        /// </summary>
        bool CardsDisabled()
        {
            return cardsDisabled;
        }
    }
}
