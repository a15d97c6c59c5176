using System;
using System.Collections.Generic;
using FixMath.NET;
using Localization;
using Newtonsoft.Json;
using UnityEngine;
using DalleNia.Shared;

namespace DalleNia.State
{

    /// <summary>
    /// Everything we need to know about abilities.
    /// 
    /// Abilities are separate from sub-systems like damage that conceptually
    /// have their own reason to exist and would otherwise be stored in few
    /// ability objects.
    /// </summary>
    [Serializable]
    public class GameAbilityData : IGameData, ICloneable
    {

        /// <summary>
        /// One registry shared by every instance, keyed by ID. Get hands out scaled clones of these
        /// entries; GetBase hands out the entries themselves.
        /// </summary>
        private static Dictionary<int, GameAbilityData> abilityData = new Dictionary<int, GameAbilityData>();

        public int ID { get; set; }

        [SerializeField]
        private Fix64 attackTime;

        [SerializeField]
        private Fix64 rate;
        public int unitId;
        public int spawnUnitId = -1;
        public int level = 1;
        public Rarity rarity;
        public int energy;
        public int energyGenerated;
        public Fix64 damage;
        public Fix64 damageIncrement;
        public Fix64 attackRadius; // range of attack
        public Fix64 minAttackRadius; // minimum range of attack
        public Fix64 aoeDamage;
        public Fix64 aoeRadius; // range of area of effect (this must be associated with some attack ability)
        public bool aoeFromSelf; // AOE attack is centered on the hero itself.
        public int spawnsPerSalvo; // Unit deploying creates this many GameUnits per deploy
        [Tooltip("spawnDeployTime: gameunits spawned by this ability pause for this amount of time before fully becoming active in combat")]
        public Fix64 spawnDeployTime = 1;

        /// <summary>
        /// Defaults to 1 so that abilities with no leader modifier multiply damage by one and stay
        /// unchanged.
        /// </summary>
        public Fix64 leaderDamageMod = 1; // leader only: some leaders do more damage to towers, or less or more against minions or buildings

        public SpawnShape spawnShape;
        public ClassType classType = ClassType.FIGHTER;

        public AbilityElement abilityElements = AbilityElement.PHYSICAL;
        public AttackType attackType;
        public bool airborne;
        public bool suicideAttack;
        public bool instantKill;
        public UnitSpeed movementSpeed;
        public UnitSpeed movementSpeed_WhileAttacking;
        public AbilityId movementAbilityId;
        public AbilityId linkedAbilityId;
        public List<StatusEffectData> statusEffectsData = new List<StatusEffectData>();
        public Fix64 aoeMinRadius = 0; // range of splash circle AOE (minimum)
        public Fix64 aoeAngle = 360; // span of splash circle AOE (with 0 being a single direction, 360 being full circle, etc.)
        public Fix64 aoeNumTargets = -1; // maximum number of targets which can be hit by AOE
        public Fix64 targetMoveDuration = 0;
        public Fix64 moveSpeedBonus = 0;

        public Targets legalTargets;
        public TargetPref priorityTarget;
        public TargetPref secondaryTarget;
        public TargetPref fallbackTarget;
        public TargetMethod targetingMethod;

        public bool firstAttack;
        public Fix64 specialAttackBonus;

        public int attackAnimID;
        public bool hasActivateAnim, hasDeactivateAnim;

        public string Name
        {
            get
            {
                // The localization key is the AbilityId member name for ID. An ID with no matching
                // member formats as its number, so the key becomes that number.
                return ((AbilityId)ID).ToString().Localize_Get();
            }
        }

        public string Description
        {
            get
            {
                // The key is the AbilityId name with "_DESC" appended.
                return string.Format("{0}_DESC", ((AbilityId)ID).ToString()).Localize_Get();
            }
        }

        public string RarityName
        {
            get
            {
                return string.Format("RARITY_{0}", rarity.ToString()).Localize_Get();
            }
        }

        public string ClassName
        {
            get
            {
                return string.Format("CLASS_TYPE_{0}", classType.ToString()).Localize_Get();
            }
            
        }

