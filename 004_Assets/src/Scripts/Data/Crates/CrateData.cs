/*
 * Crate definition read from JSON: an ID, drop rates, currency and XP amounts, snap-on and
 * character-token counts, and a table of guaranteed rewards with their amounts.
 */
namespace DalleNia.Shared
{
    using System.Collections.Generic;
    using RentaLia.Server.JsonUtilities;
    using Newtonsoft.Json;

    public class CrateData : IGameData
    {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("key_rate")]
        public float KeyDropRate { get; set; }

        [JsonProperty("soft_currency")]
        public int SoftCurrency { get; set; }

        [JsonProperty("hard_currency")]
        public int HardCurrency { get; set; }

        [JsonProperty("total_snap_ons")]
        public int TotalSnapOns { get; set; }

        [JsonProperty("total_snap_on_types")]
        public int TotalSnapOnTypes { get; set; }

        [JsonProperty("min_xp")]
        public int minXP { get; set; }

        [JsonProperty("max_xp")]
        public int maxXP { get; set; }

        [JsonProperty("total_possible_character_tokens")]
        public int TotalPossibleCharacterToken { get; set; }

        [JsonProperty("character_token_rate")]
        public float CharacterTokenRate { get; set; }

        [JsonProperty("new_character_token_rate")]
        public float NewCharacterTokenRate { get; set; }

        /// <summary>
        /// The dictionary is keyed by RewardStatic, so its JSON goes through
        /// DictionaryJsonConverter to handle the non-string keys. XmlIgnore keeps it out of XML
        /// serialization, which cannot handle dictionaries.
        /// </summary>
        [JsonProperty("guranteed_rewards")]
        [JsonConverter(typeof(DictionaryJsonConverter))]
        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<RewardStatic, int> GuaranteedRewards = new Dictionary<RewardStatic, int>();

        /// <summary>
        /// Presents the guaranteed rewards as one JSON string. Assigning it deserializes into a new
        /// dictionary that replaces the existing one instead of merging into it.
        /// </summary>
        private string guaranteedRewardsString
        {
            get
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(GuaranteedRewards);
            }
            set
            {
                GuaranteedRewards = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<RewardStatic, int>>(value);
            }
        }
    }
}
