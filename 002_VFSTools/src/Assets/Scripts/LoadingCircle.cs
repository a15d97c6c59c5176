using UnityEngine;
using UnityEngine.UI;

public class LoadingCircle : MonoBehaviour
{
    private RectTransform rectComponent;
    /// <summary>
    /// Degrees per second about z. Negative spins clockwise, a little over one turn per second
    /// regardless of frame rate.
    /// </summary>
    float rotateSpeed = -400f;

    // Use this for initialization
    void Start ()
    {    
        rectComponent = GetComponent<RectTransform>();
    }
    
    // Update is called once per frame
    void Update ()
    {
        rectComponent.Rotate(0f, 0f, rotateSpeed * Time.deltaTime);
    }
}
