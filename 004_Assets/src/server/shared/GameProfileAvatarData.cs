/*
 * Profile avatar definition with an ID, a kind (image or frame) and a rarity, which is cloneable
 * through its copy constructor.
 */
using System;
using Newtonsoft.Json;
using DalleNia.Shared;
using UnityEngine;
using Sirenix.OdinInspector;

namespace DalleNia.State
{

    [Serializable]
    public class GameProfileAvatarData : IGameData, ICloneable
    {
        public enum AvatarType
        {
            IMAGE = 0,
            /// <summary>
            /// 1 &lt;&lt; 0 is 1, so IMAGE is 0 and FRAME is 1.
            /// </summary>
            FRAME = 1 << 0
        };

        [ReadOnly]
        [ShowInInspector]
        public int ID { get; set; }

        [ShowInInspector]
        public AvatarType type;

        [ShowInInspector]
        public Rarity rarity;

        public GameProfileAvatarData()
        {
            rarity = Rarity.BASIC; // Default Rarity
            type = AvatarType.IMAGE;
        }

        public GameProfileAvatarData(GameProfileAvatarData copy)
        {
            ID = copy.ID;
            rarity = copy.rarity;
            type = copy.type;
        }

        public virtual object Clone()
        {
            return new GameProfileAvatarData(this);
        }

        /// <summary>
        /// Compares only ID and type. Two avatars that differ only in rarity count as equal.
        /// </summary>
        public bool Equals(GameProfileAvatarData other)
        {
            bool isEqual = ((ID == other.ID)
                && (type == other.type)
                );
            return isEqual;

        }
    }
}
