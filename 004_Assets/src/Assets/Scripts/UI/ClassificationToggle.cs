/*
 * Wraps a Toggle and reports the class filter it stands for. GetClassType returns the value that
 * CharacterList.FilterCards expects.
 */
using DalleNia.State;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI
{
    [RequireComponent(typeof(Toggle))]
    public class ClassificationToggle : MonoBehaviour
    {
        [SerializeField]
        private GameAbilityData.ClassType classType;

        [SerializeField]
        private bool showAll;


        public Toggle m_Toggle { get; private set; }

        private void Awake()
        {
            m_Toggle = GetComponent<Toggle>();
        }

        public bool IsOn()
        {
            return m_Toggle.isOn;
        }

        public GameAbilityData.ClassType Difficulty()
        {
            return classType;
        }

        public int GetClassType()
        {
            // showAll yields -1, which means no class filter is applied.
            return (showAll == true) ? -1 : (int)classType;
        }
    }
}