        /// <summary>
        /// Returns the base energy plus one card-cost mod from the player's leader bonus, chosen by
        /// attack type. With no game manager, no game state, no player in that slot or a NONE
        /// bonus, the raw energy is returned. For example, energy 4 with strikeCardCostMod -1 costs
        /// 3 for a spell.
        /// </summary>
        public int Energy(int team = 0)
        {
            var energyCost = energy;
            if (GameManager_Local.Instance != null && GameManager_Local.Instance.GetCurrentGameState() != null && GameManager_Local.Instance.GetCurrentGameState().players[team] != null)
            {
                LeaderBonusId leaderBonus = GameManager_Local.Instance.GetCurrentGameState().players[team].leaderBonusId;
                // if this player has a leader bonus that affects costs
                if (leaderBonus != LeaderBonusId.NONE)
                {
                    GameLeaderBonusData leaderData = GameManager_Local.Instance.GetCurrentGameState().players[team].leaderBonusData;
                    // if this is a spell and we have a spell cost mod
                    if (CastSpell(attackType))
                    {
                        energyCost += GameManager_Local.Instance.GetCurrentGameState().players[team].leaderBonusData.strikeCardCostMod;
                    }
                    else if (SpawnLeader(attackType))
                    {
                        energyCost += GameManager_Local.Instance.GetCurrentGameState().players[team].leaderBonusData.heroCardCostMod;
                    }
                    else // everything else (if anything else costs energy) is considered a sidekick
                    {
                        // This branch also covers attacks, buffs and spawns, so any attack type
                        // that is neither a spell nor SPAWN_LEADER takes the sidekick mod.
                        energyCost += GameManager_Local.Instance.GetCurrentGameState().players[team].leaderBonusData.sidekickCardCostMod;
                    }
                }
            }
            return energyCost;
        }

        public GameAbilityData()
        {
        }

        /// <summary>
        /// Copies every field, then rebuilds the status effect list entry by entry. UpdateStats
        /// edits StatusEffectData objects in place, so a clone must not share them with the
        /// registry entry.
        /// </summary>
        public GameAbilityData(GameAbilityData copy)
        {
            ID = copy.ID;
            level = copy.level;
            damage = copy.damage;
            aoeDamage = copy.aoeDamage;
            unitId = copy.unitId;
            spawnUnitId = copy.spawnUnitId;
            rarity = copy.rarity;
            energy = copy.energy;
            energyGenerated = copy.energyGenerated;
            spawnsPerSalvo = copy.spawnsPerSalvo;
            spawnDeployTime = copy.spawnDeployTime;
            spawnShape = copy.spawnShape;
            attackType = copy.attackType;
            abilityElements = copy.abilityElements;
            classType = copy.classType;
            airborne = copy.airborne;
            suicideAttack = copy.suicideAttack;
            instantKill = copy.instantKill;
            movementSpeed = copy.movementSpeed;
            movementSpeed_WhileAttacking = copy.movementSpeed_WhileAttacking;
            linkedAbilityId = copy.linkedAbilityId;
            movementAbilityId = copy.movementAbilityId;
            attackTime = copy.attackTime;
            rate = copy.rate;
            damageIncrement = copy.damageIncrement;
            attackRadius = copy.attackRadius;
            minAttackRadius = copy.minAttackRadius;
            statusEffectsData = copy.statusEffectsData;
            leaderDamageMod = copy.leaderDamageMod;
            aoeRadius = copy.aoeRadius;
            aoeMinRadius = copy.aoeMinRadius;
            aoeAngle = copy.aoeAngle;
            aoeNumTargets = copy.aoeNumTargets;
            aoeFromSelf = copy.aoeFromSelf;
            legalTargets = copy.legalTargets;
            priorityTarget = copy.priorityTarget;
            secondaryTarget = copy.secondaryTarget;
            fallbackTarget = copy.fallbackTarget;
            targetingMethod = copy.targetingMethod;
            targetMoveDuration = copy.targetMoveDuration;
            moveSpeedBonus = copy.moveSpeedBonus;
            firstAttack = copy.firstAttack;
            specialAttackBonus = copy.specialAttackBonus;
            attackAnimID = copy.attackAnimID;
            hasActivateAnim = copy.hasActivateAnim;
            hasDeactivateAnim = copy.hasDeactivateAnim;

            // Replaces the list reference taken above. Sharing it would let each scaled clone keep
            // stacking modifiers and durations onto the stored base data on every later Get.
            statusEffectsData = new List<StatusEffectData>();
            foreach (StatusEffectData sed in copy.statusEffectsData)
            {
                statusEffectsData.Add(new StatusEffectData(sed));
            }

        }

