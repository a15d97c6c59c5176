/*
 * Shows a mission checkpoint's state by toggling its active, completed and progress indicator
 * objects.
 */
using UnityEngine;

public class MissionCheckPoint : MonoBehaviour
{
    [SerializeField]
    GameObject active;

    [SerializeField]
    GameObject completed;

    [SerializeField]
    GameObject[] progressIndicators;

    public void Activate()
    {
        active.SetActive(true);
    }

    public void Completed()
    {
        active.SetActive(false);
        completed.SetActive(true);
    }

    public void UpdateProgressIndicators(float progress)
    {
        // progress in 0..1 picks an indicator: 0.5 with 5 indicators gives (int)(0.5 * 4) = 2;
        // earlier ones are not switched off here.
        int activeIndex = (int)(progress * (progressIndicators.Length - 1));
        progressIndicators[activeIndex].SetActive(true);
    }
}
