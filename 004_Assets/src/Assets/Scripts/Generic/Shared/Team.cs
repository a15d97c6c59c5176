/*
 * Models a team as an array of waves of character loadout slots, plus energy-pool and on-death
 * settings. Under opt-in serialization, only waves, energypooladditionalsize and ondeathoverride
 * reach JSON. Unit queries read only the first wave, while slot access checks wave and slot
 * bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DalleNia.Shared
{
    [JsonObject(MemberSerialization.OptIn)]
    [Serializable]
    public class Team
    {
        /// <summary>
        /// These three fields have no JsonProperty, so they are not serialized, and the copy
        /// constructor does not carry them over.
        /// </summary>
        public List<AbilityId> forcedInitialCards;
        public bool hidePlayer = false;
        public LeaderBonusId leaderBonusId = 0;

        [JsonProperty("waves")]
        public Wave[] waves { get; protected set; }


        /// <summary>
        /// Creates numWaves empty waves; the default of 1 keeps waves[0] present for HasUnit and
        /// Units, which index it directly.
        /// </summary>
        [JsonConstructor]
        public Team(int numWaves = 1, int energyPoolAdditionalSize = 0, AbilityId onDeathOverride = AbilityId.NONE)
        {
            waves = new Wave[numWaves];
            for (int i = 0; i < waves.Length; i++)
                waves[i] = new Wave();
            this.energyPoolAdditionalSize = energyPoolAdditionalSize;
            this.onDeathOverride = onDeathOverride;
        }

        public Team(Team copy)
        {
            energyPoolAdditionalSize = copy.energyPoolAdditionalSize;
            onDeathOverride = copy.onDeathOverride;
            waves = new Wave[copy.waves.Length];
            for (int i = 0; i < waves.Length; ++i)
                waves[i] = new Wave(copy.waves[i]);
        }

        /// <summary>
        /// Skips null slots and compares each unit after casting the int to UnitName.
        /// </summary>
        public bool HasUnit(int id)
        {
            for (int i = 0; i < waves[0].characterLoadouts.Count; i++)
            {
                if ((waves[0].characterLoadouts[i] != null) && (waves[0].characterLoadouts[i].characterUnitID == (UnitName)id))
                    return true;
            }
            return false;
        }

        public CharacterLoadout GetCharacterLoadout(int wave, int slot)
        {
            if (wave >= 0 && wave < waves.Length && slot >= 0 && slot < waves[wave].characterLoadouts.Count)
                return waves[wave].characterLoadouts[slot];
            return null;
        }

        /// <summary>
        /// An out-of-range slot appends a copy made by the CharacterLoadout copy constructor rather
        /// than placing it at the requested index: with three slots, slot 5 adds the copy at index
        /// 3. An invalid wave does nothing.
        /// </summary>
        public void SetCharacterLoadout(int wave, int slot, CharacterLoadout loadout)
        {
            if (wave >= 0 && wave < waves.Length)
            {
                if (slot >= 0 && slot < waves[wave].characterLoadouts.Count)
                    waves[wave].characterLoadouts[slot] = loadout;
                else waves[wave].characterLoadouts.Add(new CharacterLoadout(loadout));
            }
        }

        void OnBeginListElementGUI(int index)
        {
            UnityEngine.GUILayout.Label("Wave Number: " + index);
        }

        [JsonProperty("energypooladditionalsize")]
        public int energyPoolAdditionalSize { get; set; }

        [JsonProperty("ondeathoverride")]
        public AbilityId onDeathOverride { get; set; }

        /// <summary>
        /// A null slot stays 0, so the array length always matches the first wave's slot count.
        /// </summary>
        public int[] Units
        {
            get
            {
                int[] units = new int[waves[0].characterLoadouts.Count];
                for (int i = 0; i < waves[0].characterLoadouts.Count; i++)
                {
                    if (waves[0].characterLoadouts[i] != null)
                        units[i] = (int)waves[0].characterLoadouts[i].characterUnitID;
                }
                return units;
            }
        }
    }
}