        /// <summary>
        /// Goes through the copy constructor, so the clone owns its own status effect entries.
        /// </summary>
        public virtual object Clone()
        {
            return new GameAbilityData(this);
        }

        /// <summary>
        /// This overload compares fields only and does not override object.Equals, so == and hashed
        /// collections still compare GameAbilityData by reference. A null other throws.
        /// </summary>
        public bool Equals(GameAbilityData other)
        {
            bool ret = ID == other.ID &&
                level == other.level &&
                damage == other.damage &&
                aoeDamage == other.aoeDamage &&
                unitId == other.unitId &&
                spawnUnitId == other.spawnUnitId &&
                rarity == other.rarity &&
                energy == other.energy &&
                energyGenerated == other.energyGenerated &&
                spawnsPerSalvo == other.spawnsPerSalvo &&
                spawnDeployTime == other.spawnDeployTime &&
                spawnShape == other.spawnShape &&
                abilityElements == other.abilityElements &&
                attackType == other.attackType &&
                airborne == other.airborne &&
                suicideAttack == other.suicideAttack &&
                instantKill == other.instantKill &&
                movementSpeed == other.movementSpeed &&
                movementSpeed_WhileAttacking == other.movementSpeed_WhileAttacking &&
                linkedAbilityId == other.linkedAbilityId &&
                movementAbilityId == other.movementAbilityId &&
                attackTime == other.attackTime &&
                rate == other.rate &&
                damageIncrement == other.damageIncrement &&
                attackRadius == other.attackRadius &&
                minAttackRadius == other.minAttackRadius &&
                leaderDamageMod == other.leaderDamageMod &&
                aoeRadius == other.aoeRadius &&
                aoeMinRadius == other.aoeMinRadius &&
                aoeAngle == other.aoeAngle &&
                aoeNumTargets == other.aoeNumTargets &&
                aoeFromSelf == other.aoeFromSelf &&
                legalTargets == other.legalTargets &&
                priorityTarget == other.priorityTarget &&
                secondaryTarget == other.secondaryTarget &&
                fallbackTarget == other.fallbackTarget &&
                targetingMethod == other.targetingMethod &&
                targetMoveDuration == other.targetMoveDuration &&
                moveSpeedBonus == other.moveSpeedBonus &&
                firstAttack == other.firstAttack &&
                specialAttackBonus == other.specialAttackBonus &&
                attackAnimID == other.attackAnimID &&
                damage == other.damage &&
                aoeDamage == other.aoeDamage &&
                statusEffectsData.Count == other.statusEffectsData.Count;

            // Status effects are compared pairwise by index, so the same effects in a different
            // order count as unequal.
            if (ret)
            {
                for (int i = 0; i < statusEffectsData.Count; i++)
                {
                    StatusEffectData sed = statusEffectsData[i];
                    StatusEffectData other_sed = other.statusEffectsData[i];
                    ret = sed.Equals(other_sed);
                    if (!ret)
                        break;
                }
            }

            return ret;
        }

        #region Class Methods

