/*
 * Drives a draggable card image: a click toggles selection, shown as blue versus white, and a drag
 * follows the mouse and then snaps back to where it started.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CardUI : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public Action<int> OnSelected;

    public Image image;

    /// <summary>
    /// Tracks selection so CardSelected can toggle it.
    /// </summary>
    bool m_selected;

    Vector3 startPosition;

    public void CardSelected()
    {
        if (m_selected)
            Deselect();
        else
            Select();
    }

    public void Select()
    {
        m_selected = true;
        image.color = Color.blue;
    }

    public void Deselect()
    {
        m_selected = false;
        image.color = Color.white;
    }

    public void Play()
    {
        // Hides the card rather than destroying it.
        transform.gameObject.SetActive(false);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        image.color = Color.blue;
        startPosition = transform.position;
        // Turning off raycast blocking during the drag lets pointer events reach objects under the
        // card; this needs a CanvasGroup on the same object.
        GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Keeps the card 5 units above the cursor's screen position.
        transform.position = Input.mousePosition +  Vector3.up * 5;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // A drop always ends deselected, whatever the state before the drag.
        Deselect();

        GetComponent<CanvasGroup>().blocksRaycasts = true;
        transform.position = startPosition;
    }
}
