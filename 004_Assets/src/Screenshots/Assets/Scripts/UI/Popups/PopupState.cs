/*
 * Per-popup data with a link to its queue and two events: OnClose fires when closing starts, and
 * OnClosed fires after the close animation, before the manager removes the popup.
 */
using System;
using DalleNia.UI;
using DalleNia.UI.Popups;
using UnityEngine;
namespace DalleNia.UI.Popups
{
	public class PopupState
	{
		public PopupStateMachine StateMachine
		{
			get; private set;
		}
		public event Action<PopupState> OnClose;
		public event Action<PopupState> OnClosed;
		public void SetStateMachine(PopupStateMachine sm)
		{
			StateMachine = sm;
		}
		public void Closed()
		{
			if ((object)OnClosed == null)
			{
			}
			else
			{
				OnClosed.Invoke(this);
			}
		}
		public void Close()
		{
			if ((object)OnClose == null)
			{
			}
			else
			{
				OnClose.Invoke(this);
			}
		}
		public bool enableWorldLowpass = true;
	}
}