        /// <summary>
        /// Scales damage, AOE damage and status effects, starting from whatever values the instance
        /// holds now. Get calls it once on a fresh clone. A second call would compound every
        /// multiplier and duration again.
        /// </summary>
        public void UpdateStats(int level, Rarity rarity)
        {
            this.level = level;
            this.rarity = rarity;
            // Only a positive base is scaled. Zero or negative damage becomes 0, so an ability
            // without damage keeps none after scaling.
            damage = damage > 0 ? AttackDamage(level, rarity) : 0;
            aoeDamage = aoeDamage > 0 ? AOEDamage(level, rarity) : 0;

            // update status effects too
            foreach (StatusEffectData sed in statusEffectsData)
            {
                switch (sed.effect)
                {
                    case StatusEffect.ARMOR_BUFF:
                        // The rarity's underlying integer serves as a step count. With rarity 2 at
                        // level 3, the modifier rises by 2 and the duration by 2.
                        sed.modifier += (int)rarity;
                        sed.duration += (level - 1);
                        break;
                    case StatusEffect.DAMAGE_BUFF:
                        // The factor grows linearly with level. At level 1 it is
                        // DAMAGE_BUFF_ATTACK_MOD alone, and each level above that adds
                        // LEVEL_UPGRADE_DAMAGE_BUFF_MOD once.
                        sed.modifier *= GameConstants.DAMAGE_BUFF_ATTACK_MOD + GameConstants.LEVEL_UPGRADE_DAMAGE_BUFF_MOD * (level - 1);
                        // item 3_3_09 Aura of Might (id 30309) and Celestial Strength (30303) have some static duration 
                        if (ID != 30309 && ID != 30303)
                        {
                            sed.duration += (int)rarity;
                        }
                        break;
                    case StatusEffect.DAMAGE_DEBUFF:
                        // This factor shrinks as level rises. Each level above 1 subtracts
                        // LEVEL_UPGRADE_DAMAGE_DEBUFF_MOD from DAMAGE_DEBUFF_ATTACK_MOD.
                        sed.modifier *= GameConstants.DAMAGE_DEBUFF_ATTACK_MOD - (GameConstants.LEVEL_UPGRADE_DAMAGE_DEBUFF_MOD * (level - 1));
                        // item 5_3_03 Mark of Agony (30503) has a static duration, so don't increase this by rarity
                        if (ID != 30503)
                        {
                            sed.duration += (int)rarity;
                        }
                        break;
                    case StatusEffect.SPEED:
                        // Speed and slow share the same per-level step,
                        // LEVEL_UPGRADE_MOVEMENT_SPEED_MOD. Speed adds it and slow subtracts it.
                        sed.modifier *= GameConstants.SPEED_MOVEMENT_MOD + GameConstants.LEVEL_UPGRADE_MOVEMENT_SPEED_MOD * (level - 1);
                        sed.duration += (int)rarity;
                        break;
                    // Stun and root have no modifier to scale. Only their duration grows with
                    // rarity.
                    case StatusEffect.STUN:
                    case StatusEffect.ROOT:
                        sed.duration += (int)rarity;
                        break;
                    case StatusEffect.SLOW:
                        sed.modifier *= GameConstants.SLOW_MOVEMENT_MOD - GameConstants.LEVEL_UPGRADE_MOVEMENT_SPEED_MOD * (level - 1);
                        sed.duration += (int)rarity;
                        break;
                    case StatusEffect.INVISIBLE:
                        if (sed.duration > 0) // only nonpermanents invis abilities (entrench) are increased by rarity
                        {
                            sed.duration += (int)rarity;
                        }
                        // Effects with no case here keep their stored values, whatever the level
                        // or rarity.
                        break;
                }
            }
        }

        public Fix64 AttackTime
        {
            get { return attackTime; }
        }

        public Fix64 MovementSpeed
        {
            // Multiplies the unit speed by the logic tick length in seconds, which gives movement
            // per logic tick. A speed of 2 with a 0.1 s tick moves 0.2 per tick.
            get { return GameConstants.GetUnitSpeed(movementSpeed) * GameConstants.LOGIC_TICK_DELAY_SECONDS; }
        }

        public Fix64 AttackRate
        {
            get { return rate; }
        }

        /** AOE attacks are spread around an area, and usually originate from the character (or minion)
         * that is under the cursor when the attack is activated.
         * 
         * The following AOE "parameters" affect the way a spell is aim/cast, and how its area of effect is spread:  
         * aoeRadius - the distance from cast point to area where damage is applied.
         * aoeMinRadius - prevents targets inside of this radius from receiving damage.
         * aoeAngle - The angle between the ArrowPointingDirection and the edge of the AOE hitbox
         * aoeNumTargets - the maximum numbers of targets this splash attack can hit (-1 = limitless)
         * 
         */
        public Fix64 AOEDamage(int level = 1, Rarity rarity = Rarity.BASIC)
        {
            // The stored aoeDamage is the level-1, BASIC-rarity base, so calling this on a clone
            // that is already scaled scales it again.
            return Damage(level, rarity, aoeDamage);
        }

        public Fix64 AttackDamage(int level = 1, Rarity rarity = Rarity.BASIC)
        {
            return Damage(level, rarity, damage);
        }

        public int SnapOnTokensRequired()
        {
            return GameConstants.GetCardsRequired(level);
        }

        public int AdvancementTokensRequired()
        {
            return GameConstants.GetAdvancementTokensRequired(rarity);
        }

