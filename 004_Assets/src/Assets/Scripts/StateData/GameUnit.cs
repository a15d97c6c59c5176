/*
 * Simulates one battle unit on fixed-point math, advanced one logic tick per ProcessLogic call.
 * Each tick walks a state machine (spawn intro, entry, idle, attack, summon, death) and drives
 * targeting, movement and pushing, status effects, health segments and the super meter. Abilities
 * are held as AbilityInfo values, and the cooldown stored inside currentAbility times every swing.
 * ApplyAbility swaps the current ability, or defers the swap until the running swing ends. Attack
 * results collect in the attacks list and are reported through the game state's event handler,
 * while Clone and Equals give independent copies and field-wise comparison of whole unit states.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using FixMath.NET;
using PathFinder;
using DalleNia.Shared;

namespace DalleNia.State
{
	/// <summary>
	/// A unit's full mutable battle state. targetId 0 means no target, and teams are numbered so
	/// that team ^ 1 gives the opposing team. ProcessLogic changes state only through
	/// gameState.ChangeUnitState, sometimes passing the new state's duration, and timed states
	/// count down by LOGIC_TICK_DELAY_SECONDS per tick.
	/// </summary>
	[Serializable]
	public class GameUnit : IEquatable<GameUnit>, ICloneable {

 		/// <summary>
 		/// VICTORY_POSE is pinned to 8, so SPAWN_INTRO and SPAWN_INTRO_DELAY follow as 9 and 10 and
 		/// no member has the value 7. New units start in SPAWN_INTRO_DELAY, then pass through
 		/// SPAWN_INTRO to IDLE, or to DEACTIVATE for defensive towers.
 		/// </summary>
 		public enum State

 		{
 			IDLE,
 			ENTER_BATTLE,
 			ATTACKING,
 			SUMMON,
 			ACTIVATE,
 			DEACTIVATE,
 			DEATH,
 			DEPLOYING,
 			VICTORY_POSE = 8,
 			SPAWN_INTRO,
 			SPAWN_INTRO_DELAY
 		}

		[Serializable]
		public struct AbilityInfo
		{
			/// <summary>
			/// Builds a live slot for an ability, so data must not be null. The cooldown starts
			/// full at AttackRate rounded to five decimals, matching Round, so the exact checks
			/// AbilityCooldown == AttackRate in GameUnit hold for a freshly applied ability.
			/// DefenderId -1 marks that no defender has been chosen. Assigning this = new
			/// AbilityInfo() first gives every auto-property backing field a value, which a struct
			/// constructor needs before it sets the properties.
			/// </summary>
			public AbilityInfo(GameAbilityData data)
			{
				this = new AbilityInfo();
				DefenderId = -1;
				PlacementPosY = PlacementPosX = 0;
				Active = true;
				this.data = data;
				AbilityId = data.ID;
				AbilityCooldown = Math.Round(data.AttackRate, 5);
				Level = data.level;
			}

			/// <summary>
			/// Copies an ability slot, cloning its GameAbilityData so the copy never shares that
			/// object with the source. A source without data yields a default slot with AbilityId 0
			/// and null data, which GameUnit treats as no ability (lastAbility starts this way, for
			/// example). Level is read from the cloned data.
			/// </summary>
			public AbilityInfo(AbilityInfo copy)
			{
				this = new AbilityInfo();
				if (copy.data == null) return;
				data = (GameAbilityData)copy.data.Clone();
				AbilityId = data.ID;
				AbilityCooldown = copy.AbilityCooldown;
				DefenderId = copy.DefenderId;
				PlacementPosX = copy.PlacementPosX;
				PlacementPosY = copy.PlacementPosY;
				Active = copy.Active;
				Level = data.level;
			}

			public int AbilityId { get; private set; }
			public double AbilityCooldown { get; set; }
			public int DefenderId { get; set; }
			public Fix64 PlacementPosX { get; set; }
			public Fix64 PlacementPosY { get; set; }
			public int Level { get; private set; }
			public bool Active { get; set; }
			public GameAbilityData data { get; private set; }

			public static bool operator ==(AbilityInfo a1, AbilityInfo a2)
			{
                return a1.Equals(a2);
			}

			public static bool operator !=(AbilityInfo a1, AbilityInfo a2)
			{
				return !a1.Equals (a2);
			}

			/// <summary>
			/// Compares the ability data through its own Equals, then the id, cooldown, defender,
			/// placement and active flag.
			/// </summary>
			public bool Equals (AbilityInfo other)
			{
				var result = data == null || (data != null && (data.Equals (other.data) &&
					AbilityId == other.AbilityId && 
					AbilityCooldown == other.AbilityCooldown && 
					DefenderId == other.DefenderId && 
					PlacementPosX == other.PlacementPosX && 
					PlacementPosY == other.PlacementPosY &&
					Active == other.Active));

				return result;
			}
		}
			
		[Serializable]
		public struct ProjectileData
		{
			public int id;
			public int time;

			/// <summary>
			/// Equals here is the default value-type comparison, so two entries match when both id
			/// and time are equal.
			/// </summary>
			public static bool operator ==(ProjectileData p1, ProjectileData p2)
			{
				return p1.Equals(p2);
			}

			public static bool operator !=(ProjectileData p1, ProjectileData p2)
			{
				return !p1.Equals(p2);
			}
		}

		[Serializable]
		public struct AttackData
		{
			/// <summary>
			/// Copies the attack fields one by one. statusEffects is a List, so the copy refers to
			/// the same list object as the source.
			/// </summary>
			public AttackData(AttackData copy)
			{
				this = new AttackData();
				abilityDataId = copy.abilityDataId;
				unitDamage = copy.unitDamage;
				attackerId = copy.attackerId;
				defenderId = copy.defenderId;
				abilityDecay = copy.abilityDecay;
				time = copy.time;
				statusEffects = copy.statusEffects;
				abilityElements = copy.abilityElements;
			}

			public int abilityDataId;
			public Fix64 unitDamage;
			public int attackerId;
			public int defenderId;
			public double abilityDecay;
			public int time;
			public List<GameAbilityData.StatusEffectData> statusEffects;
			public GameAbilityData.AbilityElement abilityElements;

            /// <summary>
            /// Looks the ability up at level 1 and BASIC rarity, so it reflects base table values
            /// rather than the attacker's level. ProcessLogic reads suicideAttack from it.
            /// </summary>
            public GameAbilityData AbilityData()
            {
                return GameAbilityData.Get(abilityDataId, 1, Rarity.BASIC);
            }

			/// <summary>
			/// Two attacks match when damage, defender, attacker, time, ability id and decay are
			/// equal and every status effect pair, taken in order, is equal. Both statusEffects
			/// lists are read here, so neither may be null.
			/// </summary>
			public static bool operator ==(AttackData a1, AttackData a2)
			{
				bool result = a1.unitDamage == a2.unitDamage && 
					a1.defenderId == a2.defenderId && a1.attackerId == a2.attackerId && 
					a1.time == a2.time && a1.abilityDataId == a2.abilityDataId && 
					a1.abilityDecay == a2.abilityDecay && a1.statusEffects.Count == a2.statusEffects.Count;

				if (result)
				{
					for (int i = 0; i < a1.statusEffects.Count; ++i)
					{
						if (a1.statusEffects[i] != a2.statusEffects[i])
							return false;
					}
				}
				return result;
			}


			public static bool operator !=(AttackData a1, AttackData a2)
			{
				return !(a1 == a2);
			}
		}

		public int id;
		public int parentId;
		public int team;
		public int level;
		public Rarity rarity;
		/// <summary>
		/// Destination of a pending knockback, with Fix64Vec2.Zero as the sentinel for none.
		/// ProcessLogic slides the unit toward any other value before doing anything else and
		/// resets the field to zero on arrival.
		/// </summary>
		public Fix64Vec2 knockbackPosition;
		/// <summary>
		/// position is where the unit is now, and desiredPosition mirrors it after each move.
		/// targetPosition is the point ProcessMovement and ProcessRotation steer toward, and it is
		/// set to the target's position on each tick that a target exists.
		/// </summary>
		public Fix64Vec2 position;
		public Fix64Vec2 desiredPosition;
		public Fix64Vec2 targetPosition;
		public Fix64 facingAngle;
		/// <summary>
		/// Id of the unit being attacked or helped, 0 meaning none. AcquireTarget, SetTarget and
		/// ApplyAbility overwrite it.
		/// </summary>
		public int targetId;
		public int nextTargetId;
		public int destinationTargetId;
		private Fix64 totalHealth;
		private Fix64 health;
		public Fix64 lifeTime;
		public Fix64 deployTime;
		/// <summary>
		/// Health level at which the next segment is lost. A value of 0 turns off segment tracking
		/// in the Health setter, and UpdateHealthSegments sets it one segment below totalHealth.
		/// </summary>
		private Fix64 segmentHP;
		public Fix64 healthPerSegment;
		/// <summary>
		/// Set when a unit with a special ability loses a segment; the next ProcessLogic tick
		/// consumes it to fire updateSuper.
		/// </summary>
		private bool useSegmentHPAbility;
		public State state;
		public Fix64 stateTimeTotal;
		/// <summary>
		/// Seconds left in the current state. ProcessLogic subtracts one tick per call in timed
		/// states and moves on once the value reaches zero or below.
		/// </summary>
		public Fix64 stateTimeRemaining;
		public int unitDataId;
		public Fix64Vec2 startPosition;
		public Fix64Vec2 spawnPosition;
		public int spawnTick;
		public int teamMember;
		/// <summary>
		/// Ability slots. currentAbility holds the running ability and its cooldown, lastAbility is
		/// what ran before the latest switch, and nextAbility waits while applyNewAbility is set. A
		/// slot with null data means the unit has no such ability.
		/// </summary>
		public AbilityInfo onDeathAbility;
		public AbilityInfo onSpawnAbility;
		public AbilityInfo baseAbility;
		public AbilityInfo currentAbility;
		public AbilityInfo movementAbility;
		public AbilityInfo lastAbility;
		public AbilityInfo nextAbility;
		public AbilityInfo captainAbilityId;
		public List<Point> path;
		/// <summary>
		/// restoreBaseAbility asks the next tick to return to baseAbility through
		/// gameState.ApplyLastAbility. applyNewAbility asks it to apply nextAbility once the
		/// cooldown is full again.
		/// </summary>
		public bool restoreBaseAbility;
		public bool applyNewAbility;
		/// <summary>
		/// Raised when the cooldown is back at its full AttackRate and lowered when a shot, summon
		/// or spawn ability fires, so a new attack must wait for the cooldown to refill.
		/// </summary>
		public bool attackReady;
		public bool moving;
		public Fix64 curMovementSpeed;
		/// <summary>
		/// True while the special ability is the current one; ApplyAbility sets and clears it.
		/// While it is set, the unit keeps its target instead of retargeting.
		/// </summary>
		private bool superAttack;
		public bool holographic;
		/// <summary>
		/// Health regained per second. ProcessLogic subtracts it from the tick's damage, so a
		/// negative net damage heals, capped at totalHealth.
		/// </summary>
		public float healthRegen;
		public GameAbilityData.StatusEffect statusEffectImmunities;
		private int numSlows;
		private int numSpeeds;
		/// <summary>
		/// Super meter. updateSuper fills it up to SUPER_ATTACK_COOLDOWN, and ApplyAbility resets
		/// it to 0 when the special ability is applied.
		/// </summary>
		public double specialAttackCooldown;
		/// <summary>
		/// Seconds spent moving toward the current target; stuns, attack steps and standing still
		/// reset it. Once it reaches the ability's targetMoveDuration, moves gain moveSpeedBonus
		/// and UseSpecialAttack may grant the attack bonus.
		/// </summary>
		public Fix64 movementTime;

		/// <summary>
		/// Attacks in flight for this unit, compared entry by entry in Equals. ProcessLogic drops
		/// entries whose time is older than gameState.time, and while any entry remains a unit
		/// without a target waits.
		/// </summary>
		public List<AttackData> attacks = new List<AttackData>();
		/// <summary>
		/// Projectiles produced by gameState.SpawnProjectile, kept so that FireProjectile can
		/// launch them.
		/// </summary>
		public List<ProjectileData> spawnProjectiles = new List<ProjectileData>();

		/// <summary>
		/// Raised when a new target or ability is set. The first in-range tick after that lowers it
		/// and marks FirstAttack.
		/// </summary>
		public bool setTarget = true;

		/// <summary>
		/// Added to the current ability's attackRadius in range checks and in movement.
		/// </summary>
		public Fix64 bonusAttackRange = 0L;

		/// <summary>
		/// speedMod scales movement in ProcessMovement; healthMod scales totalHealth through the
		/// HealthMod setter.
		/// </summary>
		public float speedMod = 1f;
		private float healthMod = 1f;

		public int lastTeamAttacked = -1;

		/// <summary>
		/// Active status effects, folded into AttackMod, SlowMod, SpeedMod and Rooted by
		/// UpdateStatusEffects on every tick.
		/// </summary>
		public List<GameAbilityData.StatusEffectData> effects = new List<GameAbilityData.StatusEffectData>();
		/// <summary>
		/// Two-slot buffer reused by PushUnitOut for circle-circle intersection points, so no
		/// allocation is made per push.
		/// </summary>
		private Fix64Vec2[] intersectionPts = new Fix64Vec2[2];

		/// <summary>
		/// Loads the unit's table data for its level and rarity before anything else, because
		/// health, lifetime, immunities and all ability ids come from it. Ability ids of 0 leave
		/// their slots empty. The unit begins in SPAWN_INTRO_DELAY with stateTimeRemaining 0, so
		/// unless a caller sets the timer, its first ProcessLogic tick moves it on to SPAWN_INTRO.
		/// </summary>
		public GameUnit(int unitDataId, int id, int level = 1, Rarity rarity = Rarity.BASIC)
        {
            this.id = id;
            this.unitDataId = unitDataId;
            this.level = level;
            this.rarity = rarity;

            unitData = GameUnitData.Get(unitDataId, level, rarity);
            targetPosition = Fix64Vec2.Zero;

            totalHealth = unitData.health;
			health = totalHealth;
            lifeTime = unitData.lifeTime;
            deployTime = 0;

            statusEffectImmunities = unitData.statusEffectImmunities;

			specialAttackCooldown = 0;
			AttackMod = SlowMod = SpeedMod = 1;

			state = State.SPAWN_INTRO_DELAY;

            if (unitData.baseAbilityId != 0)
            {
                baseAbility = new AbilityInfo(GameAbilityData.Get(unitData.baseAbilityId, level, rarity));
            }

            if (unitData.onSpawnAbilityId != 0)
            {
                onSpawnAbility = new AbilityInfo(GameAbilityData.Get((int)unitData.onSpawnAbilityId, level, rarity));
            }

            if (unitData.onDeathAbilityId != 0)
            {
                onDeathAbility = new AbilityInfo(GameAbilityData.Get((int)unitData.onDeathAbilityId, level, rarity));
            }

           
            if (this.level >= GameConstants.DEPLOY_BONUS_ACTIVATION_LEVEL)
            {
                // At DEPLOY_BONUS_ACTIVATION_LEVEL or above, a unit with an on-spawn ability
                // starts with it; otherwise it starts with its base ability, whose data must exist
                // because ApplyAbility reads it. lastAbility is still empty at this point, so
                // ApplyAbility records a copy of baseAbility as the last ability.
                if (onSpawnAbility.data != null)
                {
                    currentAbility = new AbilityInfo(onSpawnAbility);
                    ApplyAbility(onSpawnAbility);
                }
                else
                {
                    currentAbility = new AbilityInfo(baseAbility);
                    ApplyAbility(baseAbility);
                }
            }
            else
            {
                currentAbility = new AbilityInfo(baseAbility);
                ApplyAbility(baseAbility);
            }

            teamMember = -1;
            // Setting Boss to false only stores the flag; health is rescaled only when it is set
            // to true.
            Boss = false;			
       }

		/// <summary>
		/// Makes an independent copy for cloning game state. Ability slots, status effects and
		/// attacks are rebuilt through their copy constructors, and unitData is fetched again from
		/// the table. The backing fields boss, essential, segmentedHealth and healthMod are
		/// assigned directly, because their property setters would refill health and recompute
		/// segment thresholds.
		/// </summary>
		protected GameUnit(GameUnit copy)
		{
			id = copy.id;
			parentId = copy.parentId;
			level = copy.level;
			rarity = copy.rarity;
			team = copy.team;
			position = copy.position;
			desiredPosition = copy.desiredPosition;
			targetPosition = copy.targetPosition;
			facingAngle = copy.facingAngle;
			targetId = copy.targetId;
			unitDataId = copy.unitDataId;
			unitData = GameUnitData.Get(unitDataId, level, rarity);
			health = copy.health;
			totalHealth = copy.totalHealth;
			lifeTime = copy.lifeTime;
			deployTime = copy.deployTime;
			segmentHP = copy.segmentHP;
			healthPerSegment = copy.healthPerSegment;
			useSegmentHPAbility = copy.useSegmentHPAbility;
			lostHealthSegment = copy.lostHealthSegment;

			statusEffectImmunities = copy.statusEffectImmunities;

			// The base, current, last and next slots are copied unconditionally, and an empty
			// source becomes an empty slot. The death, spawn and movement slots are copied only
			// when they hold data.
			baseAbility = new AbilityInfo(copy.baseAbility);
			if (copy.onDeathAbility.data != null)
				onDeathAbility = new AbilityInfo(copy.onDeathAbility);

			if (copy.onSpawnAbility.data != null)
				onSpawnAbility = new AbilityInfo(copy.onSpawnAbility);

			if (copy.movementAbility.data != null)
				movementAbility = new AbilityInfo(copy.movementAbility);

			currentAbility = new AbilityInfo(copy.currentAbility);
			lastAbility = new AbilityInfo(copy.lastAbility);
			nextAbility = new AbilityInfo(copy.nextAbility);
			nextTargetId = copy.nextTargetId;
			startPosition = copy.startPosition;
			spawnPosition = copy.spawnPosition;
			spawnTick = copy.spawnTick;
			state = copy.state;
			stateTimeTotal = copy.stateTimeTotal;
			stateTimeRemaining = copy.stateTimeRemaining;
			teamMember = copy.teamMember;
			restoreBaseAbility = copy.restoreBaseAbility;
			applyNewAbility = copy.applyNewAbility;
			setTarget = copy.setTarget;
			attackReady = copy.attackReady;
			moving = copy.moving;
			curMovementSpeed = copy.curMovementSpeed;
			essential = copy.essential;
			holographic = copy.holographic;
			speedMod = copy.speedMod;
			healthMod = copy.healthMod;
			healthRegen = copy.healthRegen;
			boss = copy.boss;
			segmentedHealth = copy.segmentedHealth;
			lastTeamAttacked = copy.lastTeamAttacked;
			knockbackPosition = copy.knockbackPosition;
			armour = copy.armour;
			effects = new List<GameAbilityData.StatusEffectData>(copy.effects.Count);
			foreach (var e in copy.effects) effects.Add(new GameAbilityData.StatusEffectData(e));
            
            attacks = new List<AttackData>(copy.attacks.Count);
            foreach (var d in copy.attacks)
            {
                attacks.Add(new AttackData(d));
            }
			spawnProjectiles = new List<ProjectileData>(copy.spawnProjectiles);

            this.UseSpecialAttackBonus = copy.UseSpecialAttackBonus;
			this.FirstAttack = copy.FirstAttack;
			movementTime = copy.movementTime;
            specialAttackCooldown = copy.specialAttackCooldown;
			this.AttackMod = copy.AttackMod;
			this.SlowMod = copy.SlowMod;
			this.SpeedMod = copy.SpeedMod;
			this.numSlows = copy.numSlows;
			this.numSpeeds = copy.numSpeeds;
			this.superAttack = copy.superAttack;
			bonusAttackRange = copy.bonusAttackRange;
		}

		/// <summary>
		/// True for the tick in which a health segment was lost. ProcessLogic clears it at the
		/// start of each tick outside sudden death, so during sudden death it stays set once
		/// raised.
		/// </summary>
		public bool lostHealthSegment { get; private set; }

		bool boss;
		/// <summary>
		/// Setting true applies BOSS_HEALTH_MOD through HealthMod, which refills health to the new
		/// total.
		/// </summary>
		public bool Boss { 
			get {
				return boss;
			} 
			set {
				boss = value;
				if (boss)
				{
					HealthMod = GameConstants.BOSS_HEALTH_MOD;
				}
			}
		}

		/// <summary>
		/// Rescales totalHealth from the table health, first truncated to an integer, and refills
		/// health to that total: a table health of 500 with a mod of 1.5 gives 750 of 750. A value
		/// of zero or less is stored but changes nothing else. Segments are recomputed afterwards
		/// so their thresholds follow the new total.
		/// </summary>
		public float HealthMod 
		{
			get {
				return healthMod;
			} 
			set {
				healthMod = value;
				if (healthMod > 0)
				{
					totalHealth = (int)unitData.health * healthMod;
					health = totalHealth;
					UpdateHealthSegments();
				}
			}
		}
            
		bool essential;
		/// <summary>
		/// Essential units skip lifetime decay in ProcessLogic. The setter also recomputes segment
		/// thresholds, which has an effect only when SegmentedHealth is on.
		/// </summary>
		public bool Essential
		{
			get {
                return essential;
            }
            set {
                essential = value;
                UpdateHealthSegments();
            }
        }

		bool segmentedHealth;
		/// <summary>
		/// Turning this on splits totalHealth into NUM_HP_SEGMENTS thresholds through
		/// UpdateHealthSegments. Turning it off leaves any existing threshold in segmentHP.
		/// </summary>
		public bool SegmentedHealth
		{
			get { 
				return segmentedHealth;
			}
			set {
				segmentedHealth = value;
                UpdateHealthSegments();
			}
		}

		bool startHidden;
		public bool StartHidden
		{
			get { 
				return startHidden;
			}
			set {
				startHidden = value;
			}
		}
		/// <summary>
		/// Clamps health to 0..totalHealth. With segments active, falling below the current
		/// threshold or to zero lowers the threshold by one segment and sets lostHealthSegment, and
		/// for units with a special ability it queues the super. Only one segment is lost per
		/// assignment: with 1000 total and 4 segments (250 each, first threshold 750), setting 400
		/// moves the threshold to 500, and only a further assignment below 500 moves it to 250.
		/// </summary>
		public Fix64 Health
		{
			get {
				return health;
			}
			set {
				health = Fix64.Clamp(value, 0, totalHealth);

				if (segmentHP > 0)
                {
                    if (health < segmentHP || health == 0)
                    {
                        segmentHP -= healthPerSegment;

                        if (unitData.specialAbilityId != 0)
                        {
                                useSegmentHPAbility = true;
                        }

                        lostHealthSegment = true;
                    }
                }
			}
		}

		/// <summary>
		/// SlowMod, SpeedMod and Rooted are rebuilt from effects every tick by UpdateStatusEffects;
		/// AttackMod is rebuilt there too, starting from leader bonuses.
		/// </summary>
		private Fix64 SlowMod { get; set; }

		private Fix64 SpeedMod { get; set; }

		private bool Rooted { get; set; }

		public Fix64 AttackMod { get; set; }

		/// <summary>
		/// FirstAttack is raised when a newly set target comes into range and cleared when the
		/// swing starts. At that same moment UseSpecialAttackBonus records whether UseSpecialAttack
		/// allowed the bonus.
		/// </summary>
		public bool FirstAttack { get; private set; }
		public bool UseSpecialAttackBonus { get; private set; }

		public GameUnitData unitData { get; private set; }

		/// <summary>
		/// Runs one logic tick, updating rotation first. Intro, entry and victory states only
		/// advance their timers and return. Dead units fire their on-death ability once and are
		/// removed when the death timer ends, and a pending knockback takes the whole tick.
		/// Otherwise the tick applies lifetime decay and regeneration, the super meter and status
		/// effects, then either a pending ability switch or the attack and move logic, and finally
		/// the cooldown upkeep.
		/// </summary>
		public virtual void ProcessLogic(GameState gameState)
		{
			ProcessRotation(gameState);
			// During the intro cutscene every unit stays in this branch, so only the timed intro,
			// entry and victory states advance and all other states freeze.
			if (gameState.introCutscene || state == State.ENTER_BATTLE || state == State.VICTORY_POSE || state == State.SPAWN_INTRO || state == State.SPAWN_INTRO_DELAY)
			{
				if (state == State.SPAWN_INTRO_DELAY)
				{
					stateTimeRemaining -= GameConstants.LOGIC_TICK_DELAY_SECONDS;
					if (stateTimeRemaining <= 0)
					{
						bool playersTeam = gameState.battleMode == GameState.BattleMode.ARENA || team == GameConstants.PLAYER_TEAM;
						gameState.ChangeUnitState(this, State.SPAWN_INTRO, GameConstants.SPAWN_INTRO_TIME);

					}
				}
				else if (state == State.SPAWN_INTRO)
                {
                    stateTimeRemaining -= GameConstants.LOGIC_TICK_DELAY_SECONDS;
                    if (stateTimeRemaining <= 0)
                    {
                        bool playersTeam = gameState.battleMode == GameState.BattleMode.ARENA || team == GameConstants.PLAYER_TEAM;
						// Defensive towers leave the intro into DEACTIVATE for 1 second instead of
						// IDLE. Arena and player-team units idle for their deployTime, while other
						// units can act at once.
						if (unitData.unitClass == GameAbilityData.ClassType.DEFENSIVE_TOWER)
						{
							gameState.ChangeUnitState(this, State.DEACTIVATE, 1);
						}
						else
						{
							gameState.ChangeUnitState(this, State.IDLE, playersTeam ? deployTime : 0);
						}
                    }
                }
				else if (state == State.ENTER_BATTLE)
				{
					stateTimeRemaining -= GameConstants.LOGIC_TICK_DELAY_SECONDS;
					if (stateTimeRemaining <= 0)
					{
						// When the entry timer expires, the unit snaps to startPosition and
						// applies its linked ability, or its base ability if there is none. If
						// that did not already change its state, it goes idle and picks a target.
						position = startPosition;
                        desiredPosition = startPosition;

                        if (CurrentAbility.linkedAbilityId != 0)
                        {
                            gameState.ApplyAbility(this, new GameAbility()
                            {
                                abilityId = (int)CurrentAbility.linkedAbilityId,
                                level = level,
                                team = team,
                                time = gameState.time,
                                rarity = rarity
                            });
                        }
                        else
                        {
                            gameState.ApplyAbility(this, new GameAbility(baseAbility, gameState.time, team));
                        }

                        if (state == State.ENTER_BATTLE)
                        {
                            gameState.ChangeUnitState(this, State.IDLE);
                            AcquireTarget(gameState, false);
                        }
                    }
					else
					{
						// Time spent entering counts as movement, so the first attack after entry
						// can already qualify for the movement-based bonuses.
						movementTime += GameConstants.LOGIC_TICK_DELAY_SECONDS;
					}
				}
				else if (state == State.VICTORY_POSE)
				{
					stateTimeRemaining -= GameConstants.LOGIC_TICK_DELAY_SECONDS;
					if (stateTimeRemaining <= 0)
					{
						gameState.ChangeUnitState(this, State.IDLE); 
					}
				}

				return;
			}

			if (state == State.DEATH)
			{
				// The on-death ability fires once: clearing Active afterwards leaves later death
				// ticks only counting down. An attacking ability hits the current target, and any
				// other kind is treated as a summon placed at the unit's position.
				if (onDeathAbility.data != null && onDeathAbility.Active)
				{
					ApplyAbility(onDeathAbility);
					if (GameAbilityData.Attack(CurrentAbility.attackType))
					{
                        gameState.ProcessAttack(this, gameState.GetUnitWithID(targetId));
						if (gameState.gameStateEventHandler != null)
						{
							gameState.gameStateEventHandler.UnitAttacked(id, attacks);
						}
					}
					else
					{
						currentAbility.PlacementPosX = position.x;
						currentAbility.PlacementPosY = position.y;
						ProcessSummon(gameState);
					}
					onDeathAbility.Active = false;
				}
				stateTimeRemaining -= GameConstants.LOGIC_TICK_DELAY_SECONDS;
				if (stateTimeRemaining <= 0)
				{
					GameUnit gameUnit;
					// When the death timer runs out, opposing assassin-class units within
					// SUPER_ASSASSIN_MECHANIC_RADIUS that pass CanUpdateSuper gain their
					// superAttackCoefficient on the super meter, and then this unit is removed.
					// The enumerator is disposed in finally, as a foreach would do.
					IEnumerator<GameUnit> enumerator = gameState.GetUnitsInRange(team ^ 1, position.x, position.y, 0, GameConstants.SUPER_ASSASSIN_MECHANIC_RADIUS, 0L, 360L, uint.MaxValue, GameAbilityData.TargetPref.LEADER, GameAbilityData.TargetPref.NONE, GameAbilityData.TargetPref.NONE, GameAbilityData.TargetMethod.NEAREST, -1, false, false).GetEnumerator();
					try
					{
						while (enumerator.MoveNext()) {
							gameUnit = enumerator.Current;
							if (!gameUnit.CanUpdateSuper() || gameUnit.unitData.unitClass != GameAbilityData.ClassType.ASSASSIN)
							{
								continue;
							}
							gameUnit.updateSuper(gameState, gameUnit.unitData.superAttackCoefficient, true);
						}
					}
					finally
					{
						enumerator.Dispose();
					}
					gameState.RemoveUnit(this);
				}
				return;
			}

			// A knockback moves at the SLOW unit speed per tick straight toward knockbackPosition.
			// The step fraction is capped at 1, so it never overshoots: 3 units away at a speed of
			// 1 covers a third of the gap. Arriving exactly clears the knockback.
			bool hasKnockback = knockbackPosition != Fix64Vec2.Zero;

			if (hasKnockback)
			{
				var dir = knockbackPosition - position;
				var dist = dir.length();

				if (dist == 0)
				{
					knockbackPosition = Fix64Vec2.Zero;
					return;
				}

				curMovementSpeed = GameConstants.unitSpeeds[UnitSpeed.SLOW];
				Fix64Vec2 deltaPos = position + dir * Fix64.Min(curMovementSpeed / dist, 1);
				position = deltaPos;
				return;
			}

			if (!gameState.suddenDeath)
				lostHealthSegment = false;

			if (state != State.DEATH)
			{
				Fix64 damageToUnit = 0;
				// Units with a lifetime lose it tick by tick unless Essential. Targetable ones
				// also take damage sized to drain the full table health over the table lifetime:
				// with health 100, lifeTime 10 and a 0.1 s tick, each tick removes 100 / (10 /
				// 0.1) = 1.
				if (lifeTime > 0 && !Essential)
				{
					lifeTime -= GameConstants.LOGIC_TICK_DELAY_SECONDS;
					if (unitData.Targetable())
					{
						damageToUnit += unitData.health/(unitData.lifeTime/GameConstants.LOGIC_TICK_DELAY_SECONDS); // Damage faster to keep things moving
					}
					if (lifeTime <= 0)
					{
						gameState.ChangeUnitState(this, State.DEATH);
					}
				}
                
				// Leaders gain one tick's worth of super meter each tick, and if that fires the
				// special the rest of the tick is skipped.
				if (CanUpdateSuper() && updateSuper(gameState, GameConstants.LOGIC_TICK_DELAY_SECONDS))
				{
					return;
				}

				// Net change this tick is decay minus regeneration. While Armour is above zero,
				// any nonzero net change spends one armour point instead of touching health.
				// Otherwise the backing field is written with only the totalHealth cap, so segment
				// thresholds are not checked on this path.
				damageToUnit -= healthRegen * GameConstants.LOGIC_TICK_DELAY_SECONDS;
				if (damageToUnit != 0)
				{
					if (Armour>0)
					{
						Armour--;	
					}
					else
					{
						health = Fix64.Min(health - damageToUnit, totalHealth);
					}
					
					// The change is reported as an attack on the unit itself so listeners can show
					// it. Only units whose table health is positive can die from it.
					List<AttackData> effectAttacks = new List<AttackData>();
					var attackData = new AttackData()
					{
						unitDamage = damageToUnit,
						defenderId = id,
						time = gameState.time
					};
					effectAttacks.Add(attackData);
					if (gameState.gameStateEventHandler != null)
					{
						gameState.gameStateEventHandler.UnitAttacked(id, effectAttacks);
					}
                    effectAttacks.Clear();
					if (unitData.health > 0 && health <= 0)
					{
						gameState.ChangeUnitState(this, State.DEATH);
					}
				}

				if (state == State.DEATH)
				{
					return;
				}
			}

			UpdateStatusEffects(gameState);

			// Status-effect damage can bring health to zero; here that kills the unit only while
			// it is on its base ability.
			if (unitData.health > 0 && health <= 0 && CurrentAbility.ID == baseAbility.AbilityId)
			{
				gameState.ChangeUnitState(this, State.DEATH);
			}


			if (state == State.DEATH)
			{
				return;
			}

			if (state == State.VICTORY_POSE)
			{
				stateTimeRemaining -= GameConstants.LOGIC_TICK_DELAY_SECONDS;
				if (stateTimeRemaining <= 0)
				{
					gameState.ChangeUnitState(this, State.IDLE);
				}
				return;
			}

			// Activate and deactivate animations hold the unit until their timer runs out, after
			// which it falls through to the normal logic without leaving the state here.
			if (state == State.ACTIVATE || state == State.DEACTIVATE)
			{
				if (stateTimeRemaining > 0)
				{
					stateTimeRemaining -= GameConstants.LOGIC_TICK_DELAY_SECONDS;
					return;
				}
			}

			// Stunned units do nothing else this tick and lose their accumulated movement time.
			if (HasStatusEffect(effects, GameAbilityData.StatusEffect.STUN) > 0)
			{
				movementTime = 0f;
				return;
			}
				
			// t is the full cooldown and s the countdown point at which the blow lands, both
			// rounded like AbilityCooldown so exact comparisons work. With AttackRate 1.0 and
			// AttackTime 0.6, the unit becomes ready at 1.0 and enters ATTACKING. It strikes once
			// the countdown has fallen to 0.6 or below and reloads to 1.0 after passing 0.
			double t = Round(AttackRate);
			double s = Round(AttackTime);

			if (!attackReady && AbilityCooldown >= t)
			{
				attackReady = true;
			}

			// Activate the super ability when a health segment is lost
			if (useSegmentHPAbility)
			{
				// The segment-triggered super skips the CanUpdateSuper check and passes a full
				// meter's worth, so updateSuper can fire it at once when the unit is on its base
				// ability.
				useSegmentHPAbility = false;
				updateSuper(gameState, GameConstants.SUPER_ATTACK_COOLDOWN);
				if (gameState.gameStateEventHandler != null)
				{
					gameState.gameStateEventHandler.UnitAttacked(id, attacks);
				}
				return;
			}
            // Both pending-switch flags end the tick. A deferred ability from ApplyAbility is
            // applied only once the cooldown is back at exactly AttackRate, which is between
            // swings.
            if (restoreBaseAbility)
            {
                restoreBaseAbility = false;
				gameState.ApplyLastAbility(this, baseAbility);
                return;
            }

			if (applyNewAbility)
			{
				if (AbilityCooldown == AttackRate)
				{
					applyNewAbility = false;
					gameState.ApplyAbility(this, new GameAbility(nextAbility, gameState.time, team));

					return;
				}
			}
			else
			{
				// On-spawn abilities fire as soon as they are ready, and restoreBaseAbility
				// returns the unit to its base ability on the next tick. Spawning types summon at
				// the unit's position; the others are processed as an attack on the current
				// target.
				if (SpawnAbility() && ReadyToAttack())
				{
					attackReady = false;
                    restoreBaseAbility = true;
                    if (GameAbilityData.SpawnUnits(CurrentAbility.attackType))
                    {
                        currentAbility.PlacementPosX = position.x;
                        currentAbility.PlacementPosY = position.y;

						gameState.ProcessSummon(team, currentAbility, 0);
                    }
                    else
                    {
                        // Special abilities will start on spawn when their charge is depleted
                        gameState.ProcessAttack(this, gameState.GetUnitWithID(targetId));
                    }
					if (gameState.gameStateEventHandler != null)
					{
						gameState.gameStateEventHandler.UnitAttacked(id, attacks);
					}
				}
				else if ((stateTimeRemaining <= 0 || state != State.IDLE) && !gameState.movingToNextWave)
				{
					// This logic runs once any deploy timer has run out (or in non-idle states)
					// and no wave transition is in progress; otherwise the last branch of the
					// method handles the timer. Units whose ability does not spawn instantly chase
					// and attack targets, while instant-spawn units take the else branch and only
					// summon on cooldown.
					if (!GameAbilityData.InstantSpawn(CurrentAbility.attackType))
					{
						GameUnit target = gameState.GetUnitWithID(targetId);

						// A target still listed but at zero health ends this unit's tick without
						// retargeting.
						if (target != null && target.health <= 0)
						{
							return;
						}

						if (target != null && !target.CanBeAttacked())
						{
							target = null;
						}

						// With no valid target, attacks stamped with the current time or later are
						// kept and make the unit wait. The target is cleared only once all of them
						// are older.
						if (target == null)
						{
							for (int i = attacks.Count - 1; i >= 0; i--)
							{
								if (gameState.time > attacks[i].time)
								{
									attacks.RemoveAt(i);
								}
							}

							if (attacks.Count > 0)
							{
								return;
							}
							else
							{
								targetId = 0;
							}
						}

						// Taunted units and units using their super keep their present target.
						if (HasStatusEffect(effects, GameAbilityData.StatusEffect.TAUNT) == 0 && !superAttack)
						{
							AcquireTarget(gameState, false);
						}

						// With no target and a full cooldown, base-ability units go idle and drop
						// their target. A boss away from its start walks back via ProcessMovement.
						// A boss at its start aims at its own spawn edge (minSpawnY for the
						// non-player team, maxSpawnY otherwise), which ProcessRotation then faces,
						// because bosses rotate toward targetPosition.
						if (targetId == 0 && AbilityCooldown == AttackRate && !superAttack)
						{
							if (BaseAbility())
							{
								gameState.ChangeUnitState(this, State.IDLE);
								gameState.SetTarget(this, null);
								if (Boss)
								{
									//Go back to where we started
									var vec = position - startPosition;
									
									// Rounding to two decimals treats tiny offsets from
									// startPosition as zero.
									if (Math.Round((float)vec.x,2) != 0 && Math.Round((float)vec.y, 2) != 0)
									{
										targetPosition = startPosition;

										
										ProcessMovement(gameState);
									}
									else
                                    {
										targetPosition = new Fix64Vec2(desiredPosition.x, team != GameConstants.PLAYER_TEAM ? gameState.players[team].minSpawnY : gameState.players[team].maxSpawnY);

                                    }
								}
							}
						}
						else if (targetId != 0 || superAttack)
						{
							target = gameState.GetUnitWithID(targetId);
							if (target != null)
							{
								// Bosses not using their super give up targets beyond their own
								// half of the field and stop.
								if (Boss && !superAttack && !InBossAttackRange(gameState, target))
								{
									target = null;
									moving = false;
									targetId = 0;
									return;
								}
								targetPosition = target.position;
								gameState.SetTarget(this, target);
	
							}
							else if (superAttack)
							{
								if (CurrentAbility.unitId == 12)
								{
									superAttack = false;
									restoreBaseAbility = true;
									gameState.ChangeUnitState(this, State.IDLE);
									return;
								}
							}

							// While moving is set, each tick adds to movementTime and steps toward
							// targetPosition; otherwise movementTime is reset.
							if (moving)
							{
								movementTime += GameConstants.LOGIC_TICK_DELAY_SECONDS;
								ProcessMovement(gameState);
							}
							else
							{
								movementTime = 0;
							}

							// Attack when the super is current, since it may fire without a
							// target, or when an attackable target lies inside the attack circle
							// and the ability is a character attack.
							if (SuperAbility() || (target != null && IsUnitInAttackRange(target) && target.CanBeAttacked()
								&& GameAbilityData.CharacterAttack(CurrentAbility.attackType)))
							{
								// Abilities with no movement speed while attacking make the unit
								// stand still.
								if (CurrentAbility.movementSpeed_WhileAttacking == 0)
								{
									moving = false;
								}

								if (setTarget)
								{
									setTarget = false;
									FirstAttack = true;
								}

								// Abilities with an activation animation first spend 1 second in
								// ACTIVATE when used from IDLE, and the attack logic resumes once
								// that timer ends.
								if (currentAbility.data.hasActivateAnim && state == State.IDLE)
								{
									gameState.ChangeUnitState(this, State.ACTIVATE, 1);
								}
								else
								{
									// A full cooldown starts the swing. The bonus is decided, and
									// placement goes to the target or, with none, 15 units ahead.
									// The unit then enters ATTACKING, for the ability's AttackRate
									// when it is the super.
									if ( AbilityCooldown >= t )
									{
										UseSpecialAttackBonus = UseSpecialAttack();
										FirstAttack = false;
										if (target != null)
										{
											currentAbility.PlacementPosX = target.position.x;
											currentAbility.PlacementPosY = target.position.y;
										}
										else
										{
											// Sin goes to x and Cos to y because facingAngle is
											// measured from the +y axis, as ProcessRotation
											// computes it.
											currentAbility.PlacementPosX = position.x + Math.Sin(facingAngle * Math.PI / 180) * 15;
											currentAbility.PlacementPosY = position.y + Math.Cos(facingAngle * Math.PI / 180) * 15;
										}
										gameState.ChangeUnitState(this, State.ATTACKING, SuperAbility() ? CurrentAbility.AttackRate : Fix64.Zero);
									}
									// The blow lands once per swing, on the first tick the
									// countdown is at or below AttackTime.
									if (attackReady && AbilityCooldown <= s)
									{
										attackReady = false;
										// Abilities with spawnsPerSalvo either fire projectiles at
										// the target or enter SUMMON to place units at the unit's
										// position. Abilities without it resolve as a direct
										// attack.
										if (CurrentAbility.spawnsPerSalvo > 0)
										{
											GameUnitData spawnUnit = GameUnitData.Get(CurrentAbility.spawnUnitId, 1, Rarity.BASIC);

											if (spawnUnit != null)
											{
												if (spawnUnit.unitType == GameUnitData.UnitType.PROJECTILE)
												{
													spawnProjectiles = gameState.SpawnProjectile(this, target, team);

													if (target != null)
													{
														currentAbility.PlacementPosX = target.position.x;
														currentAbility.PlacementPosY = target.position.y;
													}
													else 
													{
														currentAbility.PlacementPosX = position.x + Math.Sin(facingAngle * Math.PI / 180) * 15;
														currentAbility.PlacementPosY = position.y + Math.Cos(facingAngle * Math.PI / 180) * 15;
													}
													gameState.FireProjectile(spawnProjectiles, target);
												}
												else
												{
													currentAbility.PlacementPosX = position.x;
													currentAbility.PlacementPosY = position.y;

													gameState.ChangeUnitState(this, State.SUMMON);
												}
											}
										}
										else
										{
											// Check target is in Range
											GameUnit useTargetForEmpowered = target;
											// The super still fires when no target is in range,
											// but a target outside the attack circle is not passed
											// on to ProcessAttack.
											if (SuperAbility())
											{
												if (!(useTargetForEmpowered != null && IsUnitInAttackRange(useTargetForEmpowered)))
												{
													useTargetForEmpowered = null;
												}
											}
											// attacks is cleared first, so the report after
											// ProcessAttack carries only this blow.
											attacks.Clear();
											gameState.ProcessAttack(this, useTargetForEmpowered);
											if (gameState.gameStateEventHandler != null)
											{
												gameState.gameStateEventHandler.UnitAttacked(id, attacks);
											}
											// A suicide attack costs the attacker all its
											// remaining health. It reports that amount as damage
											// to itself, sets Health to 0 and dies at once, ending
											// the tick.
											for (int i = attacks.Count - 1; i >= 0; i--)
											{
												AttackData data = attacks[i];

												if (data.AbilityData().suicideAttack)
												{
													List<AttackData> effectAttacks = new List<AttackData>();
													var attackData = new AttackData()
													{
														unitDamage = health,
														defenderId = id,
														time = gameState.time
													};
													effectAttacks.Add(attackData);
													Health = 0;
													if (gameState.gameStateEventHandler != null)
													{
														gameState.gameStateEventHandler.UnitAttacked(id, effectAttacks);
													}
													effectAttacks.Clear();
                                                	gameState.ChangeUnitState(this, State.DEATH);
                                                	return;
												}
											}
										}
									}
									movementTime = 0;
								}
							}
							else if (target != null && !IsUnitInAttackRange(target) && AttackRate == AbilityCooldown)
							{
								// The target is out of range and the swing is over. Once all older
								// attacks have resolved, the unit starts moving again unless
								// rooted and returns to IDLE.
								for (int i = attacks.Count - 1; i >= 0; i--)
								{
									AttackData data = attacks[i];
									if (gameState.time > data.time)
									{
										attacks.RemoveAt(i);
									}
								}

								if (attacks.Count == 0)
								{
									moving = !Rooted;
									if (state != State.IDLE)
									{
										gameState.ChangeUnitState(this, State.IDLE);
									}
								}

							}
								
							else if (state != State.IDLE && attackReady)
							{
								// A ready unit that is no longer attacking anything is put back to
								// IDLE.
								gameState.ChangeUnitState(this, State.IDLE);
							}
						}
					}
					else
					{
						// Buildings will start spawning when deploy timer expires
						if (ReadyToAttack())
						{
							gameState.ChangeUnitState(this, State.SUMMON);
						}
						
						// Attack() becomes true when the countdown reaches AttackTime. Offscreen
						// units, buildings and spawn abilities place the summon on themselves,
						// while others keep their stored placement.
						if (Attack())
						{
							if (unitData.unitType == GameUnitData.UnitType.OFFSCREEN || unitData.unitType == GameUnitData.UnitType.BUILDING || SpawnAbility())
							{

								currentAbility.PlacementPosX = position.x;
								currentAbility.PlacementPosY = position.y;
							}
							ProcessSummon(gameState);
							attackReady = false;
						}
					}


					// Cooldown upkeep for active states. At zero or below the cooldown reloads to
					// the full AttackRate, also re-arming setTarget for salvo abilities, and then
					// either chains into the linked ability or flags a return to base. Above zero
					// it counts down one tick.
					if (state == State.IDLE || state == State.ATTACKING || state == State.SUMMON)
					{
						if (AbilityCooldown <= 0)
						{
							if (CurrentAbility.spawnsPerSalvo > 0)
							{
								setTarget = true;
								AbilityCooldown = Round(CurrentAbility.AttackRate);
							}
							else
							{
								AbilityCooldown = Round(CurrentAbility.AttackRate);	
							}

							if (CurrentAbility.linkedAbilityId == 0)
							{
								if (CurrentAbility.ID != baseAbility.AbilityId)
								{
									restoreBaseAbility = true;
								}
							}
							else
							{
								if (boss && (int)CurrentAbility.linkedAbilityId == baseAbility.AbilityId)
								{
									targetId = 0; // boss units need to clear target before using base ability, or they might move
								}
								gameState.ApplyAbility(this, new GameAbility()
								{
									abilityId = (int)CurrentAbility.linkedAbilityId,
									level = level,
									team = team,
									time = gameState.time,
									rarity = rarity,
									defenderId = targetId
								});
							}

							if (state == State.SUMMON)
							{
								gameState.ChangeUnitState(this, State.IDLE);
							}

						}
						else
						{
							AbilityCooldown -= GameConstants.LOGIC_TICK_DELAY_SECONDS;

							// The movement ability keeps its own countdown in movementAbility,
							// reloaded to its AttackRate whenever it reaches zero or below.
							if (movementAbility.data != null)
							{
								if (MovementAbilityCooldown >= movementAbility.data.AttackRate && MovementAbilityCooldown <= movementAbility.data.AttackTime)
								{
									gameState.ProcessAttack(this, null, new GameAbility(movementAbility, gameState.time, team));
									if (gameState.gameStateEventHandler != null)
									{
										gameState.gameStateEventHandler.UnitAttacked(id, attacks);
									}
								}
								if (MovementAbilityCooldown <= 0)
								{
									MovementAbilityCooldown = Round(movementAbility.data.AttackRate);
								}
								else
                                {
									MovementAbilityCooldown -= GameConstants.LOGIC_TICK_DELAY_SECONDS;
								}

							}
						}

						// An idle, ready unit holds its cooldown at full: Max returns AttackRate
						// whenever the countdown is at or below it, so the next swing starts from
						// a full countdown.
						if (state == State.IDLE && attackReady)
						{
							AbilityCooldown = Math.Max(AttackRate, AbilityCooldown - GameConstants.LOGIC_TICK_DELAY_SECONDS);
						}
					}

				}
				else if (state == State.IDLE || state == State.ATTACKING)
				{
					// Reached while deploying or during a wave transition. After the timer,
					// non-building units (enemy airborne units excepted) get a formation spot
					// relative to gameState.refUnit. They then enter ENTER_BATTLE for as long as
					// the reference unit's transition still lasts.
					stateTimeRemaining -= GameConstants.LOGIC_TICK_DELAY_SECONDS;
					if (stateTimeRemaining <= 0)
					{
						stateTimeRemaining = 0;
						if (gameState.movingToNextWave && gameState.refUnit.stateTimeRemaining > 0 && !IsBuilding() && (this.team == GameConstants.PLAYER_TEAM || (this.team == 1 && !IsAirborne())))
						{
							// This is the fraction of the reference unit's transition already
							// done: a total of 2 with 0.5 remaining gives 0.75, and a non-positive
							// total counts as complete. The reference point moves by that share of
							// levelPositionGoal, and this unit keeps its y offset from that point,
							// divided by 1.2.
							Fix64 levelPositionRatio = gameState.refUnit.stateTimeTotal <= 0 ? (Fix64)1 : (gameState.refUnit.stateTimeTotal - gameState.refUnit.stateTimeRemaining) / gameState.refUnit.stateTimeTotal;
							Fix64Vec2 distToFriendly = new Fix64Vec2(gameState.refUnit.position.x, gameState.refUnit.position.y + gameState.levelPositionGoal * levelPositionRatio);
							float yDif = (float)(this.position.y - distToFriendly.y) / 1.2f;
							Fix64Vec2 goalPosition = new Fix64Vec2(this.position.x, gameState.refUnit.desiredPosition.y + yDif);
							desiredPosition = goalPosition;
							startPosition = desiredPosition;
							targetPosition = desiredPosition;
							gameState.ChangeUnitState(this, State.ENTER_BATTLE, gameState.refUnit.stateTimeRemaining);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds superAddition to the meter, but only while on the base ability, outside SPAWN_INTRO
		/// and not deploying. The addition is scaled by 1 plus the SUPER_METER_MOD leader bonus
		/// (0.1 with a 0.5 bonus adds 0.15), and the meter is capped at SUPER_ATTACK_COOLDOWN.
		/// Player leaders only report the fill fraction. Enemy leaders apply the special when full,
		/// with applyAttack set and their target in range, and other units apply it on every
		/// qualifying call. Returns true only when the special was applied.
		/// </summary>
		public bool updateSuper(GameState gameState, double superAddition, bool applyAttack = true)
		{
			if (CurrentAbility.ID == baseAbility.AbilityId && state != State.SPAWN_INTRO && !Deploying())
			{
                superAddition += superAddition * (double)LeaderBonusModVal(gameState, GameLeaderBonusData.LeaderBonusModifiers.SUPER_METER_MOD);
                specialAttackCooldown = Round(Math.Min(specialAttackCooldown + superAddition, GameConstants.SUPER_ATTACK_COOLDOWN));

				if (IsLeader())
				{

					if (team == GameConstants.PLAYER_TEAM)
					{
						gameState.ActivateSpecialAttack(this, (float)(specialAttackCooldown / GameConstants.SUPER_ATTACK_COOLDOWN));
					}
					else if (specialAttackCooldown >= GameConstants.SUPER_ATTACK_COOLDOWN && targetId != 0)
					{
						GameUnit target = gameState.GetUnitWithID(targetId);

						if (target != null && IsUnitInAttackRange(target))
						{
							if(applyAttack)
							{
								gameState.ApplyAbility(this, new GameAbility()
									{
										abilityId = unitData.specialAbilityId,
										level = level,
										team = team,
										time = gameState.time,
										rarity = rarity
									});
							
								return true;
							}
						}
					}
				}
				else
				{
					gameState.ApplyAbility(this, new GameAbility()
						{
							abilityId = unitData.specialAbilityId,
							level = level,
							team = team,
							time = gameState.time,
							rarity = rarity
						});
					
					return true;
				}
            }
			
			return false;
		}

		/// <summary>
		/// Returns the team's permanent leader-bonus modifier, or 0 in any of these cases: no game
		/// state or player, no leader bonus, a bonus whose species mask misses this unit, or a
		/// missing modifier. Callers add the result to a base of 1 or scale by 1 plus it.
		/// </summary>
		public Fix64 LeaderBonusModVal(GameState gameState, GameLeaderBonusData.LeaderBonusModifiers modifier)
		{
			if (gameState == null || gameState.players[team] == null)
				return 0;

			if (gameState.players[team].leaderBonusId == 0)
				return 0;

			if ((gameState.players[team].leaderBonusData.targetedSpecies & unitData.unitSpecies) == 0)
				return 0;

			if (gameState.players[team].leaderBonusData.permLeaderBonusMods.ContainsKey(modifier))
			{
				Fix64 result = 0;
				gameState.players[team].leaderBonusData.permLeaderBonusMods.TryGetValue(modifier, out result);
				return result;
			}
			return 0;
		}

		/// <summary>
		/// Searches only when FindTargets allows it and otherwise returns the current target.
		/// Friendly abilities search this unit's team and others the opposing team. A found
		/// attackable unit that differs from the current target becomes targetId and re-arms
		/// setTarget, unless a boss outside super or charge mode finds it beyond its own half.
		/// Returns the search result, which can be null while targetId keeps its old value.
		/// </summary>
		public GameUnit AcquireTarget(GameState gameState, bool chargeAttack)
		{
			GameUnit opTarget = gameState.GetUnitWithID(targetId);

			if (FindTargets())
			{
				GameUnit currentTarget;

				if (GameAbilityData.FriendlyAbility(CurrentAbility.attackType))
				{
					currentTarget = gameState.SingleTargetGetUnitInRange(team, position, -1, CurrentAbility, Boss);
				}
				else
				{
					currentTarget = gameState.SingleTargetGetUnitInRange(team ^ 1, position, -1, CurrentAbility, Boss);
				}

				if (currentTarget != null && currentTarget.id != targetId && currentTarget.CanBeAttacked())
				{
					if (Boss && !superAttack && !chargeAttack && !InBossAttackRange(gameState, currentTarget))
					{
						targetId = 0;
						currentTarget = null;
					}
					else
					{
						targetId = currentTarget.id;
						setTarget = true;
					}

				}

				opTarget = currentTarget;
			}

			return opTarget;
		}

		/// <summary>
		/// Player-team bosses may target only units at or below their team's maxSpawnY, and enemy
		/// bosses only units at or above their team's minSpawnY.
		/// </summary>
		public bool InBossAttackRange(GameState gameState, GameUnit target)
		{
			return ( team == GameConstants.PLAYER_TEAM && target.position.y <= gameState.players[team].maxSpawnY) || ( team == GameConstants.ENEMY_TEAM && target.position.y >= gameState.players[team].minSpawnY);
		}

		/// <summary>
		/// Tests the straight path from position to targetPosition against every non-projectile
		/// unit other than this one and the target. A box test using this unit's radius for both
		/// boxes comes first, then a circle-line test with the summed radii. The out parameters
		/// start at the target and targetPosition and end at the nearest hit on the path. Returns
		/// true when something other than the target is hit first.
		/// </summary>
		public bool isPathToTargetBlocked(GameState gameState, out GameUnit closestCollidedUnit, out Fix64Vec2 closestIntersection)
		{
			Fix64Vec2 diff = targetPosition - position;
			var dist = diff.length();
			closestCollidedUnit = gameState.GetUnitWithID(targetId);
			closestIntersection = targetPosition;

			ICollection<GameUnit> units = gameState.units.Values;
			foreach (GameUnit other in units)
			{
				if (other.unitData.unitType != GameUnitData.UnitType.PROJECTILE && 
					other.id != id && other.id != targetId)
				{
					Fix64Vec2 boxA = new Fix64Vec2(Fix64.Min(position.x - unitData.bodyRadius, targetPosition.x - unitData.bodyRadius), Fix64.Min(position.y - unitData.bodyRadius, targetPosition.y - unitData.bodyRadius));
					Fix64Vec2 boxB = new Fix64Vec2(Fix64.Max(position.x + unitData.bodyRadius, targetPosition.x + unitData.bodyRadius), Fix64.Max(position.y + unitData.bodyRadius, targetPosition.y + unitData.bodyRadius));
					Fix64Vec2 boxC = new Fix64Vec2(other.position.x - unitData.bodyRadius, other.position.y - unitData.bodyRadius);
					Fix64Vec2 boxD = new Fix64Vec2(other.position.x + unitData.bodyRadius, other.position.y + unitData.bodyRadius);
					bool colliding = Utils.CheckAABB(boxA, boxB, boxC, boxD);
					if (colliding &&
						dist > 0)
					{
						var intersections = Utils.CircleLineIntersection(position, targetPosition, other.position, unitData.bodyRadius + other.unitData.bodyRadius);
						if (intersections.Length > 0)
						{
							var diff3 = position - intersections[0];
							if (diff3.length() < (position - closestIntersection).length())
							{
								closestIntersection = intersections[0];
								closestCollidedUnit = other;
							}
							if (intersections.Length > 1)
							{
								var diff4 = position - intersections[1];
								if (diff4.length() < (position - closestIntersection).length())
								{
									closestIntersection = intersections[1];
									closestCollidedUnit = other;
								}
							}
						}
					}
				}
			}
			return closestCollidedUnit.id != targetId;
		}

		/// <summary>
		/// Moves one step toward targetPosition and nudges blocking units sideways; without a
		/// target, only bosses and supers move. Speed is recomputed except while entering battle or
		/// on an instant-spawn ability. It is ability speed × speedMod, × SlowMod when below 1, ×
		/// SpeedMod when above 1, plus moveSpeedBonus after targetMoveDuration: 2 × 1 × 0.5 = 1,
		/// then 1.5 with a 0.5 bonus. The step fraction is capped at 1, so the unit never
		/// overshoots.
		/// </summary>
		void ProcessMovement(GameState gameState)
		{
			Fix64 close_enough = 0.1;
			GameUnit target = gameState.GetUnitWithID(targetId);
			if (target == null && !Boss && !superAttack)
			{
				return;
			}

			Fix64Vec2 diff = targetPosition - position;
			Fix64 dist = diff.length();

			if (dist == 0)
			{
				moving = false;
				return;
			}

			if (state != State.ENTER_BATTLE && !GameAbilityData.InstantSpawn(CurrentAbility.attackType))
			{
				curMovementSpeed = CurrentAbility.MovementSpeed;
				curMovementSpeed *= speedMod;

				if (SlowMod < 1)
				{
					curMovementSpeed *= SlowMod;
				}
				if (SpeedMod > 1)
				{
					curMovementSpeed *= SpeedMod;
				}
				if (movementTime >= CurrentAbility.targetMoveDuration)
				{
					curMovementSpeed += curMovementSpeed * CurrentAbility.moveSpeedBonus;
				}
			}

            Fix64 invDist = 1 / dist;
			Fix64Vec2 deltaPosUnnormal = position + diff * Fix64.Min(curMovementSpeed / dist, 1);

			// Prevent us overlapping with other units
			ICollection<GameUnit> units = gameState.units.Values;
			foreach (GameUnit other in units)
			{
				// Only targetable units without a movement ability are pushed, and only when they
				// are not parent or child of this unit, overlap the planned spot, and CanPush
				// allows it.
				if (other.unitData.Targetable() && other.movementAbility.data == null && 
					other.id != id && other.id != targetId &&
					other.parentId != id && parentId != other.id &&
					Utils.DoCirclesCollide(deltaPosUnnormal, unitData.bodyRadius, other.position, other.unitData.bodyRadius)
					&& CanPush(other))
				{
                    // The sign of this cross product tells which side of the heading the other
                    // unit is on, positive meaning left. The unit is pushed 0.1 units further to
                    // that side along the normal so the mover can pass. Units still in SPAWN_INTRO
                    // carry the shift into their start and spawn positions.
                    Fix64 dir = diff.x * (other.position.y - position.y) - diff.y * (other.position.x - position.x);
                    if (dir > 0)
                    {
                    	var perp = new Fix64Vec2(-diff.y, diff.x)*(invDist*close_enough);
						
						other.position += perp;
						if (other.state == State.SPAWN_INTRO)
						{
							other.startPosition = other.position;
							other.spawnPosition = other.position;
						}
                    }
                    else
                    {
                    	var perp = new Fix64Vec2(diff.y, -diff.x)*(invDist*close_enough);
						
						other.position += perp;
						if (other.state == State.SPAWN_INTRO)
						{
							other.startPosition = other.position;
							other.spawnPosition = other.position;
						}
                    }
				}
			}

			// A target already in range means no step at all this tick. A character or charge
			// attack whose radius does not exceed the body radius is a data error and throws.
			if (target != null)
			{
				if (IsUnitInAttackRange(target))
				{
					return;
				}

				Fix64 attackRadius = CurrentAbility.attackRadius + bonusAttackRange;

				if ((GameAbilityData.CharacterAttack(CurrentAbility.attackType) || GameAbilityData.ChargeAttack(CurrentAbility.attackType)) && attackRadius <= unitData.bodyRadius)
				{
					throw new Exception("Unit Name: " + (UnitName)unitData.ID + " ability's Attack Radius (" + attackRadius + ") cannot be less then the unit's Body Radius (" + unitData.bodyRadius + ")");
				}

				Fix64Vec2 boxA = new Fix64Vec2(Fix64.Min(position.x - attackRadius, target.position.x - attackRadius), Fix64.Min(position.y - attackRadius, target.position.y - attackRadius));
				Fix64Vec2 boxB = new Fix64Vec2(Fix64.Max(position.x + attackRadius, target.position.x + attackRadius), Fix64.Max(position.y + attackRadius, target.position.y + attackRadius));
				Fix64Vec2 boxC = new Fix64Vec2(target.position.x - unitData.bodyRadius, target.position.y - unitData.bodyRadius);
				Fix64Vec2 boxD = new Fix64Vec2(target.position.x + unitData.bodyRadius, target.position.y + unitData.bodyRadius);
				bool colliding = Utils.CheckAABB(boxA, boxB, boxC, boxD);
				// When the padded boxes around unit and target overlap but the target is beyond
				// attackRadius, the unit aims at a point one step short of the target along its
				// heading. If that point is its own position, it falls back to attackRadius below
				// the target's y.
				if (colliding && dist > attackRadius)
				{
					// determine angle to then attack from
					Fix64Vec2 extendedDiff = target.position - diff * Fix64.Min(curMovementSpeed / dist, 1);
					diff = extendedDiff - position;
					dist = diff.length();
					deltaPosUnnormal = position;
					if (dist > 0)
					{
						deltaPosUnnormal += diff * Fix64.Min(curMovementSpeed / dist, 1);
					}
					else
					{
						deltaPosUnnormal = new Fix64Vec2(target.position.x, position.y + (target.position.y - position.y) - attackRadius);
					}
				}
			}

			position = deltaPosUnnormal;
			desiredPosition = deltaPosUnnormal;
		}

		/// <summary>
		/// Faces the target, or targetPosition during wave moves, spawn delay or for bosses; AOE
		/// units and stunned units keep their angle. Atan2(x, y) gives degrees measured from +y
		/// toward +x, so a direction of (1, 0) gives 90 and (-1, 0) gives -90, which is stored as
		/// 270.
		/// </summary>
		void ProcessRotation(GameState gameState)
		{
			if (HasStatusEffect(effects, GameAbilityData.StatusEffect.STUN) > 0)
			{
				return;
			}
			GameUnit target = gameState.GetUnitWithID(targetId);
			if (target != null)
			{
				if (unitData.unitType != GameUnitData.UnitType.AOE)
				{
					Fix64Vec2 diff = target.position - position;
					facingAngle = Fix64.Atan2(diff.x, diff.y) * 180f / Math.PI;
				}
			}
			else
			{
				if (gameState.movingToNextWave || state == State.SPAWN_INTRO_DELAY || Boss)
				{
					if (unitData.unitType != GameUnitData.UnitType.AOE)
					{
						Fix64Vec2 diff = targetPosition - position;
						facingAngle = Fix64.Atan2(diff.x, diff.y) * 180f / Math.PI;
					}
				}
			}
			if (facingAngle < 0)
			{
				facingAngle += 360;
			}
		}

		void ResolveCollisions()
		{
		}

		/// <summary>
		/// Steps toward startPosition at curMovementSpeed without overshooting, keeping
		/// desiredPosition in step.
		/// </summary>
		void ProcessCinematicMovement(GameState gameState)
		{
			Fix64Vec2 diff = startPosition - position;
			Fix64 dist = diff.length();
			if (dist == 0)
			{
				return;
			}
			Fix64Vec2 deltaPos = position + diff * Fix64.Min(curMovementSpeed / dist, 1);
			position = deltaPos;
			desiredPosition = deltaPos;

		}

		/// <summary>
		/// Rebuilds the per-tick modifiers from scratch: resets them, then adds the leader damage
		/// bonus, plus the super bonus while the super is current. Effects are walked backwards so
		/// removals do not skip entries. Damage buffs and debuffs add their modifier, the lowest
		/// slow and the highest speed win, and any root roots. Damage over time deals modifier ×
		/// DAMAGE_OVER_TIME_BASE per second through the Health setter and feeds the super meter of
		/// tank and fighter leaders.
		/// </summary>
		public void UpdateStatusEffects(GameState gameState)
		{
			List<AttackData> effectAttacks = new List<AttackData>();

			numSlows = 0;
			numSpeeds = 0;
			AttackMod = 1;
			SlowMod = 1;
			SpeedMod = 1;
			Rooted = false;


			AttackMod += LeaderBonusModVal(gameState, GameLeaderBonusData.LeaderBonusModifiers.DAMAGE_MOD);

			if (SuperAbility())
				AttackMod += LeaderBonusModVal(gameState, GameLeaderBonusData.LeaderBonusModifiers.SUPER_DAMAGE_MOD);

			for (int i = effects.Count - 1; i >= 0; --i)
			{
				effects[i].duration -= GameConstants.LOGIC_TICK_DELAY_SECONDS;
				if (effects[i].duration <= 0)
				{
					// Expired effects are removed, except armour buffs, which end by setting
					// Armour to 0; its setter then removes the buff from the list.
					if (effects[i].effect != GameAbilityData.StatusEffect.ARMOR_BUFF)
					{
						effects.RemoveAt(i);
					}
					
					else
						Armour = 0;
				}
				else if (effects[i].effect == GameAbilityData.StatusEffect.DAMAGE_OVER_TIME)
				{
					// These branches compare with ==, so an entry matches only when its effect is
					// exactly that single flag. Damage over time goes through the Health setter,
					// so the clamp and segment checks apply to it.
					AttackData attackData = new AttackData()
					{
						unitDamage = effects[i].modifier * GameConstants.DAMAGE_OVER_TIME_BASE * GameConstants.LOGIC_TICK_DELAY_SECONDS,
						defenderId = id,
						time = gameState.time
					};

					Health -= attackData.unitDamage;

                    if (unitData.unitClass == GameAbilityData.ClassType.TANK || unitData.unitClass == GameAbilityData.ClassType.FIGHTER)
                    {
                        if (CanUpdateSuper())
                        {
                            updateSuper(gameState, unitData.superAttackCoefficient);
                        }
                    }
					effectAttacks.Add(attackData);
				}
				else if (effects[i].effect == GameAbilityData.StatusEffect.DAMAGE_BUFF)
				{
					AttackMod += effects[i].modifier;
				}
				else if (effects[i].effect == GameAbilityData.StatusEffect.DAMAGE_DEBUFF)
				{
					AttackMod += effects[i].modifier;
				}
				else if (effects[i].effect == GameAbilityData.StatusEffect.SLOW)
				{
					if (effects[i].modifier < SlowMod)
					{
						SlowMod = effects[i].modifier;
					}
				}
				else if (effects[i].effect == GameAbilityData.StatusEffect.SPEED)
				{
					if (effects[i].modifier > SpeedMod)
					{
						SpeedMod = effects[i].modifier;
					}
				}
				else if (effects[i].effect == GameAbilityData.StatusEffect.ROOT)
				{
					Rooted = true;
				}
			}
			if (gameState.gameStateEventHandler != null)
			{
				gameState.gameStateEventHandler.UnitAttacked(id, effectAttacks);
			}
			effectAttacks.Clear();
		}

		/// <summary>
		/// Decides whether this unit may shove other, checking in order. It never pushes itself,
		/// and nothing is pushed while this unit waits to spawn. Units waiting to spawn are always
		/// pushed, and nothing is pushed across air and ground. Buildings push non-buildings and
		/// later-spawned buildings, and bosses push non-bosses. Other non-buildings push neither
		/// bosses nor buildings. Then heavier body weight wins, and on equal weight a leader passes
		/// unless the other is also a leader with higher movement speed.
		/// </summary>
		public bool CanPush(GameUnit other)
		{
			if (id == other.id)
				return false;

			if (state == State.SPAWN_INTRO_DELAY)
				return false;

			if (other.state == State.SPAWN_INTRO_DELAY)
				return true;

			if ((other.IsAirborne() && !IsAirborne()) || (!other.IsAirborne() && IsAirborne()))
			{
				return false;
			}
				

			if (IsBuilding())
			{
				return !other.IsBuilding() || other.spawnTick > spawnTick;
			}

			if (boss && !other.boss)
			{
				return true;
			}

			if (other.boss )
			{
				return false;
			}

			if (other.IsBuilding())
			{
				return false;
			}

			// Choose the unit with least body weight being pushed
			if (unitData.bodyWeight > other.unitData.bodyWeight)
			{
				return true;
			}
			else if (other.unitData.bodyWeight > unitData.bodyWeight)
			{
				return false;
			}
			else
			{
				// If body weight is the same then let the leader pass
				if (IsLeader())
				{
					if (other.IsLeader() && other.CurrentAbility.MovementSpeed > CurrentAbility.MovementSpeed) // Should not have two leaders per team though
					{
						return false;
					}
					return true;
				}
				else if (other.IsLeader())
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Moves other out of this unit's circle plus a small spread, 0.01 or
		/// BUILDING_PLACEMENT_SPREAD between buildings. Heavier or equal units push with a share of
		/// 0.5 × (1 + weight difference / own weight): weights 4 and 2 give 0.75, equal weights
		/// 0.5. Lighter units push only when they are a boss or other waits to spawn, at share 1.
		/// Zero radii or no overlap change nothing.
		/// </summary>
		public void PushUnitOut(GameUnit other)
		{
			Fix64 percentPushed = 1;
			if (unitData.bodyWeight >= other.unitData.bodyWeight)
			{
				percentPushed = 0.5*(1 + (unitData.bodyWeight - other.unitData.bodyWeight)/unitData.bodyWeight);
			}
			else if (!boss && other.state != State.SPAWN_INTRO_DELAY)
			{
				return;
			}


			Fix64Vec2 diff = other.position - position;
			Fix64 distSqr = diff.dot(diff);
			Fix64 dist = Fix64.Sqrt(distSqr);
			Fix64 placementSpread = 0.01;

			if (IsBuilding() && other.IsBuilding())
			{
				placementSpread = GameConstants.BUILDING_PLACEMENT_SPREAD;
			}

			Fix64 maxDist = other.unitData.bodyRadius + unitData.bodyRadius + placementSpread;

			if (dist >= maxDist || other.unitData.bodyRadius == 0 || unitData.bodyRadius == 0)
				return;

			if (dist != Fix64.Zero)
			{
				//This extension is being used to prevent pushing over other units
				//Find circle-circle collison of the other position
				if ( maxDist - dist > 0.025)
				{
					// For deep overlaps where other still has ground to cover, other is placed
					// where the circle around its targetPosition meets the exclusion circle, at
					// the nearer of the two points. The move is capped at CollisionPushAmount ×
					// share, then pushed back out to maxDist if the cap leaves it inside.
					Fix64Vec2 otherTargetDiff = other.targetPosition - other.position;
					Fix64 otherTargetDist = Fix64.Sqrt(Fix64.Abs(otherTargetDiff.dot(otherTargetDiff)));
					if(otherTargetDist > other.unitData.bodyRadius)
					{
						int intResult = Utils.CircleCircleIntersection(other.targetPosition, otherTargetDist, position, maxDist, ref intersectionPts);

						if (intResult == 2)
						{
							Fix64Vec2 diff1 = other.position - intersectionPts[0];
							Fix64 dist1 = diff1.dot(diff1);
							Fix64Vec2 diff2 = other.position - intersectionPts[1];
							Fix64 dist2 = diff2.dot(diff2);
							
							Fix64Vec2 closestPos = other.position;
							if (dist1 < dist2)
							{
								closestPos = intersectionPts[0];
							}
							else
							{
								closestPos = intersectionPts[1];
							}

							//Limit the distance traveled by _GameManager.CollisionPushAmount
							Fix64Vec2 diffPostIntro = closestPos - other.position;
							Fix64 distPostIntro = Fix64.Sqrt(Fix64.Abs(diffPostIntro.dot(diffPostIntro)));
							if (distPostIntro >= GameManager_Local.Instance.CollisionPushAmount*percentPushed)
							{
								closestPos = other.position + diffPostIntro * (GameManager_Local.Instance.CollisionPushAmount * percentPushed/ distPostIntro);
								
								Fix64Vec2 diffPush = closestPos - position;
								Fix64 distPush = Fix64.Sqrt(Fix64.Abs(diffPush.dot(diffPush)));
								if (distPush < maxDist)
								{
									closestPos = position + diffPush * (maxDist / distPush);
								}
							}
							other.position = closestPos;
							return;//No need to continue with the default
						}
						
					}
				}

				// By default other is placed exactly maxDist away along the line between centres;
				// coincident centres push it along +x.
				Fix64 scale = maxDist / dist;
				other.position = position + diff * scale;
			}
			else
			{
				other.position.x = position.x + maxDist;
			}
		}

		/// <summary>
		/// Compares squared distances, so no square root is needed.
		/// </summary>
		public bool IsPointInside(Fix64 x, Fix64 y)
		{
			Fix64 dx = x - position.x;
			Fix64 dy = y - position.y;
			Fix64 distSqr = dx * dx + dy * dy;
			return distSqr <= unitData.bodyRadius * unitData.bodyRadius;
		}

		/// <summary>
		/// Each armour point absorbs one tick of nonzero decay or regeneration in ProcessLogic.
		/// Setting the value to 0 removes the first effect that is exactly ARMOR_BUFF.
		/// </summary>
		public int Armour
		{
			get { return armour; }
			set 
			{
				armour = value; 
				if (armour == 0)
				{ 
					GameAbilityData.StatusEffectData effect = effects.Find(x => x.effect == GameAbilityData.StatusEffect.ARMOR_BUFF);
					if (effect != null)
					{
						effects.Remove(effect);
					}
				}
			}
		}
		int armour;


		/// <summary>
		/// currentAbility is a field, so this setter updates the stored slot in place; through a
		/// property, the write would change only a copy of the struct. The same holds for
		/// movementAbility below.
		/// </summary>
		public double AbilityCooldown 
		{
			get { return currentAbility.AbilityCooldown; }
			set { currentAbility.AbilityCooldown = value; }
		}

		public double MovementAbilityCooldown 
		{
			get { return movementAbility.AbilityCooldown; }
			set { movementAbility.AbilityCooldown = value; }
		}

		/// <summary>
		/// Both values are rounded to five decimals to match AbilityCooldown.
		/// </summary>
		public double AttackRate 
		{
			get { return Round(CurrentAbility.AttackRate); }
		}

		public double AttackTime 
		{
			get{ return Round(CurrentAbility.AttackTime);}
		}

		/// <summary>
		/// Units in intro, entry, victory or death states cannot be attacked, and neither can
		/// untargetable types, invisible units or defensive towers sitting in IDLE.
		/// </summary>
		public bool CanBeAttacked()
		{
			if (state == State.ENTER_BATTLE || state == State.VICTORY_POSE || state == State.SPAWN_INTRO || state == State.SPAWN_INTRO_DELAY)
			{
				return false;
			}

			return unitData.Targetable() && state != State.DEATH && 
                state != State.ENTER_BATTLE && state != State.VICTORY_POSE && HasStatusEffect(effects, GameAbilityData.StatusEffect.INVISIBLE) == 0
				&& !(unitData.unitClass == GameAbilityData.ClassType.DEFENSIVE_TOWER && state == State.IDLE);
		}

		/// <summary>
		/// Reduces to being IDLE with the timer run out.
		/// </summary>
		public bool CanAttack()
		{
			return state != State.DEATH && state != State.ATTACKING 
                && state != State.ENTER_BATTLE && state != State.VICTORY_POSE && state != State.SPAWN_INTRO 
                && state != State.SPAWN_INTRO_DELAY && (state == State.IDLE && stateTimeRemaining <= 0);
		}

		/// <summary>
		/// Each unit counts as AIR or GROUND by its current ability's airborne flag. It is a legal
		/// target when that bit is in targetMask, and the default mask allows both.
		/// </summary>
		public bool LegalTarget(uint targetMask = UInt32.MaxValue)
		{
			uint unitMask = 0;
			if (IsAirborne())
			{
				unitMask |= (uint)GameAbilityData.Targets.AIR;
			}
			else
			{
				unitMask |= (uint)GameAbilityData.Targets.GROUND;
			}
			return !((unitMask & targetMask) == 0);
		}

        /// <summary>
        /// LEADER accepts only leaders, MINION only non-leaders, and any other preference accepts
        /// every unit.
        /// </summary>
        public bool PreferedTarget(GameAbilityData.TargetPref targetPref)
		{
			if (targetPref == GameAbilityData.TargetPref.LEADER)
			{
				if (IsLeader())
					return true;
				
				return false;
			}

			if (targetPref == GameAbilityData.TargetPref.MINION)
			{
				if (!IsLeader())
					return true;
				
				return false;
			}

			return true;
		}

        /// <summary>
        /// Treats the preference as flags and returns true when the unit matches any set flag among
        /// LEADER, BUILDING and MINION.
        /// </summary>
        public bool TargetPriority(GameAbilityData.TargetPref currTargetPref = GameAbilityData.TargetPref.MINION)
        {
     
            if ((currTargetPref & GameAbilityData.TargetPref.LEADER) != 0)
            {
                if (IsLeader())
                    return true;
            }

            if ((currTargetPref & GameAbilityData.TargetPref.BUILDING) != 0)
            {
                if (IsBuilding())
                    return true;
            }

            if ((currTargetPref & GameAbilityData.TargetPref.MINION) != 0)
            {
                if (IsMinion())
                    return true;
            }

            return false;
        }



		public GameAbilityData CurrentAbility 
		{
			get { return currentAbility.data; }
		}

		public bool IsLeader()
		{
			return unitData.unitType == GameUnitData.UnitType.LEADER;
		}

		public bool IsBuilding()
		{
			return unitData.unitType == GameUnitData.UnitType.BUILDING;
		}

		public bool IsMinion()
		{
			return unitData.unitType == GameUnitData.UnitType.MINION;
		}

		/// <summary>
		/// Airborne status follows the current ability, so it can change when the ability switches.
		/// </summary>
		public bool IsAirborne()
		{
			return CurrentAbility.airborne;
		}

		/// <summary>
		/// Counts entries sharing any bit with effect, so a combined mask counts every entry that
		/// carries one of its flags. Callers test the result against 0.
		/// </summary>
		public static int HasStatusEffect(List<GameAbilityData.StatusEffectData> effects, GameAbilityData.StatusEffect effect)
		{
			int count = 0;
			for (int i = 0; i < effects.Count; ++i)
			{
				if ((effects[i].effect & effect) != 0)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Longest remaining duration among the entries, or 0 for an empty list or when all have
		/// expired.
		/// </summary>
		public static Fix64 StatusEffectTimeRemaining(List<GameAbilityData.StatusEffectData> effects)
		{
            Fix64 time = 0;

			for (int i = 0; i < effects.Count; ++i)
			{
                if (effects[i].duration > time)
                    time = effects[i].duration;
			}

			return time;
		}


		/// <summary>
		/// Ignored entirely when any of its flags is among the unit's immunities. An armour buff
		/// whose exact effect value is already present only has its duration refreshed, keeping the
		/// old modifier. Any other effect is appended, so repeats stack.
		/// </summary>
		public void AddStatusEffects(GameAbilityData.StatusEffect effects, Fix64 time, Fix64 mod)
		{
			if ((effects & statusEffectImmunities) == 0)
			{
				GameAbilityData.StatusEffectData data = new GameAbilityData.StatusEffectData
				{
					duration = (double)time,
					modifier = (double)mod,
					effect = effects
				};
				if ((effects & GameAbilityData.StatusEffect.ARMOR_BUFF) != 0)
				{
					// Check do we already have an armor effect of this type
					GameAbilityData.StatusEffectData effectOfType = this.effects.Find(x => x.effect == effects);
					if (effectOfType == null)
					{
						this.effects.Add(data);
					}
					else
					{
						effectOfType.duration = data.duration;
					}
				}
				else
				{
					this.effects.Add(data);
				}
			}
		}

		/// <summary>
		/// Switches the current ability. The special resets the super meter and sets superAttack,
		/// and the base ability clears it. The movement ability is replaced or emptied at once. A
		/// non-special ability arriving mid-swing (ATTACKING with the cooldown not full) is stored
		/// in nextAbility for ProcessLogic, and false is returned. Otherwise the old slot becomes
		/// lastAbility (the base ability the first time), the new slot takes the placement and
		/// target, and true is returned.
		/// </summary>
		public bool ApplyAbility(AbilityInfo ability, Fix64 placementPosX, Fix64 placementPosY, int targetId = 0)
		{
			if (ability.AbilityId == unitData.specialAbilityId)
			{
                specialAttackCooldown = 0;
            	superAttack = true;
			}
			else if (ability.AbilityId == baseAbility.AbilityId)
			{
				superAttack = false;
			}

			if (ability.data.movementAbilityId != 0)
			{
				movementAbility = new AbilityInfo(GameAbilityData.Get((int)ability.data.movementAbilityId, level, rarity));
			}
			else 
			{
				movementAbility = new AbilityInfo();
			}
			// Only want to delay non super abilities, plus just in case players somehow get the attack state without finishing the animation
			if (ability.AbilityId != unitData.specialAbilityId && (state != State.SUMMON && state == State.ATTACKING && AbilityCooldown != Round(CurrentAbility.AttackRate)))
			{
				nextAbility = new AbilityInfo(ability);
				nextAbility.PlacementPosX = placementPosX;
				nextAbility.PlacementPosY = placementPosY;
				nextAbility.DefenderId = targetId;
				applyNewAbility = true;
				return false;
			}
			else
			{
				if (lastAbility.AbilityId == 0)
				{
					lastAbility = new AbilityInfo(baseAbility);
				}
				else
				{
					lastAbility = currentAbility;
				}
			}

			currentAbility = new AbilityInfo(ability);
			currentAbility.PlacementPosX = placementPosX;
			currentAbility.PlacementPosY = placementPosY;
            currentAbility.DefenderId = targetId;
            this.targetId = targetId;
			setTarget = true;
			return true;
		}

		/// <summary>
		/// Applies a stored slot at (0, 0), then carries over its cooldown and defender id, so a
		/// saved ability resumes mid-cooldown with its target.
		/// </summary>
		public void ApplyAbility(AbilityInfo ability)
		{
			ApplyAbility(ability, 0, 0);
			currentAbility.AbilityCooldown = ability.AbilityCooldown;
			targetId = ability.DefenderId;
		}

		/// <summary>
		/// Retargeting is allowed only when there is no target, or when on the base ability and not
		/// mid-attack.
		/// </summary>
		public virtual bool FindTargets()
		{
			return targetId == 0 || (state != State.ATTACKING && BaseAbility()); //Don't change Target while killing it.
		}

		public virtual void SetTarget(int defenderId)
		{
			targetId = defenderId;
			setTarget = true;
		}

		/// <summary>
		/// Summons for the current ability, then processes it as an attack. Spawn delay applies
		/// only in arena or for the player team. Building spawns and the on-spawn ability use the
		/// stored placement, and the others use the unit's position. Projectiles are created when
		/// the ability has salvos and fired with no target. Otherwise each salvo member spawns at a
		/// shape offset with its intro staggered by SPAWN_INTRO_TIME_VARIANCE per index, and one
		/// deploy timer is shown at their average position.
		/// </summary>
		public virtual void ProcessSummon(GameState gameState)
		{
			Fix64Vec2 placePosition = position;
			GameUnitData spawnUnit = GameUnitData.Get(CurrentAbility.spawnUnitId, 1, Rarity.BASIC);

			Fix64 spawnIntroTime = 0;
			if (gameState.battleMode == GameState.BattleMode.ARENA || team == GameConstants.PLAYER_TEAM)
			{
				spawnIntroTime = CurrentAbility.spawnDeployTime;
			}

			if (GameAbilityData.SpawnBuilding(CurrentAbility.attackType) || CurrentAbility.ID == onSpawnAbility.AbilityId)
			{
				placePosition.x = currentAbility.PlacementPosX;
				placePosition.y = currentAbility.PlacementPosY;
			}

			if (spawnUnit != null && spawnUnit.unitType == GameUnitData.UnitType.PROJECTILE)
			{
				if (CurrentAbility.spawnsPerSalvo > 0)
				{
					spawnProjectiles = gameState.SpawnProjectile(this, null, team);
				}
				gameState.FireProjectile(spawnProjectiles, null);
			}
			else if (CurrentAbility.spawnUnitId != 0)
			{
				Fix64 avgX = 0;
                Fix64 avgY = 0;
				for (int i = 0; i < CurrentAbility.spawnsPerSalvo; ++i)
				{
					Fix64Vec2 offset = Fix64Vec2.Zero;
					gameState.SpawnShapeOffset(i, CurrentAbility.spawnsPerSalvo, CurrentAbility.spawnShape, GameUnitData.Get(CurrentAbility.spawnUnitId, 1, Rarity.BASIC).bodyRadius, out offset);
					GameUnit spawnedUnit = gameState.SpawnUnit(CurrentAbility.spawnUnitId, team, -1, placePosition.x + offset.x, placePosition.y + offset.y, i * GameConstants.SPAWN_INTRO_TIME_VARIANCE, CurrentAbility.level, 
				                                                CurrentAbility.rarity, CurrentAbility.attackType, holographic, id, SuperAbility());
					spawnedUnit.deployTime = spawnIntroTime;
					avgX += spawnedUnit.position.x;
					avgY += spawnedUnit.position.y;
				}
				
				GameManager_Local.Instance.ShowDeployTimer(spawnIntroTime + GameConstants.SPAWN_INTRO_TIME, avgX/CurrentAbility.spawnsPerSalvo, avgY/CurrentAbility.spawnsPerSalvo, CurrentAbility.spawnUnitId);	
			}
			
			gameState.ProcessAttack(this, gameState.GetUnitWithID(targetId));

			if (gameState.gameStateEventHandler != null)
			{
				gameState.gameStateEventHandler.UnitAttacked(id, attacks);
			}
		}

		/// <summary>
		/// The bonus needs a positive specialAttackBonus and either enough movement time or an
		/// ability flagged firstAttack.
		/// </summary>
		private bool UseSpecialAttack()
		{
			return CurrentAbility.specialAttackBonus > 0 && 
				(movementTime >= CurrentAbility.targetMoveDuration || CurrentAbility.firstAttack);
		}
			
		/// <summary>
		/// Compares unit states field by field: attacks and projectiles entry by entry in order,
		/// then identity, positions, health, lifetime, ability slots, flags, state and timers.
		/// Status effects and the per-tick modifiers are not compared.
		/// </summary>
		public bool Equals(GameUnit other)
		{
			if (attacks.Count != other.attacks.Count)
				return false;

			for (int i = 0; i < attacks.Count; ++i)
			{
				AttackData data1 = attacks[i];
				AttackData data2 = other.attacks[i];
				if (data1 != data2)
				{
					return false;
				}
			}

			if (spawnProjectiles.Count != other.spawnProjectiles.Count)
				return false;

			for (int i = 0; i < spawnProjectiles.Count; ++i)
			{
				if (spawnProjectiles[i] != other.spawnProjectiles[i])
				{
					return false;
				}
			}

			bool result = id == other.id && team == other.team &&
				level == other.level && rarity == other.rarity &&
				position == other.position && desiredPosition == other.desiredPosition &&
				targetPosition == other.targetPosition && targetId == other.targetId &&
	            unitData.ID == other.unitData.ID &&
                health == other.health && lifeTime == other.lifeTime &&
				currentAbility == other.currentAbility && lastAbility == other.lastAbility && nextAbility == other.nextAbility && 
                startPosition == other.startPosition && spawnPosition == other.spawnPosition && spawnTick == other.spawnTick &&
			    restoreBaseAbility == other.restoreBaseAbility && applyNewAbility == other.applyNewAbility && 
			    setTarget == other.setTarget && attackReady == other.attackReady &&
			    state == other.state && stateTimeTotal == other.stateTimeTotal &&
                stateTimeRemaining == other.stateTimeRemaining && moving == other.moving &&
			    superAttack == other.superAttack;
			if (!result)
				return false;
			
			return result;
		}

		/// <summary>
		/// Only the exact same runtime type can compare equal, so a subclass instance never equals
		/// a plain GameUnit.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			if (obj.GetType() != this.GetType())
			{
				return false;
			}
			return Equals(obj as GameUnit);
		}

        /// <summary>
        /// Tests circle overlap between the attack radius and other's body, with the radius raised
        /// to AGGRO_RANGE when useAggroRadius is set. While attacking a moving target, it also
        /// steps the target toward its targetPosition once per tick for the remaining wind-up
        /// (AttackRate − AttackTime), and counts it as in range if it will arrive. For example, 0.4
        /// s of wind-up at a 0.1 s tick checks four steps ahead.
        /// </summary>
        public bool IsUnitInAttackRange(GameUnit other, bool useAggroRadius = false)
        {
            Fix64 attackRadius = CurrentAbility.attackRadius + bonusAttackRange;
            if (useAggroRadius)
            {
                if (attackRadius < GameConstants.AGGRO_RANGE)
                {
                    attackRadius = GameConstants.AGGRO_RANGE;
                }
            }
			bool currentResult = Utils.DoCirclesCollide(position, attackRadius, other.position, other.unitData.bodyRadius);
			Fix64 timeUntilAttack = CurrentAbility.AttackRate - CurrentAbility.AttackTime;
			if (!currentResult && state == State.ATTACKING && timeUntilAttack > 0 && other.moving && other.curMovementSpeed != 0)
			{
				Fix64Vec2 prediction = other.position;
				for (float i = 0; i < timeUntilAttack; i += (float)GameConstants.LOGIC_TICK_DELAY_SECONDS)
				{
					Fix64Vec2 diffPrediction = other.targetPosition - prediction;
					Fix64 distPrediction = diffPrediction.length();

					if (distPrediction == Fix64.Zero)
					{
						prediction = other.targetPosition;
						continue;
					}
						
					prediction += (diffPrediction * Fix64.Min(other.curMovementSpeed/distPrediction, 1));
				}
				currentResult = Utils.DoCirclesCollide(position, attackRadius, prediction, other.unitData.bodyRadius);
			}
			return currentResult;
		}

		/// <summary>
		/// Buildings each add half of BUILDING_PLACEMENT_SPREAD, so two buildings need the full
		/// spread between their bodies.
		/// </summary>
		public bool IsUnitColliding(GameUnit other)
		{
            if (IsBuilding() && other.IsBuilding())
            {
                return Utils.DoCirclesCollide(position, unitData.bodyRadius + (GameConstants.BUILDING_PLACEMENT_SPREAD/2), 
                                              other.position, other.unitData.bodyRadius + (GameConstants.BUILDING_PLACEMENT_SPREAD/2));
            }

            return Utils.DoCirclesCollide(position, unitData.bodyRadius, other.position, other.unitData.bodyRadius);
        }

		public virtual object Clone()
		{
			return new GameUnit(this);
		}

        /// <summary>
        /// Rounds to five decimals so cooldown values compare exactly with the == checks in
        /// ProcessLogic.
        /// </summary>
        protected double Round(Fix64 value)
        {
            return Math.Round(value, 5);
        }


		/// <summary>
		/// Ready means the countdown sits exactly at the full AttackRate.
		/// </summary>
		protected bool ReadyToAttack()
		{
			return attackReady && AbilityCooldown == AttackRate;
		}

        /// <summary>
        /// True once the countdown has fallen to AttackTime or below.
        /// </summary>
        protected bool Attack()
        {
			return attackReady && AbilityCooldown <= AttackTime;
        }

		/// <summary>
		/// For example, totalHealth 1000 with 4 segments gives 250 per segment and a first
		/// threshold at 750. Nothing changes while segments are off.
		/// </summary>
		protected void UpdateHealthSegments()
		{
			if (SegmentedHealth)
			{
            	healthPerSegment = totalHealth/(Fix64)GameConstants.NUM_HP_SEGMENTS;
				segmentHP = totalHealth-healthPerSegment;
			}
		}

		public int SuperAbilityId()
		{
			return unitData.specialAbilityId;
		}

		public bool SuperAbility()
        {
            return currentAbility.AbilityId == unitData.specialAbilityId;
        }

        protected bool SpawnAbility()
        {
            return currentAbility.AbilityId == onSpawnAbility.AbilityId;
        }

		public bool BaseAbility()
		{
			return baseAbility.AbilityId == currentAbility.AbilityId;
		}

		/// <summary>
		/// IDLE with time still on the timer, which is how a unit waits out its deployTime.
		/// </summary>
		public bool Deploying()
		{
			return state == State.IDLE && stateTimeRemaining > 0;
		}

		/// <summary>
		/// Leaders gain super meter, except enemy bosses.
		/// </summary>
		public bool CanUpdateSuper()
		{
			return IsLeader() && (team != GameConstants.ENEMY_TEAM || (team == GameConstants.ENEMY_TEAM && !Boss));
		}

		public const string PUSHCALC = "PushUnitCalc";
	}
}
