/*
 * Base for popup views. Init stores the state, registers Close with the back-button helper and
 * plays the slide-in sound. Close starts a coroutine that fires the state's OnClose, plays the
 * close animation, fires OnClosed and hands itself to PopupManager.PopPopup for removal.
 */
using DalleNia.UI;
using System;
using System.Collections;
using UnityCommon.Singleton;
using UnityEngine;
namespace DalleNia.UI.Popups
{
	public class PopupBehaviourBase : MonoBehaviour
	{
		public AudioClip slideInSound;
		public AudioClip slideOutSound;
		protected Animator animator;
		protected PopupState popupState;
		private Coroutine closeCoroutine;
		public PopupState PopupState
		{
			get
			{
				return popupState;
			}
		}
		public virtual PopupStateMachine StateMachine
		{
			get
			{
				return null;
			}
		}
		public virtual void Init(PopupState state)
		{
			if (SingletonBehaviour<UIManager>.Exists)
			{
				UIManager.BackButtonHelper.Register(Close, base.gameObject);
			}
			popupState = state;
			animator = GetComponent<Animator>();
			if ((UnityEngine.Object)animator != (UnityEngine.Object)null)
			{
				// Unscaled time keeps the animation running while the game's time scale is zero.
				animator.updateMode = AnimatorUpdateMode.UnscaledTime;
			}
			SingletonBehaviour<SFXManager>.Instance.PlayOneShot(slideInSound);
		}
		public virtual void Close()
		{
			if (CanClose)
			{
				closeCoroutine = StartCoroutine(CloseCo());
			}
		}
		public bool CanClose
		{
			get
			{
				// Refuses while the current layer-0 animation has not yet finished once, for
				// example mid slide-in, or once a close has begun, so repeated taps close only
				// once.
				if ((UnityEngine.Object)animator != (UnityEngine.Object)null && animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
				{
					return false;
				}
				if (closeCoroutine != null)
				{
					return false;
				}
				return true;
			}
		}
		private void OnDestroy()
		{
			if (SingletonBehaviour<UIManager>.Exists)
			{
				UIManager.BackButtonHelper.Unregister(Close);
			}
		}
		private IEnumerator CloseCo()
		{
			popupState.Close();
			SingletonBehaviour<SFXManager>.Instance.PlayOneShot(slideOutSound);
			if ((UnityEngine.Object)animator != (UnityEngine.Object)null)
			{
				animator.SetTrigger("Close");
				// Waiting two frames gives the Close trigger time to start its transition before
				// the loops below test for it.
				yield return null;
				yield return null;
				while (animator.IsInTransition(0))
				{
					yield return null;
				}
				while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
				{
					yield return null;
				}
			}
			popupState.Closed();
			SingletonBehaviour<PopupManager>.Instance.PopPopup(this);
		}
	}
}
