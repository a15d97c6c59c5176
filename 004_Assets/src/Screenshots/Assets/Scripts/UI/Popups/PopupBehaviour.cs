/*
 * Typed base for popup behaviours: State casts the stored state to T, and the sealed untyped Init
 * casts and forwards to the virtual typed Init, throwing if the state is not a T.
 */
using DalleNia.UI.Popups.States;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;
namespace DalleNia.UI.Popups
{
	public class PopupBehaviour<T> : PopupBehaviourBase where T : PopupState
	{
		public T State
		{
			get
			{
				return (T)(this.popupState);
			}
			private set
			{
				this.popupState = value;
			}
		}
		public override PopupStateMachine StateMachine
		{
			get
			{
				T state;
				state = this.State;
				return state.StateMachine;
			}
		}
		public sealed override void Init(PopupState state)
		{
			this.Init((T)state);
		}
		public virtual void Init(T state)
		{
			base.Init(state);
		}
	}
}
