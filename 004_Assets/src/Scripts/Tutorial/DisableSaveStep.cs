/*
 * Turns account saving off when disableSave is true and back on when it is false. Unless waiting,
 * it then signals completion with GenericTutorialEvent.
 */
using UnityEngine;

namespace DalleNia.Tutorial
{
    public class DisableSaveStep : TutorialStep
    {
        [SerializeField]
        public bool disableSave;
        protected override void Activate()
        {
			AccountManager.Instance.SetSavingEnabled(!disableSave);
            activating = false;
            if (!wait)
            {
                EventManager.Instance.Send(new GenericTutorialEvent());
            }
        }
    }
}
