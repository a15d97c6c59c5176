using UnityEngine;

namespace DalleNia.Events {
	public abstract class GameObjectIntentEventBase : EventBase {
		public GameObject gameObjectIntent;
	}
}
