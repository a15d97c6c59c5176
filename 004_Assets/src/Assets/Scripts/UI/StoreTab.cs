/*
 * Shows the arrow and frame only while the tab is selected.
 */
using UnityEngine;

public class StoreTab : DalleNia.UI.UITab
{
    public GameObject activeArrow;
    public GameObject activeFrame;

    protected override void Refresh()
    {
        base.Refresh();
        activeArrow.SetActive(Selected);
        activeFrame.SetActive(Selected);
    }
}
