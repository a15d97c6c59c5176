using System;
using DLC;
using UnityEngine;

namespace DalleNia
{
    [Serializable]
    public class ViewTierRewardData
    {
        public SpriteRef tierTitleSprite;
    }
}
