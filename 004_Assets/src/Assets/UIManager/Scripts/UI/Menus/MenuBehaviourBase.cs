/*
 * Base for menu components: Init stores the MenuState, OnReady is an empty hook for subclasses,
 * and Close stops the object blocking raycasts before telling the state it closed. The generic
 * subclass sends the untyped Init through a cast to T, so State returns the same stored object,
 * typed.
 */
using SOLVEDEX;
using DG.Tweening;
using UnityEngine;
using RentaLia.EventSystems;
using DalleNia.UI.Popups;

namespace DalleNia.UI.Menus
{
    public class MenuBehaviourBase : MonoBehaviour
    {
        protected MenuState menuState;

        public MenuState BaseState { get { return menuState; } }

        public virtual void Init(MenuState state)
        {
            menuState = state;
        }

        public virtual void OnReady()
        {
        }

        public virtual void Close()
        {
            CanvasGroup canvasGroup = gameObject.AddComponent<CanvasGroup>();
            canvasGroup.blocksRaycasts = false;

            menuState.Closed();
        }
    }

    public class MenuBehaviour<T> : MenuBehaviourBase where T : MenuState
    {
        public T State
        {
            get
            {
                return (T) menuState;
            }
            private set
            {
                menuState = value;
            }
        }

        public sealed override void Init(MenuState state)
        {
            // If state is not a T, this cast throws InvalidCastException.
            Init((T) state);
        }

        public virtual void Init(T state)
        {
            base.Init(state);
        }
    }
}
