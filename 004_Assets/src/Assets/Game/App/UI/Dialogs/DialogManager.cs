/*
 * Keeps a stack of dialog state machines and shows their queued states one at a time, with only
 * the top machine advancing. Pushing a machine shows its first state. Each time a view is popped,
 * the top machine shows its next queued state, or is ended and removed once its queue is empty.
 * Showing loads the dialog prefab asynchronously and reuses the existing Dialog while it is still
 * alive.
 */
using System.Collections;
using System.Collections.Generic;
using DLC;
using UnityEngine;
using DalleNia.Events;

namespace DalleNia.UI.Dialogs
{
    public class DialogManager : MonoBehaviour
    {
        public Transform dialogRoot;
        
        Stack<DialogStateMachine> dialogStateMachines = new Stack<DialogStateMachine>();
        
        DialogState lastRunState;

        public PrefabRef dialogPrefab;
        Dialog lastDialog;
        
        
        IEnumerator LoadDialogCo(DialogState state)
        {
            WaitForObjLoadRequest<GameObject> request = new WaitForObjLoadRequest<GameObject>(dialogPrefab);
            yield return request;

            // Once PopDialog's Destroy has taken effect, Unity's null comparison makes this create
            // a fresh instance.
            if (lastDialog == null)
                lastDialog = Instantiate(request.Result, dialogRoot).GetComponent<Dialog>();

            lastDialog.Init(state);

            lastRunState = state;
            // Removing before adding leaves a single subscription when the same state is shown
            // again.
            state.OnClose -= ClearState;
            state.OnClose += ClearState;
            EventManager.Instance.Send(new PopupOpenedEvent(state.GetType().ToString()));

            yield return null;
        }
        
        private void ClearState(DialogState state)
        {
            if (lastRunState == state)
                lastRunState = null;
        }


		public void CloseDialogs()
		{
            // ReferenceEquals bypasses Unity's destroyed-object check, so this returns only if no
            // Dialog was ever created.
            if (ReferenceEquals(lastDialog, null))
                return;

			lastDialog.CloseDialog(true);
		}
        


        public void PushDialog(DialogState state)
        {
            PushStateMachine(new DialogStateMachine(state));
        }

        public void PushStateMachine(DialogStateMachine stateMachine)
        {
            this.dialogStateMachines.Push(stateMachine);
            
            this.ShowPopup(stateMachine.DequeueDialog());
        }

        void ShowPopup(DialogState state)
        {
            StartCoroutine(LoadDialogCo(state));
        }
        
        public DialogState PeekPopup()
        {
            return lastRunState;
        }

        public void PopDialog(DialogBehaviourBase dialog)
        {
            Destroy(dialog.gameObject);

            // Expects a machine on the stack; Peek on an empty stack throws.
            DialogStateMachine sm = this.dialogStateMachines.Peek();
            if(!sm.IsDone())
            {
                ShowPopup( sm.DequeueDialog() );
            }
            else
            {
                sm.End();
                this.dialogStateMachines.Pop();
            }
        }
    }
}
