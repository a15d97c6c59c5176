/*
 * Shows a localized dialog with a portrait after a start delay, switching the UI into dialog mode
 * just before. The dialog's fields are filled at once on activation, but the push happens in the
 * delayed callback, so activating stays true until the dialog is on screen. HandleEvent decides
 * when a waiting step ends.
 */
using DalleNia.Events;
using Localization;
using DalleNia.UI.Dialogs;
using DalleNia.UI;
using DLC;

namespace DalleNia.Tutorial
{
    public class DialogTutorialStep : TutorialStep
    {
        public SpriteRef portrait;
        [MTFKey(typeof(string))]
        public string textId;
        public DialogLayout layout;
        public float startDelay;
        public float minViewTime;
        public bool autoDismiss;
        public bool keepBlockerUpOnClose;

        public DialogState.Location location = DialogState.Location.BOTTOM;

        protected override void Activate()
        {
            var dialog = new DialogState();
            DalleNiaCaching.portraits.Get(portrait);
            dialog.portrait = portrait;
            dialog.message = textId.Localize_Get();
            // The step's startDelay is applied by WaitForSecs below, so setting it on the dialog
            // as well would delay twice.
            dialog.startDelay = 0;
            dialog.minViewTime = minViewTime;
            dialog.autoDismiss = autoDismiss;
            dialog.location = location;
            dialog.layout = layout;
            dialog.keepBlockerUpOnClose = keepBlockerUpOnClose;

            TutorialManager.Instance.WaitForSecs(startDelay).Then(() =>
            {
                UIManager.Instance.DialogMode();
                UIManager.Instance.dialogManager.PushDialog(dialog);
                activating = false;
                if (!wait)
                {
                    EventManager.Instance.Send(new GenericTutorialEvent());
                }
            });
        }

        public override bool HandleEvent(EventBase e)
        {
            // if you want to wait for this event to be closed, have wait = true
            // if not then it will just pop up and won't block the queue
            if (wait)
            {
                // With wait set, any DialogCloseEvent matched by exact type ends the step, unless
                // waitForEvent is configured; then that event's own matcher alone decides.
                return (waitForEvent == null && e.GetType().Equals(typeof(DialogCloseEvent))) || 
                    (waitForEvent != null && waitForEvent.HandleEvent(e));
            }
            
            return true;
        }
    }
}
