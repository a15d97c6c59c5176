using System;
using DLC;
using UnityEngine;

namespace DalleNia
{
    [Serializable]
    public class ViewInAppPurchaseData
    {
        public string name;
        public SpriteRef icon;
    }
}
