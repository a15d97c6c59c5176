/*
 * Unit templates held in a static registry keyed by ID. Load replaces the registry. Get clones a
 * template and calls SetLevel, which scales health by level and rarity and lengthens lifeTime for
 * four listed IDs. CreateUnitWithId picks a runtime unit class from the attack type. The private
 * unit-type predicates drive the Odin HideIf attributes, so the inspector shows only the fields
 * that apply to each kind of unit.
 */
using System;
using System.Collections.Generic;
using FixMath.NET;
using Newtonsoft.Json;
using DalleNia.Shared;
using UnityEngine;
using System.Xml.Serialization;
using Sirenix.OdinInspector;

namespace DalleNia.State
{
  public class GameUnitData : IGameData, ICloneable
  {
    [Serializable]
    [Flags]
    public enum UnitSpecies
    {
      /// <summary>
      /// NONE occupies bit 1 rather than zero, so the flag values are 1, 2 and 4, and BIO_UNIT |
      /// ROBO_UNIT is 6.
      /// </summary>
      NONE = 1 << 0,
      BIO_UNIT = 1 << 1,
      ROBO_UNIT = 1 << 2,
    }

    public enum UnitType
    {
      LEADER,
      MINION,
      AOE,
      BUILDING,
      PROJECTILE,
      OFFSCREEN,
      CAPTAIN
    };

    [XmlAttribute("ID")]
    public int ID { get; set; }
    [XmlAttribute("Name")]
    [ShowInInspector]
    public string name;
    [Tooltip("rarity: How rare is this character's tokens")]
    public Rarity rarity = Rarity.BASIC; // Default Rarity
    [Tooltip("NOTE: UNSUPPORTED! statusEffectImmunities: This unit is immune to all status effects of these types")]
    [HideInInspector]
    [EnumToggleButtons]
    public GameAbilityData.StatusEffect statusEffectImmunities = GameAbilityData.StatusEffect.NONE;

    [HideIf("notALeader", true)]
    [Tooltip("Amount of meter change each time this class's super mechanic is triggered")]
    public Fix64 superAttackCoefficient;
    [HideInInspector]
    public int baseAbilityId;
    [HideInInspector]
    public int specialAbilityId;
    [HideInInspector]
    public AbilityId onDeathAbilityId = 0;
    [HideInInspector]
    public AbilityId onSpawnAbilityId = 0;
    [HideInInspector]
    public LeaderBonusId leaderBonusId = LeaderBonusId.NONE; //leaderBonusID
    [HideInInspector]
    public int level = 1; //non-zero default

    [HideIf("isProjectileOrAOEorOffscreen", true)]
    public Fix64 health = 0;
    [HideIf("isProjectileOrAOEorOffscreen", true)]
    public Fix64 bodyRadius = 0;
    [HideIf("isProjectileOrAOEorOffscreen", true)]
    public Fix64 bodyWeight = 100;
    [Tooltip("Time duration of unit's life, mostly for Ground AoEs")]
    [HideIf("notAnAOEorBuilding", true)]
    public Fix64 lifeTime = -1;
    public UnitType unitType;
    public GameAbilityData.ClassType unitClass = GameAbilityData.ClassType.SPELL;
    [Tooltip("unit species")]
    public UnitSpecies unitSpecies = UnitSpecies.NONE;
    [HideInInspector]
    public bool humanoid = true;


    public GameUnitData() { }

    /// <summary>
    /// Copies every instance field. Clone and Get depend on this, so a field added to the class
    /// must also be copied here or clones will lack its value.
    /// </summary>
    public GameUnitData(GameUnitData copy)
    {
      this.ID = copy.ID;
      this.name = copy.name;
      this.level = copy.level;
      this.rarity = copy.rarity;
      this.health = copy.health;
      this.bodyRadius = copy.bodyRadius;
      this.bodyWeight = copy.bodyWeight;
      this.lifeTime = copy.lifeTime;
      this.unitType = copy.unitType;
      this.unitClass = copy.unitClass;
      this.unitSpecies = copy.unitSpecies;
      this.superAttackCoefficient = copy.superAttackCoefficient;
      this.humanoid = copy.humanoid;
      this.statusEffectImmunities = copy.statusEffectImmunities;
      this.baseAbilityId = copy.baseAbilityId;
      this.specialAbilityId = copy.specialAbilityId;
      this.onDeathAbilityId = copy.onDeathAbilityId;
      this.onSpawnAbilityId = copy.onSpawnAbilityId;
      this.leaderBonusId = copy.leaderBonusId;
    }

    private static Dictionary<int, GameUnitData> unitData = new Dictionary<int, GameUnitData>();

    public virtual object Clone()
    {
      return new GameUnitData(this);
    }

