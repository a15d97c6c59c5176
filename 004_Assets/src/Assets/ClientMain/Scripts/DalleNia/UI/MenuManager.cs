/*
 * Loads and shows one full-screen menu at a time for a given MenuState, and slides it in over the
 * previous one. StartMenu creates a promise that ShowMenu hands to the LoadMenu coroutine.
 * LoadMenu finds the prefab for the state's type, instantiates it under menuIn, initializes it and
 * resolves the promise. A continuation then runs AnimateMenuTransition, which moves the old
 * content to menuOut, tweens both containers and destroys the old content. activeMenu and
 * activeMenuBehaviour change only after a new menu initializes successfully. ClearMenu and
 * StartLastMenuState use the history stack to tear down the current menu and later restore it.
 */
using DG.Tweening;
using DLC;
using RSG;
using DalleNia;
using DalleNia.Events;
using DalleNia.State;
using DalleNia.UI.Menus;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DalleNia.UI
{
    public class MenuManager : MonoBehaviour
    {
        /// <summary>
        /// Duration in seconds of both slide tweens; both share it, so waiting on the incoming
        /// tween also covers the outgoing one.
        /// </summary>
        private const float TRANSITION_SPEED = 0.65f;

        /// <summary>
        /// menuIn holds the current menu and slides in; menuOut holds the previous menu's objects
        /// only while a transition runs.
        /// </summary>
        public RectTransform menuIn, menuOut;

        private Tweener menuInTween;
        private Tweener menuOutTween;

        /// <summary>
        /// Only ClearMenu adds to this stack, and it clears it first, so it holds at most one
        /// state.
        /// </summary>
        Stack<MenuState> history = new Stack<MenuState>();

        MenuState activeMenu = null;
        MenuBehaviourBase activeMenuBehaviour = null;

        public MenuState ActiveMenuState
        {
            get { return activeMenu; }
        }

        public MenuBehaviourBase ActiveMenuBehaviour
        {
            get { return activeMenuBehaviour; }
        }

        /// <summary>
        /// Sends STARTED, loads the prefab registered for the state's runtime type, instantiates it
        /// and calls Init. On success it swaps in the new active menu and resolves the promise. If
        /// no prefab or behaviour is found, or Init throws, the promise is rejected and the
        /// previous menu stays active.
        /// </summary>
        private IEnumerator LoadMenu(MenuState state, Promise<MenuBehaviourBase> promise)
        {            
            EventManager.Instance.Send(new MenuChangedEvent(state, MenuChangedEvent.EventType.STARTED));

            GameObject prefab = null;
            var popupRef = SingletonScriptableObjectWithPath<ClientData>.Instance.menus.GetMenuByType(state.GetType());
            if (popupRef != null)
            {
                WaitForObjLoadRequest<GameObject> request = new WaitForObjLoadRequest<GameObject>(popupRef);
                yield return request;

                prefab = request.Result;
            }

            // The instance is parented to menuIn right away, so it is a child of menuIn before the
            // transition starts.
            var menu = (prefab) ? Instantiate(prefab, menuIn.gameObject.transform, false).GetComponent<MenuBehaviourBase>() : null;

            if (!menu)
            {
                promise?.Reject(new Exception("No Menu Behaviour found!"));
                yield break;
            }

            try
            {
                menu.Init(state);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // The failed instance is destroyed, so only the previous menu stays under menuIn.
                Destroy(menu.gameObject);
                promise?.Reject(e);
                yield break;
            }

            // The previous menu is closed only after the new one initializes, so a failed load
            // leaves it running. It is destroyed later, once the transition has moved it into
            // menuOut.
            if (activeMenuBehaviour != null)
            {
                activeMenuBehaviour.Close();
            }

            activeMenuBehaviour = menu;
            activeMenu = state;

            EventManager.Instance.Send(new MenuChangedEvent(state, MenuChangedEvent.EventType.INITIALIZED));
            EventManager.Instance.Send(new MenuLoadedEvent(menu.gameObject.name));

            promise?.Resolve(menu);
        }

        /// <summary>
        /// The four edge calls zero every inset and size. The final anchor assignment turns that
        /// zero-size rect into one that stretches over its whole parent.
        /// </summary>
        private void ResetRect(RectTransform rect)
        {
            if (rect == null) { return; }

            rect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 0);
            rect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, 0, 0);
            rect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, 0);
            rect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 0);
            rect.anchorMin = new Vector2(0, 0);
            rect.anchorMax = new Vector2(1, 1);
        }

        /// <summary>
        /// Caller passes the freshly loaded menu. fromRight picks the slide direction, and
        /// isDefault skips the animation for the first menu.
        /// </summary>
        private IEnumerator AnimateMenuTransition(MenuBehaviourBase menuInstance, bool fromRight = true, bool isDefault = false)
        {
            #region DOTween bullshittery
            menuInTween?.Kill();
            menuOutTween?.Kill();
            #endregion

            EventManager.Instance.Send(new MenuChangedEvent(menuInstance.BaseState, MenuChangedEvent.EventType.TRANSITION_BEGIN));

            // Clears anything left in menuOut by a transition that was stopped before its cleanup
            // step.
            ClientUtils.DestroyChildren(menuOut.gameObject.transform);

            // This loop moves every child of menuIn, including the new instance created by
            // LoadMenu, which is why the next step parents the new menu back.
            foreach (Transform t in menuIn.transform)
            {
                t.SetParent(menuOut.gameObject.transform, false);
                ResetRect(t.GetComponent<RectTransform>());
            }

            #region Let's add the new one on what was the In...
            menuInstance.transform.SetParent(menuIn.gameObject.transform, false);

            if (!isDefault)
            {
                ResetRect(menuInstance.GetComponent<RectTransform>());

                // Example: menuIn is 800 wide, so offset is 1000. With fromRight, menuIn starts at
                // x=1000 and eases to 0 while menuOut eases from 0 to -1000. From the left, the
                // signs flip.
                float offset = menuIn.rect.width * 1.25f;
                menuIn.anchoredPosition = new Vector2((!fromRight) ? -offset : offset, menuIn.anchoredPosition.y);
                menuInTween = menuIn.DOAnchorPosX(0f, TRANSITION_SPEED).SetEase(Ease.OutCubic);

                menuOut.anchoredPosition = new Vector2(0f, menuOut.anchoredPosition.y);
                menuOutTween = menuOut.DOAnchorPosX((!fromRight) ? offset : -offset, TRANSITION_SPEED).SetEase(Ease.OutCubic);

                yield return menuInTween.WaitForCompletion();
            }

            // Runs after the tween, or at once for the default menu, and destroys the outgoing
            // menu objects.
            ClientUtils.DestroyChildren(menuOut.gameObject.transform);

            menuInstance.OnReady();

            menuInTween = null;
            menuOutTween = null;

            EventManager.Instance.Send(new MenuChangedEvent(menuInstance.BaseState, MenuChangedEvent.EventType.TRANSITION_END));
            #endregion
        }
        
        /// <summary>
        /// Stores the current state as the only history entry, then closes and destroys the active
        /// menu. StartLastMenuState can then reopen it.
        /// </summary>
        public void ClearMenu()
        {
            if (activeMenu != null)
            {
                history.Clear();
                history.Push(activeMenu);
            }
            if (activeMenuBehaviour != null)
            {
                activeMenuBehaviour.Close();
                Destroy(activeMenuBehaviour.gameObject);
            }
            activeMenuBehaviour = null;
            activeMenu = null;
        }

        public IPromise<MenuBehaviourBase> StartMenu(MenuState state)
        {
            var promise = new Promise<MenuBehaviourBase>();
            ShowMenu(state, promise);
            return promise;
        }

        Coroutine currentco = null;
        /// <summary>
        /// Direction and isDefault are computed from the menu active when the call is made, not
        /// when loading ends. Example: current SortOrder 1 and new 2 slides from the right; new 0
        /// slides from the left.
        /// </summary>
        private void ShowMenu(MenuState state, Promise<MenuBehaviourBase> promise)
        {
            bool fromRight = activeMenuBehaviour == null || state.SortOrder > activeMenuBehaviour.BaseState.SortOrder;
            bool isDefault = activeMenuBehaviour == null;

            // The continuation is attached before LoadMenu starts, so a resolved promise always
            // triggers the transition.
            promise.Then(x =>
            {
                // A newer transition replaces a running one; AnimateMenuTransition also kills its
                // tweens and clears menuOut.
                if (currentco != null)
                    StopCoroutine(currentco);
                currentco = StartCoroutine(AnimateMenuTransition(x, fromRight, isDefault));
            });

            StartCoroutine(LoadMenu(state, promise));
        }

        public bool HasActiveStateOfType<T>() where T : MenuState
        {
            return activeMenuBehaviour is MenuBehaviour<T>;
        }

        public bool HasHistory
        {
            get { return history.Count > 0; }
        }

        /// <summary>
        /// Pops the saved state, so a second call without another ClearMenu returns a rejected
        /// promise.
        /// </summary>
        public IPromise<MenuBehaviourBase> StartLastMenuState()
        {
            if (!HasHistory)
                return Promise<MenuBehaviourBase>.Rejected(new Exception("No State to start!"));

            return StartMenu(history.Pop());
        }
    }
}
