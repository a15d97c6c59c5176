/*
 * Keeps a button non-interactable, and optionally shows a tooltip, until every listed tutorial is
 * completed. Awake checks once. While tutorials remain, RefreshTutorials subscribes to
 * TutorialCompletedEvent so each completion triggers a recheck. Once none remain, the listener is
 * dropped and the object stays enabled.
 */
using System;
using System.Collections.Generic;
using DalleNia.Tutorial;
using UnityEngine;
using UnityEngine.UI;
using UnityCommon.Singleton;
using Sirenix.OdinInspector;
using DalleNia.Events;

namespace DalleNia.Tooltips
{
    public class TutorialDisabler : MonoBehaviour
    {
        public List<TutorialData> requiredTutorials;
        private List<TutorialData> remainingTutorials;
        /// <summary>
        /// Set once the listener has been removed, so later events are ignored and OnDestroy skips
        /// a second unsubscribe.
        /// </summary>
        private bool canRemoveTutorialCompletedEventListener;

        public bool handleButtons;
        private Button but;

        public bool handleToolTip;
        [SerializeField,ShowIf("handleToolTip",true)]
        public string tooltipTextId = string.Empty;

        void Awake()
        {
            but = GetComponent<Button>();
            CheckActivated();
        }

        void OnDestroy()
        {
            if (!canRemoveTutorialCompletedEventListener && SingletonBehaviour<EventManager>.Exists)
            {
                EventManager.Instance.Unsubscribe<TutorialCompletedEvent>(onTutorialComplete);
            }
        }

        void onTutorialComplete(TutorialCompletedEvent e)
        {
            if (canRemoveTutorialCompletedEventListener)
            {
                return;
            }
            CheckActivated();
        }

        void CheckActivated()
        {
            RefreshTutorials();
            // With no requirements, remainingTutorials is never built, and the short-circuit keeps
            // it from being read.
            bool all = this.requiredTutorials == null ||
                        this.requiredTutorials.Count == 0 || remainingTutorials.Count == 0;

            if (all)
            {
                canRemoveTutorialCompletedEventListener = true;
                UnityCommon.Singleton.SingletonBehaviour<EventManager>.Instance.Unsubscribe<TutorialCompletedEvent>(onTutorialComplete);
                enable();
            }
            else
            {
                disable();
            }
        }

        private void RefreshTutorials()
        {
            // Remove all completed and create list of remaining
            if (this.requiredTutorials != null && this.requiredTutorials.Count > 0)
            {
                // Rebuilt on every check; null entries are skipped and so never block.
                remainingTutorials = new List<TutorialData>();
                foreach (var requiredTutorial in requiredTutorials)
                {
                    if (requiredTutorial != null && !AccountManager.Current.HasTutorialCompleted(requiredTutorial.ID))
                    {
                        remainingTutorials.Add(requiredTutorial);
                    }
                }

                if (remainingTutorials.Count > 0)
                {
                    EventManager.Instance.Subscribe<TutorialCompletedEvent>(onTutorialComplete);
                }
            }
        }

        /// <summary>
        /// Makes the button interactable when handleButtons is set and removes the tooltip when
        /// handleToolTip is set; disable does the reverse, adding the tooltip with tooltipTextId.
        /// </summary>
        void enable()
        {
            if (handleButtons && but != null)
            {
                but.interactable = true;
            }

            if (handleToolTip)
            {
                DalleNiaTooltip.RemoveTooltip(this.gameObject);
            }
        }
        void disable()
        {
            if (handleButtons && but != null)
            {
                but.interactable = false;
            }

            if (handleToolTip)
            {
                DalleNiaTooltip.AddTooltip(this.gameObject, tooltipTextId);
            }
        }
        
    }
}
