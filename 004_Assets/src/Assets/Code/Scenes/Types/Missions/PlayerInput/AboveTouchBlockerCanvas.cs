using System.Collections.Generic;
using DalleNia;
using DalleNia.Events;
using DalleNia.UI;
using UnityEngine;
using UnityEngine.UI;

public class AboveTouchBlockerCanvas : MonoBehaviour
{
    public class TouchSettings
    {
        public bool disableTouch;
        public bool disableOnClickRemoval;
        public bool doNotAdjustDraggables;
    }

    private TouchSettings settings;
    private Canvas canvas;
    private bool addedCanvas, oldOverrideSorting;
    private int oldSortingOrder;
    private GraphicRaycaster raycaster;
    private Button button;
    private Dictionary<UIDraggable, Transform> draggableRoots = new Dictionary<UIDraggable, Transform>();

    public void Init(TouchSettings touchSettings)
    {
        settings = touchSettings ?? new TouchSettings();
        canvas = GetComponent<Canvas>();
        addedCanvas = canvas == null;
        if (addedCanvas)
        {
            canvas = gameObject.AddComponent<Canvas>();
        }
        oldOverrideSorting = canvas.overrideSorting;
        oldSortingOrder = canvas.sortingOrder;
        canvas.overrideSorting = true;
        canvas.sortingOrder = TouchBlocker.Instance.GetComponent<Canvas>().sortingOrder + 1;
        if (GetComponent<GraphicRaycaster>() == null)
        {
            raycaster = gameObject.AddComponent<GraphicRaycaster>();
        }
        if (!settings.disableTouch)
        {
            button = GetComponentInChildren<Button>();
            if (button != null)
            {
                button.onClick.AddListener(OnTouched);
            }
        }
        if (!settings.doNotAdjustDraggables)
        {
            foreach (UIDraggable draggable in GetComponentsInChildren<UIDraggable>())
            {
                draggableRoots[draggable] = draggable.dragParentRoot;
                draggable.dragParentRoot = transform;
            }
        }
    }

    private void OnTouched()
    {
        EventManager.Instance.Send(new TargetTouchedEvent());
    }

    public void revertAndDestroy(bool touched)
    {
        if (touched && settings.disableOnClickRemoval)
        {
            return;
        }
        if (button != null)
        {
            button.onClick.RemoveListener(OnTouched);
        }
        foreach (KeyValuePair<UIDraggable, Transform> pair in draggableRoots)
        {
            if (pair.Key != null)
            {
                pair.Key.dragParentRoot = pair.Value;
            }
        }
        if (raycaster != null)
        {
            Destroy(raycaster);
        }
        if (addedCanvas)
        {
            Destroy(canvas);
        }
        else
        {
            canvas.overrideSorting = oldOverrideSorting;
            canvas.sortingOrder = oldSortingOrder;
        }
        Destroy(this);
    }
}
