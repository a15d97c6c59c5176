using DalleNia.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia
{
    public class EnergyBar : MonoBehaviour
    {
        [SerializeField]
        private Image fillImage;
        [SerializeField]
        private TMP_Text energyLabel;

        private float energy;
        public float Energy
        {
            get { return energy; }
            set
            {
                energy = value;
                fillImage.fillAmount = Mathf.Clamp01(energy / GameConstants.MAX_ENERGY);
                energyLabel.text = Mathf.FloorToInt(Mathf.Max(0f, energy)).ToString();
            }
        }
    }
}