		private bool notALeader() { return unitType != UnitType.LEADER; }
		private bool notAnAOEorBuilding() { return (unitType != UnitType.AOE) && (unitType != UnitType.BUILDING); }
		private bool isProjectileOrAOEorOffscreen() {
			// Also returns true for CAPTAIN, which hides health and body fields for captains as
			// well.
			return ((unitType == UnitType.PROJECTILE) || (unitType == UnitType.AOE) || (unitType == UnitType.OFFSCREEN) || (unitType == UnitType.CAPTAIN));
		}
		public static void Load(GameUnitData[] data)
    {
      unitData.Clear();

      foreach (GameUnitData iter in data)
      {
        unitData.Add(iter.ID, iter);
      }
    }

    /// <summary>
    /// Returns null for an unknown ID. The clone still holds the template's base health when
    /// SetLevel scales it, and the stored template is left unchanged.
    /// </summary>
    public static GameUnitData Get(int unitDataId, int level = 1, Rarity rarity = Rarity.BASIC)
    {
      if (unitData.ContainsKey(unitDataId))
      {
        GameUnitData unitData = (GameUnitData)GameUnitData.unitData[unitDataId].Clone();
        unitData.SetLevel(level, rarity);

        return unitData;
      }

      return null;
    }

		/// <summary>
		/// Spell attack types that do not spawn units produce a spell unit. Unit ID 70000 is the
		/// exception: it produces a captain, whose rarity is always BASIC. Every other attack type
		/// produces a plain GameUnit.
		/// </summary>
		public static GameUnit CreateUnitWithId(int unitDataId, int uid, int level, Rarity rarity, GameAbilityData.AttackType attackType)
		{
			try
			{
				if (GameAbilityData.CastSpell(attackType) && !GameAbilityData.SpellSpawnUnits(attackType))
				{
					if (unitDataId == 70000)
					{
						return new GameUnitCaptain(unitDataId, uid, level, Rarity.BASIC);
					}

					return new GameUnitSpell(unitDataId, uid, level, rarity);
				}
				else
				{
					return new GameUnit(unitDataId, uid, level, rarity);
				}
			}
			catch (System.Exception exception)
			{
				throw exception;
			}
		}

    public static bool loaded()
    {
      return GameUnitData.unitData.Count > 0;
    }

    /// <summary>
    /// Health is recomputed from the current health, so it expects the base value, as a fresh clone
    /// from Get has. Calling it twice compounds the scaling. The result is truncated to a whole
    /// number.
    /// </summary>
    public void SetLevel(int level, Rarity rarity)
    {
      this.level = level;
      this.rarity = rarity;
      this.health = (int)Health(level, rarity);
      
      // Tech items
      if (ID == 30503 || ID == 30303 || ID == 30309 || ID == 30909) // BEPS, Jetpack, EMP, Leaf Toss
      {
        // Adds the rarity's integer value to lifeTime, for the four listed IDs only.
        lifeTime += (int)rarity;
      }
    }

    /// <summary>
    /// Multiplies base health by the level multiplier level - 1 times, then by the rarity
    /// multiplier once per step of the rarity's integer value. For example, level 3 at a rarity of
    /// value 1 gives base × L × L × R, while level 1 or lower at a rarity of value 0 returns the
    /// base unchanged.
    /// </summary>
    public Fix64 Health(int level, Rarity rarity)
    {
      Fix64 health = this.health;
      for (int i = 1; i < level; i++)
      {
        health = health * GameConstants.LEVEL_UPGRADE_HEALTH_MULT;
      }

      for (int i = 0; i < (int)rarity; i++)
      {
        health = health * GameConstants.RARIRY_UPGRADE_HEALTH_MULT;
      }

      return health;
    }


    /// <summary>
    /// Derived data, so it is excluded from both Full Inspector and JSON serialization.
    /// </summary>
    [FullInspector.NotSerialized]
    [JsonIgnore]
    public Fix64 BaseMovementSpeed
    {
      get
      {
        // Reads the speed from the base ability. A unit with no base ability (ID 0) moves at speed
        // one.
        if (this.baseAbilityId != 0)
        {
          return GameAbilityData.Get(this.baseAbilityId).MovementSpeed;
        }

        return Fix64.One;
      }
    }

    /// <summary>
    /// Projectiles, area effects, offscreen units and captains cannot be targeted. Leaders, minions
    /// and buildings can.
    /// </summary>
    public bool Targetable()
    {
      switch (unitType)
      {
        case UnitType.PROJECTILE:
        case UnitType.AOE:
        case UnitType.OFFSCREEN:
        {
          return false;
        }

        default:
        {
          if (unitType == UnitType.CAPTAIN)
          {
            return false;
          }
          break;
        }
      }

      return true;
    }
  }
}
