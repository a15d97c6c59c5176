/*
 * Plays the tutorial finger animation at a given spot: StartTouch places the finger at startPos on
 * the canvas plane, then sets the lerper's path and the animator trigger for the mode. POINT has
 * no case, so the finger is only placed.
 */
using DalleNia.Events;
using UnityCommon.Singleton;
using UnityEngine;

namespace DalleNia.UI
{
    public class TutorialFinger : MonoBehaviour
    {
        public Animator animator;
        public Lerper fingerLerper;

        public enum Mode
        {
            TAP,
            DRAG_UP,
            POINT,
            DRAG_TO,
        };
        
        public class FingerData
        {
            public bool enabled;
            public Mode mode;
            public Vector2 startPos = Vector2.zero;
            public Vector2 deltaPos = Vector2.zero;
        }

        public void StartTouch(FingerData fingerData)
        {
            gameObject.transform.position = fingerData.startPos;
            // Local z is zeroed after the world placement so the finger lies flat in its parent
            // canvas.
            gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y, 0);
            fingerLerper.origin = Vector3.zero;

            switch (fingerData.mode)
            {
                case Mode.TAP:
                    fingerLerper.target = new Vector2(50, 50);
                    animator.SetFloat("TimeScale", 1);
                    animator.SetTrigger("Tap");
                    break;
                case Mode.DRAG_UP:
                    DoDrag(new Vector2(0, 250));
                    break;
                case Mode.DRAG_TO:
                    DoDrag(fingerData.deltaPos);
                    break;
            }
        }
        
        private void DoDrag(Vector2 pos)
        {
            fingerLerper.target = pos;
            // Playback speed is 200 divided by the drag length, so longer drags play slower:
            // DRAG_UP's 250 gives 0.8.
            animator.SetFloat("TimeScale", 200 / fingerLerper.target.magnitude);
            animator.SetTrigger("Drag");
        }
    }
}
