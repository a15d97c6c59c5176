using DalleNia.Events;
using Sirenix.OdinInspector;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace DalleNia.Tutorial {
    public class GenericTutorialEvent : EventBase {}


	[HideMonoScript]
    public abstract class TutorialEventData : ScriptableObject {
	    public virtual bool HandleEvent(EventBase e) {
		    return true;
		}
	}
}
