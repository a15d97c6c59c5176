/*
 * Display settings for one card frame style: a glow sprite, plus a frame, backing, distortion
 * texture and material for each rarity.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace DalleNia
{
    [HideMonoScript]
    public class CardDisplayData : ScriptableObject
    {
        public enum FrameType
        {
            DEFAULT,
            SPELL,
            LEADER
        }

        [System.Serializable]
        public struct FrameRarityData
        {
            public DLC.SpriteRef frame;
            public DLC.SpriteRef backing;
            public TextureRef distortTexture;
            public MaterialRef material;
        }

        /// <summary>
        /// A concrete subclass, so the inspector can serialize the generic rarity dictionary.
        /// </summary>
        [System.Serializable]
        public class CardFrameRarityDict : UnityCommon.Util.UDictionary<Rarity, FrameRarityData> { };

        /// <summary>
        /// CardDisplayLookup matches on this value to pick this asset.
        /// </summary>
        public FrameType frameType = FrameType.DEFAULT;
        public DLC.SpriteRef glow;
        public CardFrameRarityDict frames = new CardFrameRarityDict();
    }
}
