using System;
using UnityEngine;

namespace DalleNia
{
    [Serializable]
    public class ViewCrateData
    {
        public string name;
        public string description;
        public Sprite icon;
    }
}
