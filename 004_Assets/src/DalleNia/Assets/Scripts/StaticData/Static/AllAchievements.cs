using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace DalleNia
{
#if UNITY_EDITOR
    [HideMonoScript]
#endif
    public class AllAchievements : ScriptableObject
    {
        [ShowInInspector][ListDrawerSettings(DraggableItems = false)]
        public List<AchievementDataStatic> achievements = new List<AchievementDataStatic>();
    }
}
