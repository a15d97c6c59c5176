/*
 * Holds a first-in, first-out queue of dialog states, tags each with its owning machine, and
 * raises OnEnded when told its run is over.
 */
using System.Collections.Generic;
using System;

namespace DalleNia.UI.Dialogs
{
    public class DialogStateMachine
    {
        private Queue<DialogState> popupQueue = new Queue<DialogState>();
        public event Action OnEnded;

        public DialogStateMachine(){ }
        public DialogStateMachine(DialogState state)
        {
            this.QueueDialog(state);
        }
        

        public void QueueDialog(DialogState state)
        {
            state.SetStateMachine(this);
            this.popupQueue.Enqueue(state);
        }

        public DialogState DequeueDialog()
        {
            if(this.popupQueue.Count > 0)
                return this.popupQueue.Dequeue();

            return null;
        }

        /// <summary>
        /// True once the state now being shown was the last one dequeued; the manager then calls
        /// End and pops this machine.
        /// </summary>
        public bool IsDone()
        {
            return this.popupQueue.Count == 0;
        }

        public void End()
        {
            if(null != this.OnEnded)
                this.OnEnded();
        }
    }
}
