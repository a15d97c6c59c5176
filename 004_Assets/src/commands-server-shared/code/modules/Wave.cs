/*
 * Describes one enemy wave: when it spawns (by distance or by time), an energy generation
 * multiplier, whether the AI deck is cleared, whether it is a checkpoint, and the enemy deck and
 * character loadouts. Json.NET maps the members to lowercase keys. Of the three constructors, the
 * JSON one sets defaults that differ from the field initializers, the parameterized one lets
 * callers choose, and the copy constructor gives the new wave its own lists.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace DalleNia.Shared {
    [System.Serializable]
	public class Wave {
        public bool hidePlayer = false;
        public string WaveSpawnTitle = "Wave Spawn Requirements";
		[JsonProperty("distancetospawn")]
        public int distanceToSpawn = -1;
        [JsonProperty("timetospawn")]
        public int timeToSpawn = -1;
        public string WaveModTitle = "Wave Modifiers";
        [JsonProperty("energygenmod")]
        public float energyGenMod { get; set; } = 1f;

        public string AIDeckTitle = "AI Deck Info";
        [JsonProperty("cleardeck")]
        public bool clearDeck = true;

        /// <summary>
        /// Json.NET uses this constructor, so a wave with no "distancetospawn" or "timetospawn" key
        /// loads as 0 and 5 rather than the initializers' -1. Keys that are present then overwrite
        /// these values.
        /// </summary>
        [JsonConstructor]
        public Wave()
        { 
            distanceToSpawn = 0;
            timeToSpawn = 5;
            clearDeck = true;        
            energyGenMod = 1f;
            checkPoint = false;
            enemyDeck = new List<AbilityId>();
            characterLoadouts = new List<CharacterLoadout>();
        }
        /// <summary>
        /// With no arguments, both spawn triggers stay at -1. Each call creates fresh lists, so
        /// waves never share a deck.
        /// </summary>
        public Wave(int distanceToSpawn = -1, int timeToSpawn = -1, float energyGenMod = 1f, bool clearDeck = true, bool checkPoint = false) 
        {
          this.distanceToSpawn = distanceToSpawn;
          this.timeToSpawn = timeToSpawn;
          this.clearDeck = clearDeck;          
          this.energyGenMod = energyGenMod;
          this.checkPoint = checkPoint;
          this.enemyDeck = new List<AbilityId>();
          this.characterLoadouts = new List<CharacterLoadout>();
        }
        /// <summary>
        /// Building new lists means later edits to one wave's deck or loadouts don't reach the
        /// other. The list elements themselves are carried over as they are.
        /// </summary>
        public Wave(Wave copy)
        {
            distanceToSpawn = copy.distanceToSpawn;
            timeToSpawn = copy.timeToSpawn;
            clearDeck = copy.clearDeck;            
            energyGenMod = copy.energyGenMod;
            checkPoint = copy.checkPoint;
            enemyDeck = new List<AbilityId>(copy.enemyDeck);
            characterLoadouts = new List<CharacterLoadout>(copy.characterLoadouts);
        }

        private bool disableDistanceToSpawn()
        {
            return false;
        }
        private bool disableTimeToSpawn()
        {
            return false;
        }

        /// <summary>
        /// Odin greys this out while disableCheckpoint returns true, which happens when
        /// distanceToSpawn is 0, the JSON constructor's default.
        /// </summary>
        [JsonProperty("checkPoint")]
        [Sirenix.OdinInspector.DisableIf("disableCheckpoint")]
        public bool checkPoint { get; set; } = false;
        
        private bool disableCheckpoint()
        {
            if(distanceToSpawn == 0)
            {
                return true;
            }
            return false;
        }

        [JsonProperty("enemydeck")]
        public List<AbilityId> enemyDeck { get; set; } = new List<AbilityId>();

        [JsonProperty("characterloadouts")]
        public List<CharacterLoadout> characterLoadouts { get; set; } = new List<CharacterLoadout>();

        /// <summary>
        /// Draws each loadout's unit name as a label. Null entries draw nothing, and index must be
        /// within characterLoadouts.
        /// </summary>
        void OnBeginListElementGUI(int index)
        {
            if(characterLoadouts[index] != null)
            {
                UnitName name = characterLoadouts[index].characterUnitID;
                string type = name.ToString();
                GUILayout.Label(characterLoadouts[index].characterUnitID.ToString());
            }
        }
    }


}
