/*
 * Plays the inherited click sound when the required Toggle changes value, filtered by a serialized
 * condition: only on turning on, only on turning off, or on every change.
 */
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI.Menus
{
    [RequireComponent(typeof(Toggle))]
    public class ToggleSound : MenuSound
    {
        enum SoundCondition
        {
            TOGGLE_ON,
            TOGGLE_OFF,
            TOGGLE
        }

        Toggle toggle;
        [SerializeField] SoundCondition condition;

        void Awake()
        {
            toggle = GetComponent<Toggle>();
        }

        void Start()
        {
            // The new value is ignored here because OnClick reads toggle.isOn, which already holds
            // the new state when the event fires; Awake must have run first so toggle is set.
            toggle.onValueChanged.AddListener(_ => OnClick());
        }

        public void OnClick()
        {
            var playSound = false;

            switch (condition)
            {
                case SoundCondition.TOGGLE_ON:
                    playSound = toggle.isOn;
                    break;
                case SoundCondition.TOGGLE_OFF:
                    playSound = !toggle.isOn;
                    break;
                case SoundCondition.TOGGLE:
                    playSound = true;
                    break;
            }

            if (playSound)
            {
                SFXManager.Instance.PlayOneShot(clickSfx);
            }
        }
    }
}
