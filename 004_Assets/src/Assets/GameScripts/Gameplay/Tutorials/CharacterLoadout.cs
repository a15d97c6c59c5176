/*
 * Describes how one character is spawned: its unit, level, start slot, boss and health tweaks, and
 * the ability IDs it carries. Because of opt-in mode, only members marked JsonProperty take part
 * in serialization. The ability array is rebuilt from the static ability list whenever the unit is
 * set through SetUnit, through a Character, or through a copy, so it follows the unit rather than
 * being carried over.
 */
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

namespace DalleNia.Shared
{
    [System.Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class CharacterLoadout {
        /// <summary>
        /// spawnDelay has no JsonProperty, so under opt-in it is not serialized; only the copy
        /// constructor carries it over.
        /// </summary>
        public float spawnDelay = 0;

        /// <summary>
        /// Defaults are no unit, slot 0, level 1, immediate spawn, speed and health multipliers of
        /// 1 and no regen. Unlike the Character and copy constructors, this one leaves equipmentIDs
        /// unset.
        /// </summary>
        public CharacterLoadout() {
            characterUnitID = UnitName.NONE;
            startSlot = 0;
            level = 1;
            essential = false;
            spawnImmediately = true;
            holographic = false;
            boss = false;
            segmentedHealth = false;
            onDeathOverride = AbilityId.NONE;
            speedMod = 1;
            healthMod = 1;
            healthRegen = 0;
            overrideSlot = false;
        }

        /// <summary>
        /// Takes the unit and level from the character, then fills abilities for that unit; every
        /// other field matches the parameterless defaults.
        /// </summary>
        public CharacterLoadout(Character character) {
            characterUnitID = character.characterDataID;
            level = character.level;
            startSlot = 0;
            essential = false;
            spawnImmediately = true;
            holographic = false;
            boss = false;
            segmentedHealth = false;
            onDeathOverride = AbilityId.NONE;
            speedMod = 1;
            healthMod = 1;
            healthRegen = 0;
            overrideSlot = false;

            filloutAbilities();
        }

        /// <summary>
        /// Every argument has a default, so a JSON object missing a field gets the same value the
        /// parameterless constructor would give. This constructor does not fill abilities itself.
        /// </summary>
        [JsonConstructor]
        public CharacterLoadout(UnitName characterUnitID = UnitName.NONE, int startSlot = 0, int level = 1, bool essential = false, bool spawnImmediately = true, bool holographic = false, bool boss = false, AbilityId onDeathOverride = AbilityId.NONE, float speedMod = 1f, float healthMod = 1f, float healthRegen = 0f, bool segmentedHealth = false, bool startHidden = false) {
            this.characterUnitID = characterUnitID;
            this.startSlot = startSlot;
            this.level = level;
            this.essential = essential;
            this.spawnImmediately = spawnImmediately;
            this.holographic = holographic;
            this.boss = boss;
            this.onDeathOverride = onDeathOverride;
            this.speedMod = speedMod;
            this.healthMod = healthMod;
            this.healthRegen = healthRegen;
            this.segmentedHealth = segmentedHealth;
            this.startHidden = startHidden;
        }

        /// <summary>
        /// Copies every settable field except characterID and equipmentIDs. The ability list is
        /// then rebuilt from static data for the copied unit, so SetAbility edits made on the
        /// source do not reach the copy.
        /// </summary>
        public CharacterLoadout(CharacterLoadout copy) {
            characterUnitID = copy.characterUnitID;
            startSlot = copy.startSlot;
            level = copy.level;
            essential = copy.essential;
            spawnImmediately = copy.spawnImmediately;
            holographic = copy.holographic;
            boss = copy.boss;
            segmentedHealth = copy.segmentedHealth;
            onDeathOverride = copy.onDeathOverride;
            speedMod = copy.speedMod;
            healthMod = copy.healthMod;
            healthRegen = copy.healthRegen;
            startHidden = copy.startHidden;
            overrideSlot = copy.overrideSlot;
            spawnDelay = copy.spawnDelay;

            filloutAbilities();
        }

        public int characterID {
            get;
            set;
        }

        [JsonProperty("unit_id")]
        public UnitName characterUnitID { get; set; }

        public int level {
            get;
            set;
        }

        /// <summary>
        /// Returns true only for strictly positive values: 1 passes and 0 fails.
        /// </summary>
        public bool isGreaterThanZero(int value) {
            return value > 0;
        }

        [HideInInspector, JsonProperty("abilities")] 
        public AbilityId[] equipmentIDs { get; set; }
        /// <summary>
        /// Slots outside the array are ignored rather than throwing.
        /// </summary>
        public void SetAbility(int slot, AbilityId id) {
            if(slot >= 0 && slot < equipmentIDs.Length)
                equipmentIDs[slot] = id;
        }

        /// <summary>
        /// Returns NONE for any slot outside the array.
        /// </summary>
        public AbilityId GetAbility(int slot) {
            if(slot >= 0 && slot < equipmentIDs.Length)
                return equipmentIDs[slot];
            return AbilityId.NONE;
        }

        /// <summary>
        /// Compares by numeric ID, so callers can pass a raw int.
        /// </summary>
        public bool HasAbility(int id) {
            for (int i = 0; i < equipmentIDs.Length; i++)
                if ((int)equipmentIDs[i] == id)
                    return true;
            return false;
        }

        public int startSlot { get; set; }

        /// <summary>
        /// Accepts -9 through 29 inclusive, and the boss slot -2 set by SetBoss falls inside this
        /// range.
        /// </summary>
        public bool StartSlotRange(int value) {
            return value > -10 && value < 30;
        }

        public bool spawnImmediately { get; set; }

        public bool overrideSlot { get; set; }
        

        [JsonProperty("boss")]
        public bool boss { get; set; }

        public bool essential { get; set; }

        /// <summary>
        /// Forces essential on for boss and override-slot loadouts and reports whether it did so.
        /// </summary>
        private bool disableEsential() {

            if (boss || overrideSlot) {
                essential = true;
                return true;
            }

            return false;
        }

        public bool segmentedHealth { get; set; }

        /// <summary>
        /// Forces segmented health on, driven only by boss, and reports whether it did so.
        /// </summary>
        private bool disableSegmentedHealth() {

            if (boss) {
                segmentedHealth = true;
                return true;
            }

            return false;
        }

        public bool holographic { get; set; }

        public bool startHidden {
            get;
            set;
        }

        public AbilityId onDeathOverride { get; set; }
        public float speedMod { get; set; }
        public float healthMod { get; set; }
        public float healthRegen { get; set; }

        /// <summary>
        /// Boss status sets essential and segmented health together. Turning it off clears both but
        /// leaves startSlot unchanged, so a former boss stays at -2.
        /// </summary>
        public void SetBoss(bool isBoss) {
            boss = isBoss;
            essential = isBoss;
            segmentedHealth = isBoss;
            if (isBoss)
                startSlot = -2;
        }

        /// <summary>
        /// Casts the raw id to UnitName and rebuilds abilities so they match the new unit.
        /// </summary>
        public void SetUnit(int id) {
            characterUnitID = (UnitName)id;
            filloutAbilities();
        }

        /// <summary>
        /// Keeps abilities whose unit matches and whose Energy(0) is nonzero, or every matching one
        /// when zeroEnergy is true. The array is sized to the match count and keeps the static
        /// list's order. If allAbilities is null, equipmentIDs stays as it was.
        /// </summary>
        public void filloutAbilities(bool usesEnergy = true, bool zeroEnergy = false) {
            if (SingletonScriptableObjectWithPath<StaticData>.Instance.allAbilities != null) {
                var list = SingletonScriptableObjectWithPath<StaticData>.Instance.allAbilities.abilities.Where(x => x.gameData.unitId == (int)characterUnitID && (x.gameData.Energy(0) != 0 || zeroEnergy != false)).ToList();
                equipmentIDs = new AbilityId[list.Count];

                int index = 0;
                foreach (var ability in list) {
                    equipmentIDs[index] = (AbilityId)ability.gameData.ID;
                    index++;
                }
            }
        }

    }
}