        /// <summary>
        /// Applies the level multiplier (level - 1) times and the rarity multiplier (int)rarity
        /// times, in Fix64. Example: base 100, level 3, rarity value 2, multipliers 1.1 and 1.2
        /// give 100 × 1.1 × 1.1 × 1.2 × 1.2 = 174.24. A level of 1 or lower skips level scaling.
        /// </summary>
        private Fix64 Damage(int level, Rarity rarity, Fix64 dmg)
        {
            for (int i = 1; i < level; i++)
            {
                dmg *= GameConstants.LEVEL_UPGRADE_DAMAGE_MULT;
            }
            for (int i = 0; i < (int)rarity; i++)
            {
                dmg *= GameConstants.RARITY_UPGRADE_DAMAGE_MULT;
            }
            return dmg;
        }

        public bool RarityMaxed()
        {
            return rarity == Rarity.MEGA_EPIC;
        }

        public bool LevelMaxed()
        {
            // Uses exact equality, so a level above MAX_CARD_LEVEL reports false.
            return level == GameConstants.MAX_CARD_LEVEL;
        }

        #endregion

        #region Ability Targeting

        /// <summary>
        /// The raw Targets bits: GROUND is 1, AIR is 2, and both together are 3.
        /// </summary>
        public uint targetMask => (uint)legalTargets;

        #endregion

        #region Static Methods

        /// <summary>
        /// Clears before filling, so this replaces the whole registry. A duplicate ID makes
        /// Dictionary.Add throw partway through, which leaves only the entries before it loaded.
        /// </summary>
        public static void Load(GameAbilityData[] data)
        {
            abilityData.Clear();
            foreach (GameAbilityData ability in data)
            {
                abilityData.Add(ability.ID, ability);
            }
        }

        /// <summary>
        /// Throws ArgumentException if an ability with this ID is already registered.
        /// </summary>
        public static void Add(GameAbilityData data)
        {
            abilityData.Add(data.ID, data);
        }

