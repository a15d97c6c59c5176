/*
 * Carries the content, placement and timing of one dialog and raises its close notifications.
 */
using System;

namespace DalleNia.UI.Dialogs
{
    public class DialogState
    {
        public enum Location
        {
            CENTER,
            TOP,
            BOTTOM,
        }

        public DialogLayout layout;
        public Location location;
        public UnitStatic unit;
        public DLC.SpriteRef portrait;
        public string title;
        public string message;
        public float startDelay;
        public float minViewTime;
        public bool autoDismiss;
        public bool keepBlockerUpOnClose;
        public event Action<DialogState> OnClose;

        public DialogStateMachine StateMachine { get; private set; }

        public void SetStateMachine(DialogStateMachine sm)
        {
            this.StateMachine = sm;
        }

        /// <summary>
        /// Dialog calls this after its view is removed. The OnClose listeners run first, such as
        /// the manager's ClearState, followed by a DialogCloseEvent tagged with this object's
        /// runtime type name.
        /// </summary>
        public void Close()
        {
            if (null != this.OnClose)
                this.OnClose(this);

            EventManager.Instance.Send(new DalleNia.Events.DialogCloseEvent(this.GetType().ToString()));
        }
    }
}
