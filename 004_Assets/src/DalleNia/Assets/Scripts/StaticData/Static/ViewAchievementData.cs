using System;
using UnityEngine;

namespace DalleNia
{
    [Serializable]
    public class ViewAchievementData
    {
        public string AchievementTitle;
        public string AchievementDescription;
    }
}
