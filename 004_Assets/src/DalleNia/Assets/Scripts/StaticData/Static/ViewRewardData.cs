using System;
using UnityEngine;

namespace DalleNia
{
    [Serializable]
    public class ViewRewardData
    {
        public string name;
        public Sprite icon;
    }
}
