using System;
using DLC;
using UnityEngine;

namespace DalleNia
{
    [Serializable]
    public class ViewMissionChainData
    {
        public string name;
        public string description;
        public SpriteRef image;
    }
}
