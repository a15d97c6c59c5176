using DalleNia.UI;
using DalleNia.Tooltips;
using System;
using System.Collections.Generic;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DalleNia
{
    /// <summary>
    /// Keeps one entry per TooltipTarget, and spawns or destroys that target's tooltip object on
    /// request.
    /// </summary>
    public class TooltipManager : SingletonBehaviour<TooltipManager>
    {
        /// <summary>
        /// Internal data associated with the tooltip.
        /// </summary>
        private struct TooltipData
        {
            /// <summary>
            /// Handler that created the tooltip.
            /// </summary>
            public ITooltipHandler handler;

            /// <summary>
            /// Game object currently associated with the tooltip.
            /// </summary>
            public GameObject gameObject;

            /// <summary>
            /// Creates tooltip data.
            /// </summary>
            /// <param name="handler">Tooltip handler to bind.</param>
            public TooltipData(ITooltipHandler handler)
            {
                this.handler = handler;
                gameObject = null;
            }
        }
               
        public RectTransform tooltipHolder;
        public GameObject toolTipPrefab;
        public GameObject toolTipBasicPrefab;

        /// <summary>
        /// TooltipData is a struct and is copied out, so changes must be written back with
        /// registeredObjects[target] = data.
        /// </summary>
        private Dictionary<TooltipTarget, TooltipData> registeredObjects = new Dictionary<TooltipTarget, TooltipData>();

        void Awake()
        {
            // Survives scene loads, so registrations persist across scenes until Unregister is
            // called.
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Creates a tooltip for an object.
        /// </summary>
        /// <param name="target">Target to create tooltip for.</param>
        /// <param name="position">Position of the tooltip.</param>
        public void CreateTooltip(TooltipTarget target, Vector2 position)
        {
            if (LoadingScreen.Instance.IsClosed)
                return;

            TooltipData data;
            // Unregistered targets are ignored.
            if (registeredObjects.TryGetValue(target, out data) == false)
                return;
            
            data.gameObject = data.handler.CreateTooltip();
            // Passing false keeps the prefab's local layout under tooltipHolder.
            data.gameObject.transform.SetParent(TooltipManager.Instance.tooltipHolder.transform, false);
            data.gameObject.transform.localScale = Vector3.one;

            // Position the tooltip and clamp it to the canvas
            RectTransform canvasTransform = TooltipManager.Instance.tooltipHolder;

            RectTransform tooltipTransform = data.gameObject.GetComponent<RectTransform>();

            // Scales screen pixels to canvas units. On a 1920 px wide screen with a 960 wide
            // canvas, x = 480 becomes 240.
            position = new Vector2( position.x / Screen.width * canvasTransform.rect.width, position.y / Screen.height * canvasTransform.rect.height);

            Vector2 newTooltipPosition = position;
            Vector2 paddingOffset = new Vector2( 0, 100);

            // Moves the origin from the bottom-left corner to the canvas centre. With a 960 by 540
            // canvas, (240, 100) becomes (-240, -170).
            newTooltipPosition.x = position.x - (canvasTransform.rect.width / 2);
            newTooltipPosition.y = position.y - (canvasTransform.rect.height / 2);

            // In the lower half the tooltip goes above the point, and in the upper half below it.
            // Either way it is offset by half its height plus 100.
            if (position.y < canvasTransform.rect.height / 2)
            {
                newTooltipPosition.y = newTooltipPosition.y + (tooltipTransform.rect.height / 2) + paddingOffset.y;
                data.gameObject.GetComponent<Tooltip>().SetTop(false);
            }
            else
            {
                newTooltipPosition.y = newTooltipPosition.y - (tooltipTransform.rect.height / 2) - paddingOffset.y;
                data.gameObject.GetComponent<Tooltip>().SetTop(true);
            }

            tooltipTransform.anchoredPosition = newTooltipPosition;
            // Limits that keep the tooltip's rect inside the canvas rect.
            Vector3 minPosition = canvasTransform.rect.min - tooltipTransform.rect.min;
            Vector3 maxPosition = canvasTransform.rect.max - tooltipTransform.rect.max;

            newTooltipPosition.x = Mathf.Clamp(tooltipTransform.localPosition.x, minPosition.x, maxPosition.x);
            newTooltipPosition.y = Mathf.Clamp(tooltipTransform.localPosition.y, minPosition.y, maxPosition.y);

            // The arrows shift by however far clamping moved the tooltip, so they still point at
            // the original x.
            data.gameObject.GetComponent<Tooltip>().SetArrowOffset(tooltipTransform.localPosition.x - newTooltipPosition.x);

            tooltipTransform.anchoredPosition = newTooltipPosition;

            // Update reference
            registeredObjects[target] = data;
        }

        public bool ToolTipExists( TooltipTarget target)
        {
            TooltipData data;
            if (registeredObjects.TryGetValue(target, out data) == false)
                return false;

            // A registered target with no open tooltip, or with one Unity has destroyed, reports
            // false.
            if(data.gameObject == null)
            {
                return false;
            }

            return true;
        }

        public void RemoveAllTooltips()
        {
            foreach (KeyValuePair<TooltipTarget, TooltipData> item in registeredObjects)
            {
                TooltipData data = item.Value;

                if (data.gameObject != null)
                    Destroy(data.gameObject);

                data.gameObject = null;
            }
        }

        /// <summary>
        /// Removes a tooltip for an object if its open.
        /// </summary>
        /// <param name="target">Target to remove tooltip for.</param>
        public void RemoveTooltip(TooltipTarget target)
        {
            TooltipData data;
            if (registeredObjects.TryGetValue(target, out data) == false)
                return;

            if (data.gameObject != null)
                Destroy(data.gameObject);

            // Written back so ToolTipExists reports false afterwards.
            data.gameObject = null;
            registeredObjects[target] = data;
        }

        /// <summary>
        /// Registers a tooltip for an object to be spawned when selected.
        /// </summary>
        /// <param name="target">Target to register for.</param>
        /// <param name="handler">Handler to create the tooltip when selected.</param>
        public void Register(TooltipTarget target, ITooltipHandler handler)
        {
            // Registering a target twice throws, so Unregister it first.
            if (registeredObjects.ContainsKey(target))
                throw new Exception("Object " + target + " already registered for tooltips!");

            registeredObjects.Add(target, new TooltipData(handler));
        }

        /// <summary>
        /// Unregisters a tooltip.
        /// </summary>
        /// <param name="target">Target to unregister.</param>
        public void Unregister(TooltipTarget target)
        {
            // An open tooltip is not destroyed here. RemoveTooltip closes it.
            registeredObjects.Remove(target);
        }
    }
}
