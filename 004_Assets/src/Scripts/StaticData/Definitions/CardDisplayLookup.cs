/*
 * Lookup asset that maps class types to icon sprites and holds the card display assets that are
 * chosen by frame type.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityCommon.Util;
using UnityEngine;

namespace DalleNia
{
    [HideMonoScript]
    public class CardDisplayLookup : ScriptableObject
    {
        [System.Serializable]
        public class ClassIconsDict : UDictionary<State.GameAbilityData.ClassType, Sprite> { };
        public ClassIconsDict classIcons = new ClassIconsDict();

        public List<CardDisplayData> cardDisplays = new List<CardDisplayData>();

        /// <summary>
        /// Returns the first list entry whose frameType matches, so list order decides between
        /// duplicates, and returns null when none matches.
        /// </summary>
        public CardDisplayData GetCardDisplay(CardDisplayData.FrameType frameType)
        {
            return cardDisplays.Where(x => x.frameType == frameType).FirstOrDefault();
        }
    }    
}
