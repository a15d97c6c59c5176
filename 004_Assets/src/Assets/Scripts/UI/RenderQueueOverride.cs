/*
 * Copies the serialized renderQueue value onto this renderer's material once, on Start.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class RenderQueueOverride : MonoBehaviour {
    [SerializeField] int renderQueue;

    void Start() {
        GetComponent<Renderer>().material.renderQueue = renderQueue;
    }

    void Update() { }
}
