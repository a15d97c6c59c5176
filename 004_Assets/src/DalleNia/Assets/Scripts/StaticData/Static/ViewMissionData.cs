using System;

namespace DalleNia
{
    [Serializable]
    public class ViewMissionData
    {
        public LevelData level;
        public string name;
        public string description;

        public ViewMissionData() { }

        public ViewMissionData(ViewMissionData copy)
        {
            level = copy.level;
            name = copy.name;
            description = copy.description;
        }
    }
}
