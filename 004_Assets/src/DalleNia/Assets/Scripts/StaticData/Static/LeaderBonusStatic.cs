/*
 * Holds one leader bonus entry as an asset: the unit it belongs to, its bonus id, a captain
 * ability, and game and view data. Name and Description are not stored but are recomputed on every
 * read by localizing keys built from the bonus id's enum name.
 */
using FullInspector;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using DalleNia;
using DalleNia.State;
using UnityEngine;

namespace DalleNia
{
    public class LeaderBonusStatic : FullInspector.BaseScriptableObject, ISerializationCallbackReceiver, StaticDataItem<GameLeaderBonusData, ViewLeaderBonusData>
    {
        [ShowInInspector]
        [BoxGroup("Unit ID")]
        [JsonProperty("unitId")]
        public UnitName unitId;

        [ShowInInspector]
        [BoxGroup("Leader Bonus ID")]
        [JsonProperty("leaderBonusId")]
        public LeaderBonusId leaderBonusId;

        [ShowInInspector]
        [BoxGroup("Captain Ability")]
        [JsonProperty("captainAbilityId")]
        public AbilityId captainAbilityId;

        [ShowInInspector]
        [JsonProperty("gameData")]
        public GameLeaderBonusData gameData { get; set; }
        [ShowInInspector]
        public ViewLeaderBonusData viewData { get; set; }

        [ShowInInspector]
        public string Name { get { return Localization.MTFLocalizationManagerStringExtensions.Localize_Get(leaderBonusId.ToString()); } }
        /// <summary>
        /// The key is the enum name with "_DESC" appended, so Name and Description always resolve
        /// from the same leaderBonusId.
        /// </summary>
        [ShowInInspector]
        public string Description { get { return Localization.MTFLocalizationManagerStringExtensions.Localize_Get(string.Format("{0}_DESC", leaderBonusId.ToString())); } }
    }
}
