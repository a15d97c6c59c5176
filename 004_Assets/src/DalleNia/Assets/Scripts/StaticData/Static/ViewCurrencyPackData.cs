using System;
using DLC;
using UnityEngine;

namespace DalleNia
{
    [Serializable]
    public class ViewCurrencyPackData
    {
        public string name;
        public SpriteRef icon;
    }
}
