/*
 * Asset that holds two ordered lists of level entries, one for levels and one for arenas, which
 * the inspector shows without drag reordering.
 */
using System.Collections.Generic;

using Sirenix.OdinInspector;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace DalleNia
{
    [HideMonoScript]
    public class AllLevels : ScriptableObject
    {
        [ListDrawerSettings(DraggableItems = false)]
        public List<LevelData> levels = new List<LevelData>();
        [ListDrawerSettings(DraggableItems = false)]
        public List<LevelData> arenas = new List<LevelData>();
    }
}
