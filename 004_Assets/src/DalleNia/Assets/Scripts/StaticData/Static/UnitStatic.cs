/*
 * Asset for one unit: its name, the ability ids for the base, charge, death and spawn slots, a
 * leader bonus, unlock levels, and game and view data. The private predicates read
 * gameData.unitType and drive Odin's HideIf, so gameData must be set before the inspector draws
 * those fields. The enum fields serialize to JSON as names through StringEnumConverter, not as
 * numbers.
 */
using FullInspector;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using Newtonsoft.Json.Converters;
using DalleNia;
using DalleNia.State;
using UnityEngine;

namespace DalleNia
{
    public class UnitStatic : FullInspector.BaseScriptableObject, ISerializationCallbackReceiver, StaticDataItem<GameUnitData, ViewUnitData>
    {
        [BoxGroup("Unit Name")]
        [JsonConverter(typeof(StringEnumConverter))]
        public UnitName unitId;

        [BoxGroup("Base Ability")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AbilityId baseAbilityId;

        [BoxGroup("Charge Ability")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AbilityId chargeAbilityId;

        /// <summary>
        /// Hidden while aCaptain returns true, that is, when the unit type is CAPTAIN.
        /// </summary>
        [BoxGroup("Death Ability")]
        [JsonConverter(typeof(StringEnumConverter))]
        [HideIf("aCaptain")]
        public AbilityId deathAbilityId;

        /// <summary>
        /// Hidden for every unit type except LEADER; leaderBonusId below follows the same rule.
        /// </summary>
        [BoxGroup("Spawn Ability")]
        [JsonConverter(typeof(StringEnumConverter))]
        [HideIf("notALeader")]
        public AbilityId spawnAbilityId;

        [BoxGroup("Leader Bonus")]
        [JsonConverter(typeof(StringEnumConverter))]
        [HideIf("notALeader")]
        public LeaderBonusId leaderBonusId;

        public int chargeAbilityUnlockLevel;

        public int deathAbilityUnlockLevel;

        public int spawnAbilityUnlockLevel;

        [ShowInInspector]
        public GameUnitData gameData { get; set; }
        [ShowInInspector]
        public ViewUnitData viewData { get; set; }

        public string Name()
        {
            return unitId.ToString();
        }

        public string EquipmentName()
        {
            // Appends "_EQUIPMENT" to the enum name, so this key always follows the unit's Name().
            return unitId.ToString() + "_EQUIPMENT";
        }

        bool notALeaderOrBuilding()
        {
            // Returns true unless the type is MINION or BUILDING.
            return (gameData.unitType != GameUnitData.UnitType.MINION && gameData.unitType != GameUnitData.UnitType.BUILDING);
        }

        bool notALeader()
        {
            return (gameData.unitType != GameUnitData.UnitType.LEADER);
        }

        bool aCaptain()
        {
            return (gameData.unitType == GameUnitData.UnitType.CAPTAIN);
        }
    }
}
