/*
 * Per-unit progress record: level, tokens collected, unlock state and deployment count, read from
 * JSON through the attributed constructor. It also holds a transient IsNew flag and an ability
 * list.
 */
namespace DalleNia.Shared
{
	using Newtonsoft.Json;
    using System.Collections.Generic;

    public class Character
    {
        public List<AbilityId> abilities = new List<AbilityId>();

        [JsonProperty("character_id")]
        public UnitName characterDataID { get; private set; }

        [JsonProperty("level")]
        public int level { get; private set; }

        [JsonProperty("tokens_collected")]
        public int tokensCollected { get; private set; }

        [JsonProperty("unlocked")]
        public bool unlocked { get; private set; }

        [JsonProperty("deployment_count")]
        public int deploymentCount { get; private set; }

        /// <summary>
        /// Excluded from JSON, so every loaded character starts with IsNew false until Unlock sets
        /// it.
        /// </summary>
        [JsonIgnore]
        public bool IsNew { get; set; }

        /// <summary>
        /// A fresh character starts locked, with no tokens and no deployments, at level 1 unless
        /// another level is given.
        /// </summary>
        public Character(UnitName characterDataID, int level = 1)
        {
            this.characterDataID = characterDataID;
            this.tokensCollected = 0;
            this.level = level;
            this.unlocked = false;
            this.IsNew = false;
            this.deploymentCount = 0;
        }

        [JsonConstructor]
        public Character(UnitName characterDataID, int level, int tokensCollected, bool unlocked, int deploymentCount)
        {
            this.level = level;
            this.characterDataID = characterDataID;
            this.tokensCollected = tokensCollected;
            this.unlocked = unlocked;
            this.deploymentCount = deploymentCount;
            this.IsNew = false;
        }

        /// <summary>
        /// Overwrites the count rather than adding to it.
        /// </summary>
        public void SetTokens(int numTokens)
        {
            tokensCollected = numTokens;
        }

        /// <summary>
        /// Unlocking again with the default argument clears IsNew.
        /// </summary>
        public void Unlock(bool isNew = false)
        {
            unlocked = true;
            IsNew = isNew;
        }

        public void UpdateDeploymentCount()
        {
            ++deploymentCount;
        }
    }
}
