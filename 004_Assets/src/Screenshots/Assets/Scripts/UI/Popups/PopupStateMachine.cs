/*
 * A first-in, first-out queue of popup states that PopupManager shows one at a time. QueuePopup
 * links each state back to this machine, and DequeuePopup returns null when the queue is empty.
 * IsDone is checked after each popup closes, and End then fires OnEnded once the queue has
 * drained.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DalleNia.UI;
using DalleNia.UI.Popups;
using UnityCommon.Singleton;
using UnityEngine;
namespace DalleNia.UI.Popups
{
	public class PopupStateMachine
	{
		public event Action OnEnded;
		public Queue<PopupState> popupQueue
		{
			get; private set;
		}
		public PopupStateMachine()
		{
			popupQueue = new Queue<PopupState>();
		}
		public PopupStateMachine(PopupState state)
		{
			popupQueue = new Queue<PopupState>();
			QueuePopup(state);
		}
		public void QueuePopup(PopupState state)
		{
			state.SetStateMachine(this);
			popupQueue.Enqueue(state);
		}
		public PopupState DequeuePopup()
		{
			PopupState result = null;
			if (popupQueue.Count > 0)
			{
				result = popupQueue.Dequeue();
			}
			return result;
		}
		public bool IsDone()
		{
			return popupQueue.Count == 0;
		}
		public void End()
		{
			if ((object)OnEnded == null)
			{
			}
			else
			{
				OnEnded.Invoke();
			}
		}
	}
}
