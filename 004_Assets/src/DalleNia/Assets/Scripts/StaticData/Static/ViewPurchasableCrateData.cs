using System;
using DLC;
using UnityEngine;

namespace DalleNia
{
    [Serializable]
    public class ViewPurchasableCrateData
    {
        public string name;
        public SpriteRef icon;
    }
}
