/*
 * Deploy countdown shown over a unit. After Init sets the total, Update adds unscaled frame time
 * and passes the elapsed fraction to UpdateDeployTimer. That method fills the icon and turns the
 * clock hand until the fraction reaches 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnitDeployTimer : MonoBehaviour {

    public GameObject deployIcon;
    public Image deployFillIcon;
    public Image timerHand;
    private float deployTimeTotal;
    private float deployTimeCurr;


    void Awake()
    {       
        // Faces the camera only once, on wake.
        RotateTowardsCamera();
        deployFillIcon.fillAmount = 0f;
    }

    void Update()
    {
        // Unscaled time keeps counting while Time.timeScale is changed or zero.
        deployTimeCurr += Time.unscaledDeltaTime;
        UpdateDeployTimer(deployTimeCurr / deployTimeTotal);
    }

    public void Init(float deployTime_)
    {
        deployTimeTotal = deployTime_;
        deployTimeCurr = 0f;
    }

    public void UpdateDeployTimer(float amount)
    {
        // Once elapsed time reaches the total, updates stop and the display keeps its last partial
        // value.
        if (amount >= 1.0f)
            return;

        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        if (!deployIcon.activeSelf)
            deployIcon.SetActive(true);
        deployFillIcon.fillAmount = amount;

        // For example, with a 4 s total, 1 s in gives amount 0.25, a quarter fill and the hand at
        // -90° about z.
        timerHand.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, -360.0f * amount);
    }

    public void RotateTowardsCamera()
    {
        transform.rotation = Quaternion.LookRotation(Camera.main.transform.forward, Camera.main.transform.up);
    }
}
