/*
 * Drives a computer-controlled player in the local game. Each frame, Update fills one card slot
 * with a candidate AIAction from CreateEventForCardAtIndex, which picks a position through
 * acquireTarget (an area grid search or the nearest single unit) and adds up damage and spawned
 * health. Once candidates exist, CheckForUsableAbility records board statistics and scores them on
 * one call, then plays the best slot on a later call if energy allows, and starts a cooldown.
 * updateAllActions expires old candidates and reopens calculation from that slot. Nothing runs
 * until RoundStarted, and RoundEnded stops the loop.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DLC;
using FixMath.NET;
using UnityCommon;
using DalleNia.State;
using DalleNia.Shared;
using DalleNia.Tutorial;

namespace DalleNia {
	public class PlayerAI_Local : Player_Local 
	{
		/// <summary>
		/// Board statistics written by AoEWeight each time candidates are scored; the two averages
		/// keep their old values when there are no enemies.
		/// </summary>
		private Fix64 healthPerEnemy = 0;
		private Fix64 aoePerEnemy = 0;
		private Fix64 attackingEnemies = 0;
		private Fix64 friendsEngagedInCombat = 0;

		// Scoring
        private static int ARMOR_BUFF_HEALTH_EQUIVALENCY = 50;
		/// <summary>
		/// Conversion rates for status effects, applied per target hit: each point of an ARMOR_BUFF
		/// modifier counts as 50 spawned health, and each point of DAMAGE_BUFF counts as 100
		/// damage.
		/// </summary>
		private static int DAMAGE_BUFF_EQUIVALENCY = 100;
		/// <summary>
		/// Score margin: a candidate must beat the current best by more than this to replace it,
		/// and it gets this much extra for differing from the last played attack type when the
		/// current best repeats that type.
		/// </summary>
		private int tieScoreThreshold = 100;

		// Init
		private bool initialized = false;
		/// <summary>
		/// Set by RoundEnded; while it is true, Update returns at once, and nothing in this class
		/// clears it.
		/// </summary>
		private bool roundEnded = false;

		// Internal loop
		private bool allSlotActionsCalculated = false;
		/// <summary>
		/// Set whenever a slot is visited for calculation; tells CheckForUsableAbility that it must
		/// score before anything can be played.
		/// </summary>
		private bool unscoredEventInArray = false;
		/// <summary>
		/// Blocks CheckForUsableAbility; see OnUpdatedGamestate for when it is set.
		/// </summary>
		private bool dontUseAbility = false;
		/// <summary>
		/// Slot cursor used by Update, running from 0 to 4; at 4 all slots have been visited.
		/// </summary>
		private int currentSlotToCalculate = 0;
		/// <summary>
		/// Attack type of the last card played, used by scoring to favour variety; set back to
		/// CAST_SPELL_FRIENDLY when abilities are refreshed.
		/// </summary>
		private GameAbilityData.AttackType lastActionType = GameAbilityData.AttackType.CAST_SPELL_FRIENDLY;
		/// <summary>
		/// -1 together with -99999 means no best candidate yet; every place that invalidates the
		/// choice restores both values.
		/// </summary>
		private int topEventIndex = -1;
		private int topEventScore = -99999;
		/// <summary>
		/// Time.time before which Update does nothing; it is pushed forward by
		/// applyAIActionWaitTime at round start and on energy changes.
		/// </summary>
		private float waitTime = 0;
		/// <summary>
		/// Seconds left before another card may be played. It keeps counting below zero, which lets
		/// Update force a choice once the value is far enough past zero.
		/// </summary>
		private float executeNextActionCooldown = 0;

		// Calculation results
		private AIAction[] ActionCalculationComplete;
		
		/// <summary>
		/// Links the UI to this player and sizes the candidate array to the slot count; the loops
		/// over slots 0 to 3 need at least four slots.
		/// </summary>
		private void Start() {
			playerUI.player = this;

			// sync variables
			ActionCalculationComplete = new AIAction[playerUI.m_Panel.m_Slots.Length];
		}

		/// <summary>
		/// Arms the AI and restarts slot calculation at 0. A zero or negative applyAIActionWaitTime
		/// leaves waitTime alone, and Update then never runs the AI.
		/// </summary>
		public override void RoundStarted() {
			initialized = true;			
			allSlotActionsCalculated = false;
			currentSlotToCalculate = 0;
			topEventIndex = -1;
			topEventScore = -99999;

			if (applyAIActionWaitTime > 0) {
				waitTime = Time.time + applyAIActionWaitTime;
			}
		}

		public override void RoundEnded() {
			roundEnded = true;
		}

		public override void OnUpdatedGamestate(GameState gamestate, float currentEnergy) {
			// Only acts after RoundStarted, and only when the incoming energy for this team
			// differs from the current Energy.
			if (initialized == true && Energy != gamestate.players[team].energy) {
					// Once the wait has passed, an energy change discards all candidates and
					// starts a new wait of applyAIActionWaitTime seconds before the AI acts again.
					if (initialized == true && !roundEnded && waitTime > 0 && Time.time >= waitTime) {
					// resetting
					ResetCalculations();
					waitTime = Time.time + applyAIActionWaitTime;
				}

				// Always false once the initial tutorial is complete; before that, the AI holds
				// back while the player team's essential unit has less than one health segment.
				dontUseAbility = (TutorialManager.Instance.HasInitialTutorialBeenCompleted() ? false : gamestate.players[GameConstants.PLAYER_TEAM].EssentialUnit.Health < gamestate.players[GameConstants.PLAYER_TEAM].EssentialUnit.healthPerSegment);
			}

			// The base update runs after the AI bookkeeping.
			base.OnUpdatedGamestate(gamestate, currentEnergy);
		}

		/// <summary>
		/// After the base refreshes the slots, this drops every candidate by allocating a fresh
		/// array, clears the best choice and selects slot 0; the slot cursor keeps its value.
		/// </summary>
		public override void UpdateAvailableAbilities(int unitId) {
			base.UpdateAvailableAbilities(unitId);
			ActionCalculationComplete = new AIAction[playerUI.m_Panel.m_Slots.Length];
			topEventIndex = -1;
			topEventScore = -99999;
			playerUI.m_Panel.CardSelected(0);
			lastActionType = GameAbilityData.AttackType.CAST_SPELL_FRIENDLY;
		}

		/// <summary>
		/// Clears every candidate and the best choice and puts the cursor back to 0, so Update
		/// recomputes all four slots, one per frame.
		/// </summary>
		public void ResetCalculations() {
			allSlotActionsCalculated = false;
			currentSlotToCalculate = 0;
			topEventIndex = -1;
			topEventScore = -99999;
			
			for (int i = 0; i < 4; i++) {
				ActionCalculationComplete[i] = null;
			}
		}

		/// <summary>
		/// Per-frame loop: visits at most one slot, tries to act when the cooldown has run out and
		/// no wave transition is under way, and always ages the candidates.
		/// </summary>
		private void Update() {
			// only run AI after the game has started
			if (!initialized || roundEnded || applyAIActionWaitTime <= 0 || Time.time < waitTime) return;

			// Find valid abilities
			if (allSlotActionsCalculated == false) {
				// Disabled or already-filled slots are skipped but still advance the cursor. A
				// null result still sets unscoredEventInArray.
				if (playerUI.m_Panel.m_Slots[currentSlotToCalculate].m_Disabled == false 
					&& ActionCalculationComplete[currentSlotToCalculate] == null) {
					ActionCalculationComplete[currentSlotToCalculate] = CreateEventForCardAtIndex(currentSlotToCalculate);
					unscoredEventInArray = true;
				}

				++currentSlotToCalculate;

				// Four frames after a reset, every slot has been visited.
				if (currentSlotToCalculate >= 4) {
					allSlotActionsCalculated = true;
				}
			}

			// Score actions, execute the best one
			executeNextActionCooldown -= Time.unscaledDeltaTime;
			if (executeNextActionCooldown <= 0 && !GameManager_Local.Instance.GetCurrentGameState().movingToNextWave) {
				// Normally waits until every slot has been visited. If energy is full and the
				// cooldown is at least twice AI_DEFAULT_CARD_COOLDOWN overdue, it acts on whatever
				// exists; with a cooldown of 3, that is at -6.
				if (allSlotActionsCalculated == true || (executeNextActionCooldown <= -2 * (float)GameConstants.AI_DEFAULT_CARD_COOLDOWN  && energy >= GameConstants.MAX_ENERGY)) {
					CheckForUsableAbility();
				}			
			}

			// Update actions for invalidate timing
			{
				// Runs every frame, even while the cooldown blocks acting.
				updateAllActions();
			}
		}

		/// <summary>
		/// Builds a candidate for one slot. It returns null if the slot is already filled, the card
		/// or its data is missing, the ID is not positive, or no in-bounds position is found.
		/// Spells aim their own area; unit and building cards aim the spawned unit's on-spawn
		/// ability first and fall back to its base ability.
		/// </summary>
		private AIAction CreateEventForCardAtIndex(int indexToCal) {
			if (ActionCalculationComplete[indexToCal] != null) {
				return null;
			}

			Card currentCard = playerUI.m_Panel.m_Slots[indexToCal].m_Card;
			if (currentCard == null || currentCard.GameData == null || currentCard.GameData.ID <= 0) {
				return null;
			}
			
			// get an ideal position for the use
			Fix64Vec2 pos = new Fix64Vec2();
			bool usePosIsValid = false;
			// The opponent by default; 1 - team assumes the two teams are numbered 0 and 1.
			int targetTeam = 1 - team;
			int numOfTargets = 0;
			int targetUnitId = -1;

            bool isUnitOrBuilding = GameAbilityData.SpawnBuilding(currentCard.GameData.attackType) || GameAbilityData.SpawnUnits(currentCard.GameData.attackType);
			bool isSpawnLeaderAbility = GameAbilityData.SpawnLeader(currentCard.GameData.attackType);
            bool isSpell = GameAbilityData.CastSpell(currentCard.GameData.attackType);
            
			if (isSpell) {
				if (GameAbilityData.FriendlyAbility(currentCard.GameData.attackType)) {
					targetTeam = team;
				}
				// The first pass counts only attacking units. With zero hits, it searches again
				// over all units, but friendly spells search again only at full energy.
				acquireTarget((int)currentCard.GameData.aoeRadius, 0, targetTeam, out pos, out numOfTargets, out targetUnitId, false, true);
                if (numOfTargets == 0) {
                    if (targetTeam != team || energy >= GameConstants.MAX_ENERGY) {
                        acquireTarget((int)currentCard.GameData.aoeRadius, 0, targetTeam, out pos, out numOfTargets, out targetUnitId, false, false);
                    }
                }
                // Spells are checked against the level bounds with no body margin.
                usePosIsValid = GameManager_Local.Instance.GetCurrentGameState().IsWithinLevelBounds(pos.x, pos.y, 0, team);
			} else if (isUnitOrBuilding) {
               
				// Cards with a deploy time target the own team, unless the on-spawn ability below
				// is hostile.
				if (currentCard.GameData.spawnDeployTime > 0) {
					targetTeam = team;
				}

                var spawnUnitData = GameUnitData.Get(currentCard.GameData.spawnUnitId, 1, Rarity.BASIC);

				if (spawnUnitData != null) {
					// grab ability data for the on spawn ability
					var spawnOnSpawnAbility = GameAbilityData.Get((int)spawnUnitData.onSpawnAbilityId, 1, Rarity.BASIC);
					if (spawnOnSpawnAbility != null) {
						
						bool isFriendly = GameAbilityData.FriendlyAbility(spawnOnSpawnAbility.attackType);
						if (!isFriendly) {
							targetTeam = 1 - team;
						}

						// find the best target for this ability
						acquireTarget((int)spawnOnSpawnAbility.aoeRadius, 0, targetTeam, out pos, out numOfTargets, out targetUnitId, true, isFriendly);

						// attack the attackers first
						if (numOfTargets == 0) {
							// Friendly on-spawn abilities search again over all units; hostile
							// ones keep the attackers-only result.
							if (isFriendly) {
								acquireTarget((int)spawnOnSpawnAbility.aoeRadius, 0, targetTeam, out pos, out numOfTargets, out targetUnitId, true, false);
							}
						}

						// Moves the spawn away from the aimed centre by the aoe radius, lowering y
						// for the player team and raising it for the enemy. The result is clamped
						// to [bodyRadius, maxSpawnY - bodyRadius]; for example, player y 20,
						// radius 3, body 1 and maxSpawnY 15 give Clamp(17, 1, 14) = 14.
						if (numOfTargets > 0) {
							if (team == GameConstants.PLAYER_TEAM) {
								pos.y = Fix64.Clamp(pos.y - spawnOnSpawnAbility.aoeRadius, spawnUnitData.bodyRadius, GameManager_Local.Instance.GetCurrentGameState().players[team].maxSpawnY - spawnUnitData.bodyRadius);
							} else {
								pos.y = Fix64.Clamp(pos.y + spawnOnSpawnAbility.aoeRadius, spawnUnitData.bodyRadius, GameManager_Local.Instance.GetCurrentGameState().players[team].maxSpawnY - spawnUnitData.bodyRadius);
							}
						}

						usePosIsValid = GameManager_Local.Instance.GetCurrentGameState().IsWithinLevelBounds(pos.x, pos.y, (float)spawnUnitData.bodyRadius, team);
						// A position outside bounds counts as no target, which sends control to
						// the base-ability fallback below.
						if (!usePosIsValid) {
							numOfTargets = 0;
						}
					}

					    // Fallback: aims the spawned unit's base ability, trying attacking units
					    // first and then any unit.
					    if (numOfTargets == 0) {
                            // default target
                            // grab ability data for the spawned ability
                            var spawnAbility = GameAbilityData.Get(spawnUnitData.baseAbilityId, 1, Rarity.BASIC);

                            // find the best target for this ability
                            acquireTarget((int)spawnAbility.aoeRadius, (int)spawnAbility.attackRadius, targetTeam, out pos, out numOfTargets, out targetUnitId, true, true);
                            if (numOfTargets == 0) {
                                acquireTarget((int)spawnAbility.aoeRadius, (int)spawnAbility.attackRadius, targetTeam, out pos, out numOfTargets, out targetUnitId, true, false);
                            }

                            // In swarm mode, the enemy AI replaces the found y with one of two
                            // fixed spawn rows, each chosen half the time.
                            if (GameManager_Local.Instance.GetCurrentGameState().battleMode == GameState.BattleMode.SWARM 
                                && team == GameConstants.ENEMY_TEAM) {
                                float zoneIndex = UnityEngine.Random.Range(0, 1f);
                                pos.y = (zoneIndex >= 0.5f ? GameConstants.ENEMY_MIN_SPAWN_Y_SWARM : GameConstants.ENEMY_MAX_SPAWN_Y_SWARM);
                            } else if (spawnAbility.classType != GameAbilityData.ClassType.TANK) {
                                // Non-tank units are offset by their attack radius; tanks keep the
                                // aimed position. With rand in [0, 3), half the time y moves as
                                // above, a quarter of the time x moves left and a quarter right,
                                // clamped so the body stays inside the level width.
                                float rand = UnityEngine.Random.Range(0, 3f);
                                if (rand < 1.5) {
                                    // go from front
                                    if (team == GameConstants.PLAYER_TEAM) {
                                        pos.y = Fix64.Clamp(pos.y - spawnAbility.attackRadius, spawnUnitData.bodyRadius, GameManager_Local.Instance.GetCurrentGameState().players[team].maxSpawnY - spawnUnitData.bodyRadius);
                                    } else {
                                        pos.y = Fix64.Clamp(pos.y + spawnAbility.attackRadius, spawnUnitData.bodyRadius, GameManager_Local.Instance.GetCurrentGameState().players[team].maxSpawnY - spawnUnitData.bodyRadius);
                                    }
                                } else if (rand < 2.25) {
                                    pos.x = Fix64.Clamp(pos.x - spawnAbility.attackRadius, -GameConstants.LEVEL_WIDTH * 0.5m + spawnUnitData.bodyRadius, GameConstants.LEVEL_WIDTH * 0.5m - spawnUnitData.bodyRadius);
                                } else {
                                    pos.x = Fix64.Clamp(pos.x + spawnAbility.attackRadius, -GameConstants.LEVEL_WIDTH * 0.5m + spawnUnitData.bodyRadius, GameConstants.LEVEL_WIDTH * 0.5m - spawnUnitData.bodyRadius);
                                }
                            }
                        }

					// The final bounds check includes the body radius and decides validity for
					// unit and building cards.
					usePosIsValid = GameManager_Local.Instance.GetCurrentGameState().IsWithinLevelBounds(pos.x, pos.y, (float)spawnUnitData.bodyRadius, team);
				}
			}

			// if we found a very good pos
			if (usePosIsValid) {
				// create the AI action
				Vector3 worldPos;
				GameManager_Local.Instance.ConvertGameStateToWorldPosition(pos, out worldPos);

				AIAction aiAction = new AIAction();
				
				aiAction.attackPos = worldPos;
				aiAction.currCardIndex = indexToCal;
				// Starts at -1; scoreAllActions adds to it.
				aiAction.score = -1;
				aiAction.numOfTargets = numOfTargets;
				GameUnitData spawnUnitData;
				// Spawned health is unit health times units per salvo; for example, 200 health and
				// 3 per salvo give 600.
				if (currentCard.GameData.spawnsPerSalvo > 0) {
					spawnUnitData = GameUnitData.Get(currentCard.GameData.spawnUnitId, 1, Rarity.BASIC);
					if (spawnUnitData != null) {
						aiAction.hpSpawned = (int)(spawnUnitData.health * currentCard.GameData.spawnsPerSalvo);
					}
				}
				Fix64 crowdControlDuration = Fix64.Zero; 
				// Direct damage plus area damage per target, for example 50 + 20 × 3 = 110.
				// Single-target aims report zero targets, so they count only direct damage.
				aiAction.damage = (int)(currentCard.GameData.damage + currentCard.GameData.aoeDamage * numOfTargets);
				
				foreach (GameAbilityData.StatusEffectData sed in currentCard.GameData.statusEffectsData) {
					if (sed.effect == GameAbilityData.StatusEffect.ARMOR_BUFF) {
					    // The modifier is truncated to int first; a modifier of 2 on 3 targets
					    // adds 2 × 50 × 3 = 300.
					    aiAction.hpSpawned += (int)sed.modifier * ARMOR_BUFF_HEALTH_EQUIVALENCY * numOfTargets;
					}

					if (sed.effect == GameAbilityData.StatusEffect.DAMAGE_BUFF) {
					    aiAction.damage += (int)sed.modifier * DAMAGE_BUFF_EQUIVALENCY * numOfTargets;
					}  
					
					if (sed.effect == GameAbilityData.StatusEffect.DAMAGE_OVER_TIME) {
					    // Truncated only after the whole product, so fractional modifiers and
					    // durations still contribute.
					    aiAction.damage += (int)(sed.modifier * sed.duration * numOfTargets * GameConstants.DAMAGE_OVER_TIME_BASE);
					}

					// The longest duration of any effect type becomes the crowd-control duration.
					if (sed.duration > crowdControlDuration) {
						crowdControlDuration = sed.duration;
					}
				}

				// precalculate crowdcontrol
				aiAction.crowdCntrlDur = (float)crowdControlDuration;

				// save the event
				aiAction.ability.team = team;
				// The ability event carries game-state coordinates, while attackPos holds the
				// converted world position that CheckForUsableAbility plays at.
				aiAction.ability.targetX = pos.x;
				aiAction.ability.targetY = pos.y;
				aiAction.ability.time = GameManager_Local.Instance.GetCurrentGameState().time;
				aiAction.ability.abilityId = currentCard.GameData.ID;

				return aiAction;
			}

			return null;
		}

		/// <summary>
		/// A positive aoeRadius searches for the densest area and reports how many units it covers.
		/// Otherwise the nearest single unit is chosen, numOfTargets stays 0, and only this path
		/// sets targetUnitID.
		/// </summary>
		private void acquireTarget(int aoeRadius, int attackRange, int targetTeam, out Fix64Vec2 targetPos, out int numOfTargets, out int targetUnitID, bool isSummon, bool onlyAttackers) {
			numOfTargets = 0;
			targetUnitID = -1;

			if (aoeRadius > 0) {
				acquireTargetAoE(aoeRadius, targetTeam, out targetPos, out numOfTargets, isSummon, onlyAttackers);
			} else {
				acquireSingleTarget(attackRange, targetTeam, out targetPos, out targetUnitID, isSummon);
			}
		}

		/// <summary>
		/// For each integer grid cell, counts how many target units lie within aoeRadius, then
		/// returns the best cell and its count. The grid is LEVEL_WIDTH wide and LEVEL_HEIGHT plus
		/// the enemy minimum spawn y tall, indexed with offsets of half the width and half the
		/// height.
		/// </summary>
		private void acquireTargetAoE(int aoeRadius, int targetTeam, out Fix64Vec2 targetPos, out int numOfTargets, bool isSummon, bool onlyAttackers) {		
			int terrainSize = (int)GameManager_Local.Instance.GetMinSpawnY(GameConstants.ENEMY_TEAM, false);
			List<GameUnit> targets = GameManager_Local.Instance.GetUnits(targetTeam);

			// create an area just like the spiral pattern we use in the level logic
			int[,] spiral = new int[(int)GameConstants.LEVEL_WIDTH, (int)GameConstants.LEVEL_HEIGHT + terrainSize];
			int gridLevelHalfWidth = (int)GameConstants.LEVEL_WIDTH / 2;
			int gridLevelHalfHeight = (int)GameConstants.LEVEL_HEIGHT / 2;

			// define the max target area
			int radiusSquared = aoeRadius * aoeRadius;
			int mostTargetsHit = 0;
			int mostTargetsHitX1 = (int)(-GameConstants.LEVEL_WIDTH);
			int mostTargetsHitY1 = (int)GameConstants.LEVEL_HEIGHT + terrainSize;
			int mostTargetsHitX2 = 0;
			int mostTargetsHitY2 = 0;

			// find all units within this area
			int minX = -gridLevelHalfWidth;
			int maxX = gridLevelHalfWidth;
			int minY = -gridLevelHalfHeight + terrainSize;
			int maxY = gridLevelHalfHeight + terrainSize;

			foreach (GameUnit target in targets) {
				minX = (int)(-GameConstants.LEVEL_WIDTH) / 2;
				maxX = (int)(GameConstants.LEVEL_WIDTH) / 2;
				minY = -gridLevelHalfHeight + terrainSize;
				maxY = gridLevelHalfHeight + terrainSize;

				// grab a box around this unit
				int targetMinX = Mathf.Max((int)target.position.x - aoeRadius, minX);
				int targetMaxX = Mathf.Min((int)target.position.x + aoeRadius, maxX);
				
				// Min and Max swap the box ends when clipping inverts the range, as for a unit
				// outside the level.
				minX = Mathf.Min(targetMinX, targetMaxX);
				maxX = Mathf.Max(targetMinX, targetMaxX);

				int targetMinY = Mathf.Max((int)target.position.y - aoeRadius, minY);
				int targetMaxY = Mathf.Min((int)target.position.y + aoeRadius, maxY);

				minY = Mathf.Min(targetMinY, targetMaxY);
				maxY = Mathf.Max(targetMinY, targetMaxY);

				// give all nearby tiles a score
				for (int targetTileY = minX; targetTileY < maxX; targetTileY++) {
					for (int targetTileX = minY; targetTileX < maxY; targetTileX++) {
                        // if we only count attackers, skip non-attackers
                        if (onlyAttackers == false || target.state == GameUnit.State.ATTACKING) {
							// measure distance
							int dx = targetTileY - (int)target.position.x;
							int dy = targetTileX - (int)target.position.y;

							int distSq = dx * dx + dy * dy;

							// Strict less-than, so a cell exactly aoeRadius away is left out;
							// radius 3 includes squared distance 8 but not 9.
							if (distSq < radiusSquared) {
								// increment grid
								spiral[targetTileY + gridLevelHalfWidth, targetTileX + gridLevelHalfHeight]++;
							}
						}
					}
				}
			}
			
			// use the grid to find the max spot
			minY = -gridLevelHalfHeight + terrainSize;
			maxY = gridLevelHalfHeight + terrainSize;
			// A higher count resets both corners to the new cell. An equal count extends the
			// second corner only when the cell lies one step past it in x or in y, which builds a
			// run of tied cells.
			for (int tileY = -gridLevelHalfWidth; tileY < gridLevelHalfWidth; tileY++) {
				for (int tileX = minY; tileX < maxY; tileX++) {
					int currentVariant = spiral[tileY + gridLevelHalfWidth, tileX + gridLevelHalfHeight];
					if (currentVariant >= mostTargetsHit) {
						if (currentVariant == mostTargetsHit) {
							// try to grab from the front where possible, so whichever is more left or down
							if (tileY == mostTargetsHitX2 + 1) {
								mostTargetsHitX2 = tileY;
							}

							if (tileX == mostTargetsHitY2 + 1) {
								mostTargetsHitY2 = tileX;
							}
						} else {
							mostTargetsHit = currentVariant;
							mostTargetsHitX1 = tileY;
							mostTargetsHitY1 = tileX;
							mostTargetsHitX2 = mostTargetsHitX1;
							mostTargetsHitY2 = mostTargetsHitY1;
						}					
					}
				}
			}

			// find the average between all of those
			mostTargetsHitX1 = (mostTargetsHitX1 + mostTargetsHitX2) / 2;
			mostTargetsHitY1 = (mostTargetsHitY1 + mostTargetsHitY2) / 2;

			// return them
			targetPos = new Fix64Vec2(mostTargetsHitX1, mostTargetsHitY1);
			numOfTargets = mostTargetsHit;
		}

		/// <summary>
		/// Picks the living unit closest to this team's spawn point, preferring units that are
		/// ATTACKING. Once an attacker is held, a non-attacker can no longer replace it, though a
		/// closer attacker still can. With no unit within range, the default position below is
		/// kept.
		/// </summary>
		private void acquireSingleTarget(int attackRadius, int targetTeam, out Fix64Vec2 targetPos, out int targetUnitID, bool isSummon) {			
			// set targetpos to front of their side
			int terrainSize = (int)GameManager_Local.Instance.GetMinSpawnY(GameConstants.ENEMY_TEAM, false);
			List<GameUnit> targets = GameManager_Local.Instance.GetUnits(targetTeam);

			targetPos = new Fix64Vec2(5, GameManager_Local.Instance.GetMinSpawnY(team, !isSummon)); //just a bit off to avoid exact overlap
			targetUnitID = -1;

			Fix64Vec2 spawnPoint = Fix64Vec2.Zero;

			// Distance is measured from x 0 at the player's minimum or the enemy's maximum spawn
			// y; swarm mode measures from the origin.
			if (team == GameConstants.PLAYER_TEAM) {
				spawnPoint = new Fix64Vec2(0, (int)GameManager_Local.Instance.GetMinSpawnY(team, !isSummon));

				if (GameManager_Local.Instance.GetCurrentGameState().battleMode == GameState.BattleMode.SWARM) {
					spawnPoint = Fix64Vec2.Zero;
				}
			} else if (team == GameConstants.ENEMY_TEAM) {
				spawnPoint = new Fix64Vec2(0, (int)GameManager_Local.Instance.GetMaxSpawnY(team, !isSummon));

				if (GameManager_Local.Instance.GetCurrentGameState().battleMode == GameState.BattleMode.SWARM) {
					spawnPoint = Fix64Vec2.Zero;
				}
			}
			
			// Compared against squared distance, so only units within about 31.6 units qualify.
			Fix64 minDist = 1000;
			GameUnit bestTarget = null;
			bool targetAttacking = false;

			foreach (GameUnit target in targets) {
				if (target.state == GameUnit.State.DEATH) {
					continue;
				}

				Fix64 xDiff = (target.position.x - spawnPoint.x);
				Fix64 yDiff = (target.position.y - spawnPoint.y);
				Fix64 distSqr = (xDiff * xDiff + yDiff * yDiff);

				if (distSqr < minDist) {
					if (target.state == GameUnit.State.ATTACKING) {
						targetAttacking = true;
						minDist = distSqr;
						bestTarget = target;
					} else if (targetAttacking == false) {
						targetAttacking = false;
						minDist = distSqr;
						bestTarget = target;
					}
				}
			}

			if (bestTarget != null) {
				targetPos = bestTarget.position;
				targetUnitID = bestTarget.id;
			}
		}

		/// <summary>
		/// Ages each candidate by Time.deltaTime and drops any older than
		/// AI_ACTION_INVALID_TIMELIMIT, clearing the best choice and moving the cursor back so
		/// Update rebuilds from there. Walking from slot 3 down leaves the cursor at the lowest
		/// expired slot.
		/// </summary>
		private void updateAllActions() {
			
			for (int i = 3; i >= 0; i--) {
				if (ActionCalculationComplete[i] != null) {
					ActionCalculationComplete[i].timeSinceCalculated += Time.deltaTime;

					if (ActionCalculationComplete[i].timeSinceCalculated > GameConstants.AI_ACTION_INVALID_TIMELIMIT) {
						ActionCalculationComplete[i] = null;

						allSlotActionsCalculated = false;
						currentSlotToCalculate = i;
						topEventIndex = -1;
						topEventScore = -99999;
					}
				}	
			}
		}

		/// <summary>
		/// Adds a random 0 to 999 to each candidate, on top of any earlier score, then keeps a best
		/// with a margin. With a best of 700 and a threshold of 100, 790 loses and 801 wins. A
		/// candidate whose attack type differs from the last card played gets +100 when the current
		/// best repeats that type.
		/// </summary>
		private void scoreAllActions() {
			for (int i = 0; i < 4; i++) {
				if (ActionCalculationComplete[i] != null) {
					// add some randomness
					ActionCalculationComplete[i].score += UnityEngine.Random.Range(0, 1000);

					// choose highest score, ties go to non-identical actions if possible
					if (topEventIndex != i && ActionCalculationComplete[i] != null && ActionCalculationComplete[i].score > topEventScore - tieScoreThreshold) {
						// new action has a different attack type from current top one
						if (playerUI.m_Panel.m_Slots[i].m_Card.GameData.attackType != lastActionType) {
							if (topEventIndex >= 0 && playerUI.m_Panel.m_Slots[topEventIndex].m_Card.GameData.attackType == lastActionType) {
								ActionCalculationComplete[i].score += tieScoreThreshold;
							}
						}

						if (ActionCalculationComplete[i].score > topEventScore + tieScoreThreshold) {
							topEventScore = ActionCalculationComplete[i].score;
							topEventIndex = i;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// With a chosen slot, this plays it if the card is present and affordable. With no choice
		/// but newly visited slots, it records statistics and scores them. With neither, it resets
		/// so the slots are rebuilt. Scoring and playing therefore happen on separate calls.
		/// </summary>
		private void CheckForUsableAbility() {
			if (dontUseAbility) {
				return;
			}
			// We have a result which can be used
			if (topEventIndex > -1) {
				// Use it
				CurrentCard = playerUI.m_Panel.m_Slots[topEventIndex].m_Card;
				
				if (CurrentCard != null && energy >= CurrentCard.Energy && ActionCalculationComplete[topEventIndex] != null) {

					// recalculate if the action is getting stale
					if (ActionCalculationComplete[topEventIndex].timeSinceCalculated > GameConstants.AI_ACTION_INVALID_TIMELIMIT * .75f) {
						ActionCalculationComplete[topEventIndex] = null;
						ActionCalculationComplete[topEventIndex] = CreateEventForCardAtIndex(topEventIndex);
					}

					if (ActionCalculationComplete[topEventIndex] != null) {
						// The slot is selected in the panel before UseAbility and PlayCard run;
						// after that, the candidate and best choice are cleared and the cooldown
						// restarts.
						playerUI.m_Panel.CardSelected(topEventIndex);
						lastActionType = playerUI.m_Panel.m_Slots[topEventIndex].m_Card.GameData.attackType;

						UseAbility(ActionCalculationComplete[topEventIndex].attackPos, CurrentCard);
						playerUI.PlayCard();
						ActionCalculationComplete[topEventIndex] = null;
						topEventIndex = -1;
						topEventScore = -99999;
						executeNextActionCooldown = (float)GameConstants.AI_DEFAULT_CARD_COOLDOWN;
					}
				}
			} else if (unscoredEventInArray == true) {
				AoEWeight();
				scoreAllActions();
				unscoredEventInArray = false;
			} else {
				ResetCalculations();
			}
		}

		/// <summary>
		/// Records board statistics from the current game state: average enemy health and aoe
		/// radius, plus a count for each side. A unit adds one when it is not ATTACKING, and one
		/// more for each living unit on the other side whose unitData.ID equals its targetId.
		/// ATTACKING units add nothing.
		/// </summary>
		private void AoEWeight() {
			// find the strength of all enemies, how much healths they have and how much aoe they have
			List<GameUnit> enemies = GameManager_Local.Instance.GetCurrentGameState().GetUnits((team == 0) ? 1 : 0);
			List<GameUnit> friends = GameManager_Local.Instance.GetCurrentGameState().GetUnits(team);
			
			Fix64 enemyAoeSum = 0;
			Fix64 enemyHpSum = 0;
			Fix64 attackingEnemyCount = 0;
			
			// check attackers and their effected targets
			foreach (GameUnit enemy in enemies) {
				enemyAoeSum += enemy.CurrentAbility.aoeRadius;

				if (enemy.state != GameUnit.State.ATTACKING) {
					attackingEnemyCount += Fix64.One;

					// check for the human target, only weighted if the unit is not attacking
					if (enemy.targetId != 0) {
						// Every living unit with a matching ID adds one, so several units sharing
						// that ID each count.
						for (int j = 0; j < friends.Count; j++) {
							GameUnit friend = friends[j];
							if (friend.unitData.ID == enemy.targetId) {
								if (friend.Health > 0) {
									attackingEnemyCount += Fix64.One;
								}
							}
						}
					}
				}

				// calculate enemy side enemy strength
				enemyHpSum += enemy.Health;
			}

			// With no enemies, the averages keep their previous values instead of dividing by
			// zero.
			if (enemies.Count > 0) {
				healthPerEnemy = enemyHpSum / enemies.Count;
				aoePerEnemy = enemyAoeSum / enemies.Count;
			}
			
			attackingEnemies = attackingEnemyCount;

			// how many of my allies are engaged
			{
				Fix64 friendlyEnemiesAttackingThem = 0;
				// check attackers and their effected targets
				foreach (GameUnit friend in friends) {
					if (friend.state != GameUnit.State.ATTACKING) {
						friendlyEnemiesAttackingThem += Fix64.One;

						// check for the human target, only weighted if the unit is not attacking
						if (friend.targetId != 0) {
							for (int j = 0; j < enemies.Count; j++) {
								GameUnit enemy = enemies[j];
								if (enemy.unitData.ID == friend.targetId) {
									if (enemy.Health > 0) {
										friendlyEnemiesAttackingThem += Fix64.One;
									}
								}
							}
						}
					}
				}
				
				friendsEngagedInCombat = friendlyEnemiesAttackingThem;
			}		
		}
	}
}