        /// <summary>
        /// Returns a clone scaled to the given level and rarity, or null for an unknown ID. Callers
        /// may change the result freely without touching the registry.
        /// </summary>
        public static GameAbilityData Get(int abilityDataId, int level = 1, Rarity rarity = Rarity.BASIC)
        {
            if (abilityData.ContainsKey(abilityDataId))
            {
                GameAbilityData ret = (GameAbilityData)abilityData[abilityDataId].Clone();
                ret.UpdateStats(level, rarity);
                return ret;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the shared registry instance itself. Any change to it shows up in every later
        /// Get and GetBase.
        /// </summary>
        public static GameAbilityData GetBase(int abilityDataId)
        {
            if (abilityData.ContainsKey(abilityDataId))
            {
                return abilityData[abilityDataId];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// True once any ability is registered. Loading an empty array leaves it false.
        /// </summary>
        public static bool loaded()
        {
            return abilityData.Count > 0;
        }

        /// <summary>
        /// True for every type except the unit-borne attacks and buffs, so MOVEMENT and the LEADER_
        /// types count as instant too.
        /// </summary>
        public static bool InstantSpawn(AttackType attackType)
        {
            return attackType != AttackType.CHARACTER_ATTACK && attackType != AttackType.CHARGE_ATTACK && attackType != AttackType.CHARACTER_BUFF && attackType != AttackType.DEPLOY_ATTACK && attackType != AttackType.DEPLOY_BUFF;
        }

        /** 
         * Character specific and minion specific attacks are copied to the Character Data copy
         * so don't apply (for instance armor bonuses that add armor when the unit is copied from the data copy)
         * i.e. hero armor will allways start at the base character armor for the character type
         */
        public static bool Attack(AttackType attackType)
        {
            // These types are copied into the character data copy. Besides the character, charge
            // and deploy types, it includes LEADER_ATTACK and LEADER_BUFF.
            return attackType == AttackType.CHARACTER_ATTACK ||
                attackType == AttackType.CHARACTER_BUFF ||                
                attackType == AttackType.CHARGE_ATTACK ||
                attackType == AttackType.DEPLOY_ATTACK ||
                attackType == AttackType.DEPLOY_BUFF ||
                attackType == AttackType.LEADER_ATTACK ||
                attackType == AttackType.LEADER_BUFF;
        }

        /**
         * Spells or self-buffs that target friendly include specialized enemy effects
         */
        public static bool FriendlyAbility(AttackType attackType)
        {
            return
                attackType == AttackType.CHARACTER_BUFF ||
                attackType == AttackType.CAST_SPELL_FRIENDLY ||
                attackType == AttackType.DEPLOY_SPELL_FRIENDLY ||
                attackType == AttackType.DEPLOY_BUFF ||
                attackType == AttackType.LEADER_SPELL_FRIENDLY ||
                attackType == AttackType.LEADER_BUFF;
        }

        /**
         * May or may not target an enemy
            * 
         */
        public static bool CharacterAttack(AttackType attackType)
        {
            // Everything Attack accepts, plus the charge, deploy and leader spell and spawn types
            // that a unit triggers.
            return Attack(attackType) ||
                attackType == AttackType.CHARGE_SPELL_ENEMY ||
                attackType == AttackType.CHARGE_SPELL_FRIENDLY ||
                attackType == AttackType.CHARGE_SPAWN_UNITS ||
                attackType == AttackType.CHARGE_SPAWN_BUILDING ||
                attackType == AttackType.DEPLOY_SPELL_ENEMY ||
                attackType == AttackType.DEPLOY_SPELL_FRIENDLY ||
                attackType == AttackType.DEPLOY_SPAWN_UNITS ||
                attackType == AttackType.DEPLOY_SPAWN_BUILDING ||
                attackType == AttackType.LEADER_SPAWN_UNITS ||
                attackType == AttackType.LEADER_SPAWN_BUILDING;
        }

        public static bool SpawnLeader(AttackType attackType)
        {
            return attackType == AttackType.SPAWN_LEADER;
        }

        public static bool CastSpell(AttackType attackType)
        {
            // Energy checks this first: any type matching here takes the strike-card cost mod.
            return attackType == AttackType.CAST_SPELL_ENEMY ||
                attackType == AttackType.CAST_SPELL_FRIENDLY ||
                attackType == AttackType.CHARGE_SPELL_ENEMY ||
                attackType == AttackType.CHARGE_SPELL_FRIENDLY ||
                attackType == AttackType.DEPLOY_SPELL_FRIENDLY ||
                attackType == AttackType.DEPLOY_SPELL_ENEMY ||
                attackType == AttackType.LEADER_SPELL_FRIENDLY ||
                attackType == AttackType.LEADER_SPELL_ENEMY ||
                attackType == AttackType.CAST_SPELL_SPAWN_UNITS;
        }

        public static bool SpellSpawnUnits(AttackType attackType)
        {
            return attackType == AttackType.CAST_SPELL_SPAWN_UNITS ||
                attackType == AttackType.DEPLOY_SPELL_SPAWN_UNITS ||
                attackType == AttackType.LEADER_SPELL_SPAWN_UNITS;
        }

        public static bool SpawnUnits(AttackType attackType)
        {
            return attackType == AttackType.SPAWN_UNITS ||
                attackType == AttackType.SPAWN_LEADER ||
                attackType == AttackType.CAST_SPELL_SPAWN_UNITS ||
                attackType == AttackType.CHARGE_SPAWN_UNITS ||
                attackType == AttackType.DEPLOY_SPAWN_UNITS ||
                attackType == AttackType.LEADER_SPAWN_UNITS;
        }

        public static bool SpawnBuilding(AttackType attackType)
        {
            return attackType == AttackType.SPAWN_BUILDING ||
                attackType == AttackType.CHARGE_SPAWN_BUILDING ||
                attackType == AttackType.DEPLOY_SPAWN_BUILDING ||
                attackType == AttackType.LEADER_SPAWN_BUILDING;
        }

        public static bool ChargeAttack(AttackType attackType)
        {
            return attackType == AttackType.CHARGE_ATTACK;
        }

        public static bool ChargeSpell(AttackType attackType)
        {
            return attackType == AttackType.CHARGE_SPELL_ENEMY ||
                attackType == AttackType.CHARGE_SPELL_FRIENDLY;

        }

        public static bool ChargeSummon(AttackType attackType)
        {
            return attackType == AttackType.CHARGE_SPAWN_UNITS ||
                attackType == AttackType.CHARGE_SPAWN_BUILDING;
        }

        public static bool DeployAttack(AttackType attackType)
        {
            return attackType == AttackType.DEPLOY_ATTACK ||
                attackType == AttackType.DEPLOY_BUFF;
        }

        public static bool LeaderAttack(AttackType attackType)
        {
            return attackType == AttackType.LEADER_ATTACK ||
                attackType == AttackType.LEADER_BUFF;
        }

        #endregion

        #region NESTED TYPES

        /// <summary>
        /// Values run on implicitly after CHARACTER_BUFF = 0. Inserting or reordering a member
        /// renumbers every later one and changes what stored integers mean.
        /// </summary>
        public enum AttackType
        {
            //char -1
            CHARACTER_ATTACK = -1,
            CHARACTER_BUFF = 0,
            CAST_SPELL_ENEMY,
            CAST_SPELL_FRIENDLY,
            CAST_SPELL_SPAWN_UNITS,   // spell summons the units itself, avoiding char card state activision getting in the way
            SPAWN_UNITS,            // summons minion as character
            SPAWN_BUILDING,         // summons buildings
            SPAWN_LEADER,           // summon neutral or enemy character
            CHARGE_ATTACK,
            CHARGE_SPELL_FRIENDLY,
            CHARGE_SPELL_ENEMY,
            CHARGE_SPAWN_UNITS,
            CHARGE_SPAWN_BUILDING,
            MOVEMENT,
            DEPLOY_ATTACK,
            DEPLOY_BUFF,
            DEPLOY_SPELL_ENEMY,
            DEPLOY_SPELL_FRIENDLY,
            DEPLOY_SPELL_SPAWN_UNITS,
            DEPLOY_SPAWN_UNITS,
            DEPLOY_SPAWN_BUILDING,
            LEADER_ATTACK,
            LEADER_BUFF,
            LEADER_SPELL_ENEMY,
            LEADER_SPELL_FRIENDLY,
            LEADER_SPELL_SPAWN_UNITS,
            LEADER_SPAWN_UNITS,
            LEADER_SPAWN_BUILDING
        };

        public enum ClassType
        {
            TANK,
            RANGED,
            ASSASSIN,
            FIGHTER,
            SPELL,
            SUMMON,
            TOWER,
            DEFENSIVE_TOWER
        }

        public enum SpawnShape
        {
            CLUSTER = 0,
            ROW = 1,
            COLUMN = 2,
            CROSS = 3,
            X_SHAPE = 4,
            CIRCLE = 5,
            RIGHT_ARROW = 6,
            LEFT_ARROW = 7
        }
        /// <summary>
        /// Members are distinct bits, so one value can hold several elements, e.g. FIRE | ICE = 12.
        /// No member is 0, so default(AbilityElement) names no element.
        /// </summary>
        [Serializable, Flags]
        public enum AbilityElement
        {
            PHYSICAL		= 1,
            MENTAL			= 2,
            FIRE			= 4,
            ICE				= 8,
            EARTH			= 16,
            AIR				= 32,
            ELECTRIC		= 64,
            WATER			= 128,
            RESTORATION		= 256,
            POISON			= 512
        }

        /** TARGET PREF:
         * 
         * Target preference requires an instruction followed by target or targets
         * 
         * ex. Player prefers to drag their spell card onto an enemy character (SINGLE TARGET)
         *     Target data sent to logic tells us the index of the specific character to which we refer
         *     
         * (When dragging an arrow) Player prefers a specific minion target (AOE)
         *     Target data sent is the direction of the spell arrow. Each minion targeted is within the radius
         *     (minimum and maximum) and within a degree-angle offset from the arrow itself.
         *      
         * NONE:            The effect does not rely on a target preference. It may only be usable by neutral, player, or enemy,
         *                  and it will single target the first target which falls within damage range.
         * LEADER:          Targeting actions start with characters, if all characters (of opposing team) are dead,
         *                  then fallback to MINION and/or BUILDING target preference.
         * MINION:          Targeting actions start with minions, if all minions are dead (of required team),
         *                  then fallback to BUILDING target preference.
         * BUILDING:        Targeting actions start with minions, if all minions are dead (of opposing team),
         *                  then fallback to LEADER target preference.
         */
        [Serializable]
        [Flags]
        public enum TargetPref
        {
            /// <summary>
            /// NONE is the bit 1 rather than 0, so it can combine with other preferences. A
            /// default(TargetPref) of 0 matches no named member.
            /// </summary>
            NONE = 1,
            MINION = 2,
            BUILDING = 4,
            LEADER = 8
        }
        /** TARGETS: The enum  is used to specify the legal targets of an ability (as a bitmask). The legal targets
         * are then used to determine targeting when invocing/deploying a spell, and when the character is responding
         * to an environmental aggro request.
         * 
         * Ex. A Spell (ability) or LoD Unit can only target objects which are "ground" bases. The level's environment
         *     will not trigger aggro responses with units that are not targetable (and may actually prevent the object
         *     from functioning by removing/mutating the obj when no legal target exists).
         */
        [Flags]
        public enum Targets
        {
            GROUND = 1 << 0,
            AIR = 1 << 1
        }
        /** TARGET METHOD:
         *  NEAREST		    - Damage closest opponents first and prioritize targets by proximity
         *  FURTHEST	    - Prioritize targets furthest from target initiator (user, turret, bullet, etc)
         *  CHAIN		    - Can chain to additional targets within aoe_radius (radius from bullet rather than attacker)
         *  LOW_HP		    - Prioritize lowest hp targets (only valid targets included)
         *  HIGH_HP		    - Prioritize highest hp targets (only valid targets included)
         */
        public enum TargetMethod
        {
            NEAREST		    = 0,
            FURTHEST		= 1,
            CHAIN		    = 2,
            LOW_HP		    = 3,
            HIGH_HP		    = 4
        }

        /** STATUS EFFECTS:
         * 
         * SLOW:            modifier is % negative for units within Area of Effect.
         * SPEED:           modifier is % positive for units within Area of Effect.
         * STUN:            Hold all unit actions for the duration.
         * KNOCKBACK:       modifier is DISTANCE knocked back from center (must be less than the aoeradius).
         * ROOT:            units cannot move for the duration
         * PULL:            modifier is DISTANCE to pull targets towards the center (must be less than the aoeradius).
         * TAUNT:           Force units to target the ability-owner, and do not allow this unit to target them
         * INVISIBLE:       Cannot be seen by enemy for the duration.
         * ARMOR_BUFF:      modifier is AMOUNT % increase in damage absorbtion applied to units withing the AOE
         * ARMOR_DEBUFF:    modifier is AMOUNT % decrease in damage absorbtion applied to units withing the AOE
         * DAMAGE_BUFF:     modifier is % increase in damage applied to units withing the AOE
		 * DAMAGE_DEBUFF:   modifier is % decrease in damage applied to units withing the AOE
		 * DAMAGE_OVER_TIME:	modifier is the amount of damage (PER SECOND) applied to units withing the AOE
         */
        [Serializable]
        public enum StatusEffect
        {
            /// <summary>
            /// Each member is a single bit, but the enum has no [Flags]. The switch in UpdateStats
            /// matches single values only, so a combined value hits no case.
            /// </summary>
            NONE =				1,
            SLOW =				1 << 1,
            SPEED =				1 << 2,
            STUN =				1 << 3,
            KNOCKBACK =			1 << 4,
            ROOT =				1 << 5,
            PULL =				1 << 6,
            TAUNT =				1 << 7,
            INVISIBLE =			1 << 8,
            ARMOR_BUFF =		1 << 9,
            ARMOR_DEBUFF =		1 << 10,
            DAMAGE_BUFF =		1 << 11,
            DAMAGE_DEBUFF =		1 << 12,
            DAMAGE_OVER_TIME =	1 << 13
        }

        /// <summary>
        /// Mutable and edited in place by UpdateStats. Copy it through the copy constructor before
        /// scaling.
        /// </summary>
        [System.Serializable]
        public class StatusEffectData
        {
            public StatusEffect effect;
            public AbilityElement element;
            public Fix64 modifier;
            public Fix64 duration;

            public StatusEffectData()
            {
            }
    
            public StatusEffectData(StatusEffectData copy)
            {
                effect = copy.effect;
                element = copy.element;
                modifier = copy.modifier;
                duration = copy.duration;
            }

            public bool Equals(StatusEffectData other)
            {
                return other != null &&
                    effect == other.effect &&
                    element == other.element &&
                    modifier == other.modifier &&
                    duration == other.duration;
            }

            /// <summary>
            /// ReferenceEquals is used so the null checks do not recurse back into this operator.
            /// Two nulls compare equal, and a null compared with an instance does not.
            /// </summary>
            public static bool operator ==(StatusEffectData s1, StatusEffectData s2)
            {
                if (ReferenceEquals(s1, null))
                {
                    return ReferenceEquals(s2, null);
                }
        
                return s1.Equals(s2);
            }

            public static bool operator !=(StatusEffectData s1, StatusEffectData s2)
            {
                return !(s1 == s2);
            }
        }
        #endregion



    }
}
