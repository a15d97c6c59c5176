/*
 * Edit-mode helper that replaces this object's children with count unsaved copies of prefab, each
 * placed at local origin with unit scale. In play mode the component removes itself at Awake.
 */
using DalleNia;
using UnityEngine;

[ExecuteInEditMode]
public class NestedPrefabList : MonoBehaviour
{
    [HideInInspector]
    public GameObject prefab;
    [HideInInspector]
    public int count = 1;
    [HideInInspector]
    private ulong timestamp_;
    private bool isUIElement;

    void Awake()
    {
        if (Application.isPlaying)
        {
            Destroy(this);
            return;
        }

        // A RectTransform marks this as a UI element, whose layout is refreshed after the copies
        // are added.
        isUIElement = GetComponent<RectTransform>() != null;

        if (!Application.isPlaying) CreatePrefabInstance();
    }

    private void CreatePrefabInstance()
    {
        if (Application.isPlaying) return;

        KillPrefab();
        if (!gameObject.activeSelf || prefab == null) return;

        // A count of zero or less only clears the existing children.
        for (var i = 0; i < count; i++)
        {
            var go = Instantiate(prefab, transform, false);
            go.hideFlags = HideFlags.DontSave;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
        }

        if (isUIElement)
        {
            // Forces canvas layout to rebuild now so the new UI copies are positioned in edit
            // mode.
            Canvas.ForceUpdateCanvases();
        }
    }

    void KillPrefab()
    {
        ClientUtils.DestroyChildren(transform);
    }

}
