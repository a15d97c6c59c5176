/*
 * Displays one level-up unlock banner. Awake hides all three display objects, and Init then shows
 * one of them. CRATE shows the crate object. ARENA, EVENTS and DAILY_GOALS share the unlock
 * object, each with its own localized label. Any other value shows the HEG object. Init only
 * activates objects and never hides them.
 */
using System;

using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace DalleNia.UI.Menus
{
    public class UILevelUpUnlock : MonoBehaviour
    {
        public enum LevelUpUnlock
        {
            HEG,
            CRATE,
            ARENA,
            EVENTS,
            DAILY_GOALS
        }
        // callbacks
        
        public Action<UIModStat> infoButtonClicked;

        [SerializeField] GameObject hegObj;
        [SerializeField] GameObject crateObj;
        [SerializeField] GameObject unlockObj;
        [SerializeField] TextMeshProUGUI unlockObjLabel;

        /// <summary>
        /// Hiding everything here means only the object Init enables is shown, provided Init runs
        /// after Awake.
        /// </summary>
        void Awake()
        {
            hegObj.SetActive(false);
            crateObj.SetActive(false);
            unlockObj.SetActive(false);
        }

        public void Init(LevelUpUnlock unlockType)
        {
            switch (unlockType)
            {
                case LevelUpUnlock.CRATE:
                    crateObj.gameObject.SetActive(true);
                    break;
                    
                case LevelUpUnlock.ARENA:
                    unlockObj.gameObject.SetActive(true);
                    unlockObjLabel.text = "ARENA_UNLOCKED".Localize_Get();
                    break;
                
                case LevelUpUnlock.EVENTS:
                    unlockObj.gameObject.SetActive(true);
                    unlockObjLabel.text = "EVENTS_UNLOCKED".Localize_Get();
                    break;
                
                case LevelUpUnlock.DAILY_GOALS:
                    unlockObj.gameObject.SetActive(true);
                    unlockObjLabel.text = "DAILY_GOALS_UNLOCKED".Localize_Get();
                    break;
                // Reached by HEG and by any value outside the enum, since HEG has no case of its
                // own.
                default:
                    hegObj.gameObject.SetActive(true);
                    break;
            }
        }
    }
}
