using System;

namespace DalleNia
{
    [Serializable]
    public class ViewMissionData
    {
        public LevelData level;

        public ViewMissionData() { }

        public ViewMissionData(ViewMissionData copy)
        {
            level = copy.level;
        }
    }
}
