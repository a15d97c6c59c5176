/*
 * Closes every dialog through the dialog manager and, unless the step waits, signals completion.
 * HandleEvent accepts any event whatever the wait flag.
 */
using DalleNia.Events;
using DalleNia.UI;

namespace DalleNia.Tutorial
{
    public class ClearAllDialogsStep : TutorialStep
    {
        protected override void Activate()
        {
            UIManager.Instance.dialogManager.CloseDialogs();
            activating = false;
            if (!wait)
            {
                EventManager.Instance.Send(new GenericTutorialEvent());
            }
        }

        public override bool HandleEvent(EventBase e)
        {
            return true;
        }
    }
}
