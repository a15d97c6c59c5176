/*
 * Base for dialog views. It stores the state on Init and, when closed, plays an optional Animator
 * "Close" trigger and waits for it to finish before the dialog manager removes the view.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.Audio;

namespace DalleNia.UI.Dialogs
{
	public class DialogBehaviourBase : MonoBehaviour
	{
		public AudioClip slideInSound;
		public AudioClip slideOutSound;


        protected Animator animator;

        protected DialogState dialogState;

        private Coroutine closeCoroutine;

		public virtual void Init(DialogState state)
        {
            this.dialogState = state;

            animator = GetComponent<Animator>();
        }

        /// <summary>
        /// Ignored while the current layer-0 animation is unfinished or a close is already running,
        /// so at most one close coroutine starts.
        /// </summary>
        public virtual void Close()
        {
            if (animator != null)
            {
                if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
                    return;
            }

            if (null != closeCoroutine)
                return;

            closeCoroutine = StartCoroutine(CloseCo());
        }

        IEnumerator CloseCo()
        {
            if (animator != null)
            {
                animator.SetTrigger("Close");

                // Two frames pass before normalizedTime is polled, giving the trigger time to take
                // effect.
                yield return null;
                yield return null;

                while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
                {
                    yield return null;
                }
            }

            UIManager.Instance.dialogManager.PopDialog(this);
        }
	}
}
