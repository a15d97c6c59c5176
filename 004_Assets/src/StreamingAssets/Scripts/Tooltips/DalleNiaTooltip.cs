/*
 * Attaches tooltip text to a GameObject. AddTooltip adds or reuses the component and stores a
 * description and optional title, and Awake makes sure a TooltipEventReceiver sits beside it.
 * CreateTooltip builds the visible tooltip from a prefab when asked through ITooltipHandler.
 * RemoveTooltip strips all three tooltip components from an object.
 */
using DalleNia.Tooltips;
using DalleNia.UI;
using UnityCommon.Singleton;
using UnityEngine;

namespace DalleNia.Tooltips
{
    public class DalleNiaTooltip : MonoBehaviour, ITooltipHandler
    {
        LocalizedString descriptionText;
        LocalizedString titleText;
        GameObject toolTip;

        TooltipEventReceiver reciever;

        protected virtual void Awake()
        {
            reciever = gameObject.GetComponent<TooltipEventReceiver>();

            if (reciever == null)
                reciever = gameObject.AddComponent<TooltipEventReceiver>();
        }

        protected void OnDestroy()
        {
            // Destroys the receiver even when it existed before this component's Awake ran.
            Destroy(reciever);
        }

        void Init(LocalizedString descriptionText, LocalizedString titleText = null)
        {
            this.descriptionText = descriptionText;
            this.titleText = titleText;
        }

        public GameObject CreateTooltip()
        {
            // A title selects the full prefab; without a title the basic prefab is used.
            toolTip = Instantiate(titleText != null ? TooltipManager.Instance.toolTipPrefab : TooltipManager.Instance.toolTipBasicPrefab);
            Tooltip tooltip = toolTip.GetComponent<Tooltip>();

            // With no description, the object's name plus "_tooltip" is shown instead, with no
            // title.
            if (string.IsNullOrEmpty(descriptionText) == true)
            {
                tooltip.Init(gameObject.name + "_tooltip", null);
            }
            else
            {
                tooltip.Init(descriptionText, titleText);
            }

            return toolTip;
        }

        public static DalleNiaTooltip AddTooltip(GameObject go, LocalizedString descriptionText, LocalizedString titleText = null)
        {
            DalleNiaTooltip comp = go.GetComponent<DalleNiaTooltip>();
            if (comp == null)
            {
                comp = go.AddComponent<DalleNiaTooltip>();
            }

            // Calling this again on the same object just replaces its texts.
            comp.Init(descriptionText, titleText);

            return comp;
        }

        public static void RemoveTooltip(GameObject go)
        {
            TooltipTarget target = go.GetComponent<TooltipTarget>();
            if (target != null)
            {
                // Destroy is deferred to the end of the frame, so these components still exist
                // until then.
                Destroy(target);
            }

            TooltipEventReceiver reciever = go.GetComponent<TooltipEventReceiver>();
            if (reciever != null)
            {
                Destroy(reciever);
            }

            DalleNiaTooltip comp = go.GetComponent<DalleNiaTooltip>();
            if (comp != null)
            {
                Destroy(comp);
            }
        }
    }
}
