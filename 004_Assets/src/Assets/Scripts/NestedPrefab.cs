/*
 * Edit-mode helper that replaces this object's children with one instance of prefab, flagged
 * DontSave so the instance is not written into the scene. In play mode the component removes
 * itself at Awake.
 */
using DalleNia;
using UnityEngine;

[ExecuteInEditMode]
public class NestedPrefab : MonoBehaviour
{
    [HideInInspector]
    public GameObject prefab;
    [HideInInspector]
    private ulong timestamp_;

    void Awake()
    {
        if (Application.isPlaying)
        {
            DestroyImmediate(this);
            return;
        }
        
        if (!Application.isPlaying) CreatePrefabInstance();
    }

    private void CreatePrefabInstance()
    {
        if (Application.isPlaying) return;
        
        // Clearing the children first leaves at most one instance after repeated calls.
        KillPrefab();
        if (!gameObject.activeSelf || prefab == null) return;
        
        var go = Instantiate(prefab, transform, false);
        go.hideFlags = HideFlags.DontSave;
        go.transform.localPosition = Vector3.zero;
        ClientUtils.SetLayerRecursively(go, gameObject.layer);
    }

    void KillPrefab()
    {
        ClientUtils.DestroyChildren(transform);
    }

}
