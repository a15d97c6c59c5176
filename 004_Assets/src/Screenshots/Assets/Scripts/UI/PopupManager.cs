/*
 * Keeps one scene-persistent stack of popups that are fed from queues of popup states. PushPopup
 * throttles requests and blocks touches. PushStateMachine registers a queue and moves its first
 * state into the active list. A coroutine then loads the prefab, gives it its own sorting canvas
 * and resolves the returned promise. When a popup finishes closing it calls PopPopup, which
 * destroys it and either shows the machine's next queued state or ends the machine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RentaLia.Server.Commands.Shared;
using DLC;
using RSG;
using DalleNia.Events;
using DalleNia.Shared;
using DalleNia.UI.Menus;
using DalleNia.UI.Menus.States;
using DalleNia.UI.Popups;
using DalleNia.UI.Popups.States;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;
namespace DalleNia.UI
{
	public class PopupManager : SingletonBehaviour<PopupManager>
	{
		private const int POPUP_LAYER_OFFSET = 10;
		private const float MINIMUM_TIME_BETWEEN_NEW_POPUPS_SECONDS = 0.5f;
		public RectTransform popupContentRoot;
		/// <summary>
		/// A machine stays here while it owns a shown or queued popup, and is removed only when its
		/// last popup closes.
		/// </summary>
		private List<PopupStateMachine> popupStateMachines = new List<PopupStateMachine>();
		/// <summary>
		/// Holds states whose popup is loading or on screen; its count sets the sorting order of
		/// the next popup.
		/// </summary>
		private List<PopupState> activePopupStates = new List<PopupState>();
		private DateTime lastPopupTime;
		public int NumActive
		{
			get
			{
				return activePopupStates.Count;
			}
		}
		private Canvas RootCanvas
		{
			get; set;
		}
		private void Awake()
		{
			RootCanvas = popupContentRoot.transform.GetComponentInParent<Canvas>();
			DontDestroyOnLoad(base.gameObject);
			lastPopupTime = DateTime.Now;
		}
		/// <summary>
		/// Uses the given prefab, or else looks one up by the state's runtime type and waits for it
		/// to load. Every path ends by lifting the "Popup" touch block and, if a promise was given,
		/// resolving it with the behaviour or rejecting it.
		/// </summary>
		private IEnumerator LoadPopup(PopupState state, Promise<PopupBehaviourBase> promise = null, GameObject prefab = null)
		{
			if (!(bool)prefab)
			{
				PrefabRef popupRef = ClientData.Instance.popups.GetPopupByType(state.GetType());
				if (popupRef != null)
				{
					WaitForObjLoadRequest<GameObject> request = new WaitForObjLoadRequest<GameObject>(popupRef);
					yield return request;
					prefab = request.Result;
				}
			}
			PopupBehaviourBase popup = null;
			if ((bool)prefab)
			{
				popup = global::UnityEngine.Object.Instantiate<GameObject>(prefab, popupContentRoot.transform, false).GetComponent<PopupBehaviourBase>();
				// The nested canvas with overrideSorting draws this popup above earlier ones, and
				// the raycaster lets its buttons receive clicks.
				Canvas canvas = popup.gameObject.AddComponent<Canvas>();
				canvas.overrideSorting = true;
				// The new state is already in the active list, so with a root order of 5 the first
				// popup gets 15 and a second one gets 25.
				canvas.sortingOrder = this.RootCanvas.sortingOrder + 10 * activePopupStates.Count;
				canvas.gameObject.AddComponent<GraphicRaycaster>();
			}
			if ((bool)popup)
			{
				// Init runs before the promise resolves, so callers that chain on the promise see
				// an initialised popup.
				popup.Init(state);
				if (SingletonBehaviour<TouchBlocker>.Exists)
				{
					SingletonBehaviour<TouchBlocker>.Instance.TouchScreen(false, "Popup");
				}
				if (promise != null)
				{
					promise.Resolve(popup);
				}
			}
			else
			{
				if (SingletonBehaviour<TouchBlocker>.Exists)
				{
					SingletonBehaviour<TouchBlocker>.Instance.TouchScreen(false, "Popup");
				}
				if (promise != null)
				{
					promise.Reject(new Exception("No Popup Behaviour found!"));
				}
			}
		}
		public IPromise<PopupBehaviourBase> PushPopup(PopupState state, GameObject prefab = null)
		{
			// Requests less than 0.5 s after the last accepted one return null and are not queued.
			// A push 0.3 s after the last one is dropped, while one at 0.6 s goes through and
			// resets the timer; Awake also sets the timer.
			if ((DateTime.Now - lastPopupTime).TotalSeconds < 0.5f)
			{
				return null;
			}
			lastPopupTime = DateTime.Now;
			if (SingletonBehaviour<TouchBlocker>.Exists)
			{
				SingletonBehaviour<TouchBlocker>.Instance.TouchScreen(true, "Popup");
			}
			return PushStateMachine(new PopupStateMachine(state), prefab);
		}
		/// <summary>
		/// Expects the machine to hold at least one queued state. Only the first is shown now, and
		/// the rest follow as each popup closes. Unlike PushPopup, it neither throttles nor blocks
		/// touches.
		/// </summary>
		public IPromise<PopupBehaviourBase> PushStateMachine(PopupStateMachine stateMachine, GameObject prefab = null)
		{
			popupStateMachines.Add(stateMachine);
			PopupState popupState = stateMachine.DequeuePopup();
			activePopupStates.Add(popupState);
			Promise<PopupBehaviourBase> promise = new Promise<PopupBehaviourBase>();
			ShowPopup(popupState, promise, prefab);
			return promise;
		}
		private void ShowPopup(PopupState state, Promise<PopupBehaviourBase> promise = null, GameObject prefab = null)
		{
			StartCoroutine(LoadPopup(state, promise, prefab));
		}
		/// <summary>
		/// Matches Type.ToString(), the namespace-qualified name, against the first active state;
		/// with no match a null state is passed on.
		/// </summary>
		public void PopPopup(string name)
		{
			PopupState state = activePopupStates.Where((PopupState x) => x.GetType().ToString() == name).FirstOrDefault();
			PopPopup(state);
		}
		/// <summary>
		/// Only starts the popup's close animation, though the active list is updated at once; the
		/// behaviour calls the other overload when the animation ends.
		/// </summary>
		public void PopPopup(PopupState state)
		{
			PopupState state2 = activePopupStates.Where((PopupState x) => x == state).FirstOrDefault();
			activePopupStates.Remove(state2);
			PopupBehaviourBase popupBehaviourBase = (from x in popupContentRoot.GetComponentsInChildren<PopupBehaviourBase>()
			where x.PopupState == state
			select x).FirstOrDefault();
			if ((UnityEngine.Object)popupBehaviourBase != (UnityEngine.Object)null)
			{
				popupBehaviourBase.Close();
			}
		}
		/// <summary>
		/// Called at the end of the behaviour's close coroutine; Destroy is deferred to the end of
		/// the frame, so StateMachine can still be read afterwards.
		/// </summary>
		public void PopPopup(PopupBehaviourBase popup)
		{
			PopupState state = activePopupStates.Where((PopupState x) => x == popup.PopupState).FirstOrDefault();
			activePopupStates.Remove(state);
			SingletonBehaviour<EventManager>.Instance.Send(new PopupCloseEvent(popup.GetType().Name));
			global::UnityEngine.Object.Destroy(popup.gameObject);
			PopupStateMachine stateMachine = popup.StateMachine;
			// The next queued state is shown without a promise and without a fresh touch block.
			if (!stateMachine.IsDone())
			{
				PopupState popupState = stateMachine.DequeuePopup();
				activePopupStates.Add(popupState);
				ShowPopup(popupState);
			}
			else
			{
				popupStateMachines.Remove(stateMachine);
				stateMachine.End();
			}
		}
		/// <summary>
		/// Counts states of exactly this type, not subclasses, both those queued in any machine and
		/// those active.
		/// </summary>
		public int CountActiveStateOfType<T>() where T : PopupState
		{
			int num = (from x in popupStateMachines.SelectMany((PopupStateMachine x) => x.popupQueue)
			where x.GetType() == typeof(T)
			select x).Count();
			return num + (from x in activePopupStates
			where x.GetType() == typeof(T)
			select x).Count();
		}
		public int CountActiveStateOfType(string typename)
		{
			int num = (from x in popupStateMachines.SelectMany((PopupStateMachine x) => x.popupQueue)
			where x.GetType().ToString() == typename
			select x).Count();
			return num + (from x in activePopupStates
			where x.GetType().ToString() == typename
			select x).Count();
		}
		public bool HasActiveStateOfType<T>() where T : PopupState
		{
			return CountActiveStateOfType<T>() > 0;
		}
		public bool HasActiveStateOfType(string typename)
		{
			return CountActiveStateOfType(typename) > 0;
		}
		public static void ShowNotificationPopup(LocalizedString title, LocalizedString desc, LocalizedString buttonText = null, Action onClose = null, GameObject prefab = null)
		{
			NotificationPopupState state = new NotificationPopupState(title, desc, buttonText);
			if (onClose != null)
			{
				// OnClose passes the state, so the parameterless callback is wrapped.
				state.OnClose += delegate
				{
					onClose();
				};
			}
			SingletonBehaviour<PopupManager>.Instance.PushPopup(state, prefab);
		}
		public static void ShowInsufficientCurrencyPopup(Currency currency, Action onClose = null, Action onConfirm = null)
		{
			PopupState popupState = null;
			// Advancement tokens only get a notice, while other currencies get a confirmation that
			// leads to the store.
			if (currency == Currency.AdvancementTokens)
			{
				popupState = new NotificationPopupState("MENU_NOT_ENOUGH_ADVANCEMENT_TOKENS_TITLE", "MENU_NOT_ENOUGH_ADVANCEMENT_TOKENS_DESC");
			}
			else
			{
				string title = null;
				string desc = null;
				switch (currency)
				{
				case Currency.Dynore:
					title = "MENU_NOT_ENOUGH_DYNORE_TITLE";
					desc = "MENU_NOT_ENOUGH_DYNORE_DESC";
					break;
				case Currency.Gold:
					title = "MENU_NOT_ENOUGH_CIRCUITS_TITLE";
					desc = "MENU_NOT_ENOUGH_CIRCUITS_DESC";
					break;
				}
				ConfirmationPopupState confirmationPopupState = new ConfirmationPopupState(title, desc);
				confirmationPopupState.OnConfirm += delegate
				{
					if (onConfirm != null)
					{
						onConfirm();
					}
					// If the store is already open, only its selected currency changes; otherwise
					// the store menu starts on that currency.
					if (UIManager.MenuManager.ActiveMenuState is StoreMenuState)
					{
						StoreMenu storeMenu = UIManager.MenuManager.ActiveMenuBehaviour as StoreMenu;
						if ((object)storeMenu != null)
						{
							storeMenu.SelectCurrency(currency);
						}
					}
					else
					{
						UIManager.MenuManager.StartMenu(new StoreMenuState(currency));
					}
				};
				popupState = confirmationPopupState;
			}
			if (onClose != null)
			{
				popupState.OnClose += delegate
				{
					onClose();
				};
			}
			SingletonBehaviour<PopupManager>.Instance.PushPopup(popupState);
		}
		public static void ShowErrorPopup(ValidationCode errorCode, Action onClose = null)
		{
			// The error code's name becomes the description under a fixed title.
			NotificationPopupState state = new NotificationPopupState("NOTICE", errorCode.Name);
			if (onClose != null)
			{
				state.OnClose += delegate
				{
					onClose();
				};
			}
			SingletonBehaviour<PopupManager>.Instance.PushPopup(state);
		}
	}
}
