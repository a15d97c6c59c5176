/*
 * Turns the target about its local Y axis as a pointer drags across, taking BaseEventData so it
 * can be bound to event-trigger callbacks.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace DalleNia.UI
{
	public class UIRotateTransform : MonoBehaviour
	{
		public Transform targetTransform;

		[Range(0, 1)]
		public float sensitivity = 0.35f;

		public void DoTheDragThing(BaseEventData data)
		{
			PointerEventData pointerData = data as PointerEventData;

			var euler = targetTransform.localRotation.eulerAngles;
			// Data must be PointerEventData; a 10-pixel drag to the right at 0.35 turns the target
			// by −3.5 degrees.
			euler.y -= pointerData.delta.x * sensitivity;
			targetTransform.localRotation = Quaternion.Euler(euler);
		}
	}
}
