using System;
using System.Collections.Generic;
using DalleNia.Events;
using UnityCommon.Singleton;

namespace DalleNia {
	public class EventManager : SingletonBehaviour<EventManager> {
		public delegate void EventDelegate<T>( T e ) where T : EventBase;

		class Listener {
			public Delegate key;
			public Action<EventBase> invoke;
		}

		readonly Dictionary<Type, List<Listener>> listeners = new Dictionary<Type, List<Listener>>();

		public void Subscribe<T>( EventDelegate<T> del ) where T : EventBase {
			List<Listener> list;
			if( !listeners.TryGetValue( typeof(T), out list ) ) {
				listeners[typeof(T)] = list = new List<Listener>();
			}
			if( !list.Exists( x => x.key.Equals( del ) ) ) {
				list.Add( new Listener { key = del, invoke = e => del( (T)e ) } );
			}
		}

		public void Unsubscribe<T>( EventDelegate<T> del ) where T : EventBase {
			List<Listener> list;
			if( listeners.TryGetValue( typeof(T), out list ) ) {
				list.RemoveAll( x => x.key.Equals( del ) );
			}
		}

		// Delivers to the subscribers of the event's own type and of each of its base types up to EventBase
		public void Send<T>( T e ) where T : EventBase {
			for( Type type = e.GetType(); type != null && typeof(EventBase).IsAssignableFrom( type ); type = type.BaseType ) {
				List<Listener> list;
				if( !listeners.TryGetValue( type, out list ) ) {
					continue;
				}
				foreach( Listener listener in list.ToArray() ) {
					if( list.Contains( listener ) ) {
						listener.invoke( e );
					}
				}
			}
		}
	}
}
