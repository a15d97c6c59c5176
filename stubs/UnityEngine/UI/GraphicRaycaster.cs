// Stand-in for UnityEngine.UI.GraphicRaycaster: the graphics of its canvas that take raycasts and whose rect holds
// the screen point, the frontmost (last in the hierarchy) first.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        Canvas canvas { get { return GetComponent<Canvas>(); } }

        public override Camera eventCamera
        {
            get { var c = canvas; return c == null || c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera; }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var c = canvas;
            if (c == null) return;
            c.Fit();
            var cam = eventCamera;
            var graphics = c.GetComponentsInChildren<Graphic>();
            for (int depth = graphics.Length - 1; depth >= 0; depth--)
            {
                var g = graphics[depth];
                if (!g.raycastTarget || g.GetComponentInParent<Canvas>() != c) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam) || !g.Raycast(eventData.position, cam)) continue;
                float distance = cam == null ? 0f : Vector3.Dot(cam.transform.forward, g.transform.position - cam.transform.position);
                if (distance < 0f) continue;
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject, module = this, distance = distance, index = resultAppendList.Count, depth = depth,
                    sortingOrder = c.sortingOrder, screenPosition = eventData.position
                });
            }
        }
    }
}
