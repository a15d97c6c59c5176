using System;
using DLC;
using UnityEngine;

namespace DalleNia
{
    [Serializable]
    public class ViewFeaturedPackData
    {
        public string name;
        public string description;
        public SpriteRef icon;
    }
}
