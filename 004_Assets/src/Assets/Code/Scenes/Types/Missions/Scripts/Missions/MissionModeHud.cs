/*
 * Switches the mission HUD between a timer and a checkpoint strip and advances checkpoints as
 * waves progress. Init picks the mode and fills activeCheckpoints; ProceedToNextCheckPoint and
 * CheckPointComplete then act on the entry at CurrentWave.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DalleNia
{
    public class MissionModeHud : MonoBehaviour   
    {
        public bool ShowTimer { get; private set; }
        public bool ShowCheckPoints { get; private set; }

        [SerializeField]
        GameObject TimerMode;

        [SerializeField]
        GameObject CheckPointMode;

        [SerializeField]
        List<MissionCheckPoint> CheckPoints;

        /// <summary>
        /// Checkpoints in use, in wave order; their indices need not match CheckPoints, whose last
        /// entry always ends this list.
        /// </summary>
        List<MissionCheckPoint> activeCheckpoints;

        public int CurrentWave { get; private set; }

        void Start()
        {
            ShowTimer = false;
            ShowCheckPoints = false;
        }

        public void Init(bool showCheckPoints, int numCheckPoints)
        {
            ShowTimer = !showCheckPoints;
            ShowCheckPoints = showCheckPoints;

            TimerMode.SetActive(ShowTimer);
            CheckPointMode.SetActive(ShowCheckPoints);

            if (showCheckPoints)
            {
                activeCheckpoints = new List<MissionCheckPoint>();
                CurrentWave = 0;    //index reference, wave 1 has an index of 0

                // Activate first, then the following, then the last in order to evenly space the progresss check points
                activeCheckpoints.Add(CheckPoints[CurrentWave]);
                activeCheckpoints[CurrentWave].gameObject.SetActive(true);
                activeCheckpoints[CurrentWave].Activate();

                // Middle checkpoints come from CheckPoints in order and the last from its end:
                // numCheckPoints 4 with 6 available uses indices 0, 1, 2 and 5.
                for (int i = 1; i < numCheckPoints - 1; i++)
                {
                    activeCheckpoints.Add(CheckPoints[i]);
                    activeCheckpoints[i].gameObject.SetActive(true);
                }
               
                activeCheckpoints.Add(CheckPoints.Last());
                activeCheckpoints.Last().gameObject.SetActive(true);
            }
        }

        public void CheckPointComplete()
        {
            activeCheckpoints[CurrentWave].Completed();        
        }

        public void ProceedToNextCheckPoint(float progress)
        {
            activeCheckpoints[CurrentWave].UpdateProgressIndicators(progress);

            // Only progress of exactly 1 moves CurrentWave on and activates the next checkpoint.
            if (progress == 1f)
            {
                CurrentWave += 1;
                activeCheckpoints[CurrentWave].Activate();
            }
        }

        public void UpdateHud()
        {

        }
    }
}
