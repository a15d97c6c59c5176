/*
 * Asset that holds the list of tutorial entries, a chosen first tutorial and a serialized counter
 * for handing out tutorial ids. AssetPath names the folder the asset lives in, and ASSET_NAME is
 * its file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Sirenix.OdinInspector;

using UnityEngine;
using UnityEngine.SceneManagement;

using Object = UnityEngine.Object;

using DalleNia.Tutorial;

namespace DalleNia
{
    [HideMonoScript]
    public class AllTutorials : ScriptableObject
    {
        public const string ASSET_NAME = "AllTutorials";

        public static string AssetPath
        {
            get
            {
                return "Assets/StaticData/";
            }
        }

        [ListDrawerSettings(DraggableItems = false)]
        [ShowInInspector]
        public List<TutorialData> tutorials = new List<TutorialData>();

        public TutorialData firstTutorial;

        [SerializeField]
        [ReadOnly]
        public int autoIncrementId;

        /// <summary>
        /// Must be filled before GetNextId runs, because the loop reads it.
        /// </summary>
        private List<int> currentIds;

        /// <summary>
        /// Raises the counter until it passes every id already taken, stores it and returns it;
        /// with the counter at 4 and ids {5, 6}, it returns 7.
        /// </summary>
        private int GetNextId()
        {
            do
            {
                autoIncrementId++;
            } while (currentIds.Contains(autoIncrementId));
            return autoIncrementId;
        }

        [ShowInInspector]
        public void UpdateTutorials()
        {
        }
    }
}
