using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DalleNia.Tooltips
{
    public class TooltipEventReceiver : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        TooltipTarget target;

        void Start()
        {
            target = GetComponent<TooltipTarget>();
            if (target == null)
                target = gameObject.AddComponent<TooltipTarget>();

            TooltipManager.Instance.Register(target, GetComponent<ITooltipHandler>());
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (target != null && !TooltipManager.Instance.ToolTipExists(target))
                TooltipManager.Instance.CreateTooltip(target, eventData.position);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (target != null)
                TooltipManager.Instance.RemoveTooltip(target);
        }

        void OnDestroy()
        {
            if ((object)target == null || !SingletonBehaviour<TooltipManager>.Exists)
                return;

            TooltipManager.Instance.RemoveTooltip(target);
            TooltipManager.Instance.Unregister(target);
        }
    }
}
