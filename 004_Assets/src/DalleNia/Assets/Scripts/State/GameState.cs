/*
 * Runs one battle as a tick-based simulation on fixed-point numbers. The state keeps a GamePlayer
 * per team, indexed by the team constants, and every live unit and projectile in a dictionary
 * keyed by a generated id. CreateFromLoadout builds the opening state from a Loadout, spawning
 * wave 0 for both teams. Each Simulate call then advances one tick: energy regeneration, every
 * unit's ProcessLogic, collision pushes, removal of units queued by RemoveUnit, and enemy wave
 * progression that moves the player side forward. Targeting, attacks, summons and projectiles
 * change units in place and report through gameStateEventHandler when one is attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaggedLogger;
using UnityEngine;
using FixMath.NET;
using DG.Tweening;
using DalleNia.Shared;

namespace DalleNia.State
{
    /// <summary>
    /// One complete battle snapshot. It can be cloned with the copy constructor and compared field
    /// by field with Equals, so two states built from the same inputs can be checked against each
    /// other.
    /// </summary>
    [Serializable]
    public class GameState : IEquatable<GameState>
    {
        /// <summary>
        /// The values are explicit, so the stored integer for each mode does not depend on
        /// declaration order. DEFEND and SWARM both count as defend modes, RUSH as time sensitive,
        /// and ARENA adds sudden death and a draw outcome.
        /// </summary>
        public enum BattleMode : int
		{
            OVERPOWER = 0,
            STRIKE_TEAM = 1,
            RUSH = 2,
            DEFEND = 3,
            ESCORT = 4,
            SWARM = 5,
            VIP = 6,
            ARENA = 7
		}

        /// <summary>
        /// Compared first in Equals and carried over by the copy constructor.
        /// </summary>
        public int version = 1;
        /// <summary>
        /// Tick counter, raised by one at the start of each Simulate call. It stamps spawnTick on
        /// new units and ProjectileData entries, decides IsValidEvent, and is divided against
        /// LOGIC_TICK_DELAY_SECONDS to compare with match times given in seconds.
        /// </summary>
        public int time;
        /// <summary>
        /// Last id handed out by GenerateUniqueId. Units and projectiles draw from the same
        /// counter, so ids never collide across the two kinds.
        /// </summary>
        public int uuid;
        /// <summary>
        /// True only while IntroSimulate is driving the units; Simulate clears it on every tick.
        /// </summary>
        public bool introCutscene;
        /// <summary>
        /// Index into the waves array of the opponent team. Both teams use it when
        /// CreateFromLoadout spawns wave 0, but only Simulate raises it, and only for the enemy
        /// waves.
        /// </summary>
        public int currentCharacterWave;
        /// <summary>
        /// Set once, on the first Simulate after creation, from the y of the player's essential
        /// unit.
        /// </summary>
        public Fix64 levelPositionOffset = Fix64.Zero;
        /// <summary>
        /// distanceToSpawn of the current enemy wave: how far along y the player's units are moved
        /// when that wave starts.
        /// </summary>
        public Fix64 levelPositionGoal = Fix64.Zero;
        public Fix64 levelInitialPosition = Fix64.Zero;
        /// <summary>
        /// Wave delay in seconds. Simulate compares it with waveTimeCurr ticks after dividing by
        /// LOGIC_TICK_DELAY_SECONDS. With a goal of 10 and a tick of 0.1, the next wave starts
        /// after 100 counted ticks.
        /// </summary>
        public Fix64 waveTimeGoal = Fix64.Zero;
        /// <summary>
        /// Ticks counted toward waveTimeGoal. The count is held while movingToNextWave is true and
        /// reset to zero whenever a wave starts or the current wave is wiped out.
        /// </summary>
        public int waveTimeCurr;
        /// <summary>
        /// Starts true so the first Simulate records levelPositionOffset, which then clears the
        /// flag.
        /// </summary>
        public bool resetLevelOffset = true;
        /// <summary>
        /// True from the tick a new enemy wave is triggered until no non-projectile unit is left in
        /// ENTER_BATTLE. While it is set, enemy energy does not regenerate, wave deaths are not
        /// counted, and FinalWave reports false.
        /// </summary>
        public bool movingToNextWave = false;
        /// <summary>
        /// Set by RemoveUnit when the last enemy of the current wave is gone. It makes the wave
        /// timer run even when waveTimeGoal is zero.
        /// </summary>
        public bool fullWaveDead = false;
        /// <summary>
        /// Match length in seconds, replaced with RUSH_MATCH_TIME for RUSH battles.
        /// </summary>
        public int matchTime = GameConstants.MATCH_TIME;
        /// <summary>
        /// Set once in ARENA when the timer expires with equal defense activations. From then on
        /// every player's energyGenMod is forced to SUDDEN_DEATH_ENERGY_MOD, and the end check adds
        /// MATCH_OVERTIME.
        /// </summary>
        public bool suddenDeath;
        public BattleMode battleMode;
        /// <summary>
        /// The player's essential unit. Wave moves are measured from its start position, and new
        /// units with no target aim at its target y.
        /// </summary>
        public GameUnit refUnit;
        /// <summary>
        /// The reference unit's start position at the moment the current wave move began, used to
        /// interpolate spawn zones while the move is in progress.
        /// </summary>
        Fix64Vec2 lastRefUnitStartPosition = Fix64Vec2.Zero;

        /// <summary>
        /// Indexed by team. Elsewhere team ^ 1 is used to reach the opposing side, which assumes
        /// the two teams are 0 and 1.
        /// </summary>
        public GamePlayer[] players = new GamePlayer[GameConstants.NUM_PLAYERS];
        /// <summary>
        /// Every spawned unit, including projectiles, keyed by the id from GenerateUniqueId. Code
        /// that iterates this dictionary directly must not add or remove entries during the loop.
        /// </summary>
        public Dictionary<int, GameUnit> units = new Dictionary<int, GameUnit>();
        /// <summary>
        /// Projectile handles from the most recent projectile summon in ProcessSummon, which is
        /// also the list FireProjectile trims.
        /// </summary>
        public List<GameUnit.ProjectileData> spawnProjectiles = new List<GameUnit.ProjectileData>();
        /// <summary>
        /// Units passed to RemoveUnit during the current tick. Simulate clears the list before unit
        /// logic runs and deletes the listed ids from units after collisions are resolved.
        /// </summary>
        List<GameUnit> unitsToBeRemoved = new List<GameUnit>();
        /// <summary>
        /// Log of every event applied through ApplyGameEvent, in order; Equals compares it entry by
        /// entry.
        /// </summary>
        public List<GameAbility> gameEvents = new List<GameAbility>();
        /// <summary>
        /// Optional presentation hook. Every notification is guarded by a null check, and the copy
        /// constructor leaves it unset, so a cloned state simulates without notifying anyone.
        /// </summary>
        [NonSerialized] public IGameStateEventHandler gameStateEventHandler;
        [NonSerialized] public ILogger Logger;

        /// <summary>
        /// Order matters here. Each side's leader bonus is checked before its waves are spawned, so
        /// captainAbilityId is known when the captain is created. The player side is built and its
        /// spawn zone updated before the enemy GamePlayer exists, and refUnit is assigned last. The
        /// method requires GameManager_Local.Instance with a current loadout, because FinalWave
        /// reads it, and requires the player's wave 0 to yield an essential unit, because its
        /// position is read directly.
        /// </summary>
        public static GameState CreateFromLoadout(Loadout loadout, IGameStateEventHandler eventHandler = null)
        {
            GameState gs = new GameState();
            gs.battleMode = loadout.battleMode;
            gs.gameStateEventHandler = eventHandler;

            // RUSH is the only mode that changes the match length at creation.
            if(gs.battleMode == BattleMode.RUSH)
                gs.matchTime = GameConstants.RUSH_MATCH_TIME;

            // Player Team sorted into Players array at TEAM 0
            Team playerTeam = loadout.player;
            // The player starts with a spawn band from minus half the level height up to zero, and
            // at the account's level.
            gs.players[GameConstants.PLAYER_TEAM] = new GamePlayer() { level = AccountManager.Current.level, team = 0, energy = GameConstants.STARTING_ENERGY, maxSpawnY = 0, minSpawnY = -GameConstants.LEVEL_HEIGHT * 0.5, energyPoolAdditionalSize = playerTeam.energyPoolAdditionalSize, onDeathOverride = playerTeam.onDeathOverride, energyGenMod = playerTeam.waves[0].energyGenMod };
            gs.checkForLeaderBonus(loadout.player.leaderBonusId, GameConstants.PLAYER_TEAM);
            gs.levelInitialPosition = Fix64.Zero;

            // Pre spawns the entries flagged spawnImmediately and Post spawns the rest. Running
            // both back to back at creation puts every wave-0 unit on the field at once and
            // applies the wave's energy rate.
            gs.CreateCharacterWavePre(loadout, GameConstants.PLAYER_TEAM);
            gs.CreateCharacterWavePost(loadout, GameConstants.PLAYER_TEAM);
            
            // A captain exists only when checkForLeaderBonus assigned a captain ability to this
            // side.
            if (gs.players[GameConstants.PLAYER_TEAM].captainAbilityId != AbilityId.NONE)
            {
                var essentialUnit = gs.players[GameConstants.PLAYER_TEAM].EssentialUnit;

                if (essentialUnit != null)
                {
                    // Placed on the essential unit's position. The cast requires CreateUnitWithId
                    // to return a GameUnitCaptain for this unit id.
                    GameUnitCaptain captain = (GameUnitCaptain)gs.SpawnUnit(70000, GameConstants.PLAYER_TEAM, -1, essentialUnit.position.x, essentialUnit.position.y, Fix64.Zero, AccountManager.Current.level, attack: GameAbilityData.AttackType.CAST_SPELL_FRIENDLY);
                    captain.AssignBaseAbility(gs.players[GameConstants.PLAYER_TEAM].captainAbilityId, captain.level, captain.rarity);
                }
            }

            // The enemy GamePlayer does not exist yet at this point, so UpdateSpawnZones only
            // moves the player's zone here.
            gs.UpdateSpawnZones(gs.players[GameConstants.PLAYER_TEAM].EssentialUnit.position.y + gs.levelInitialPosition);

            // Enemy Team sorted into Players array at TEAM 1
            playerTeam = loadout.opponent;

            // An opposing wave with no energy generation starts with zero energy instead of
            // STARTING_ENERGY.
            if (playerTeam.waves[0].energyGenMod <= 0.0f)
                gs.players[GameConstants.ENEMY_TEAM] = new GamePlayer() { team = 1, energy = 0, maxSpawnY = GameConstants.LEVEL_HEIGHT * 0.5, minSpawnY = 0, energyPoolAdditionalSize = playerTeam.energyPoolAdditionalSize, onDeathOverride = playerTeam.onDeathOverride, energyGenMod = playerTeam.waves[0].energyGenMod };
            else
                gs.players[GameConstants.ENEMY_TEAM] = new GamePlayer() { team = 1, energy = GameConstants.STARTING_ENERGY, maxSpawnY = GameConstants.LEVEL_HEIGHT * 0.5, minSpawnY = 0, energyPoolAdditionalSize = playerTeam.energyPoolAdditionalSize, onDeathOverride = playerTeam.onDeathOverride, energyGenMod = playerTeam.waves[0].energyGenMod };
            // In SWARM the enemy band is stretched down to the bottom of the level, so enemies may
            // spawn over the whole height.
            if (gs.battleMode == BattleMode.SWARM)
                gs.players[GameConstants.ENEMY_TEAM].minSpawnY = -(GameConstants.LEVEL_HEIGHT * 0.5);
            gs.checkForLeaderBonus(loadout.opponent.leaderBonusId, GameConstants.ENEMY_TEAM);
            gs.CreateCharacterWavePre(loadout, GameConstants.ENEMY_TEAM);
            gs.CreateCharacterWavePost(loadout, GameConstants.ENEMY_TEAM);

            if (gs.players[GameConstants.ENEMY_TEAM].captainAbilityId != AbilityId.NONE)
            {
                var essentialUnit = gs.players[GameConstants.ENEMY_TEAM].EssentialUnit;

                if (essentialUnit != null)
                {
                    GameUnitCaptain captain = (GameUnitCaptain)gs.SpawnUnit(70000, GameConstants.ENEMY_TEAM, -1, essentialUnit.position.x, essentialUnit.position.y, Fix64.Zero, loadout.EnemyCharacterLevel, attack: GameAbilityData.AttackType.CAST_SPELL_FRIENDLY);
                    captain.AssignBaseAbility(gs.players[GameConstants.ENEMY_TEAM].captainAbilityId, captain.level, captain.rarity);
                }
            }

            GameManager_Local.Instance.changeAudioSnapshot(true);
            // Enemy units spawned above have already been aimed at the previous refUnit value,
            // which is still unset at that point. Only units spawned after this line use the
            // player's essential unit.
            gs.refUnit = gs.players[GameConstants.PLAYER_TEAM].EssentialUnit;
            return gs;
        }

        /// <summary>
        /// Reads the loadout from GameManager_Local rather than a parameter. With 3 opponent waves
        /// it is true once currentCharacterWave reaches 2, but only while no wave move is in
        /// progress.
        /// </summary>
        public bool FinalWave()
		{
            if (this.currentCharacterWave >= (GameManager_Local.Instance.currentLoadout.opponent.waves.Length -1) && this.movingToNextWave == false)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Spawns the current wave's entries marked spawnImmediately for one side and returns false
        /// when that side has no wave at this index. It also sets waveTimeGoal from this side's
        /// wave, so at creation the enemy call, which runs second, decides the goal. A wave with
        /// energyGenMod at zero or below empties that side's energy.
        /// </summary>
        public bool CreateCharacterWavePre(Loadout loadout, int playerIndex)
        {
            if (FinalWave())
                GameManager_Local.Instance.SetToBossMusic();

            GameManager_Local.Instance.changeAudioSnapshot(false);

            Team team = loadout.opponent;
            if (playerIndex == GameConstants.PLAYER_TEAM)
            {
                team = loadout.player;
            }
            if (this.currentCharacterWave >= team.waves.Length)
            {
                return false;
            }

            for (int i = 0; i < team.waves[this.currentCharacterWave].characterLoadouts.Count; ++i)
            {
                CharacterLoadout characterLoadout = team.waves[this.currentCharacterWave].characterLoadouts[i];
                if (characterLoadout != null && characterLoadout.characterUnitID != UnitName.NONE)
                {
                    if (characterLoadout.spawnImmediately)
                    {
                        // For the player side, entries 0 to 2 are skipped unless they are
                        // essential or a boss. Every enemy entry that passes the earlier checks is
                        // spawned.
                        if (characterLoadout.essential || characterLoadout.boss || playerIndex != GameConstants.PLAYER_TEAM || i > 2)
                        {
                            var startPos = GameConstants.GetSpawnPosition(characterLoadout.startSlot);
                            // Enemies use the loadout's enemy level. Player units use the player's
                            // level, or the loadout's ally level when the slot overrides it.
                            int startingLevel = loadout.EnemyCharacterLevel;
                            if (playerIndex == GameConstants.PLAYER_TEAM)
                            {
                                startingLevel = players[playerIndex].level;
                                if (characterLoadout.overrideSlot)
                                {
                                    startingLevel = loadout.AllyCharacterLevel;
                                }
                            }
                            // Slot positions are shifted to the team's band: the enemy's lower
                            // edge, the player's upper edge, or not at all in SWARM.
                            Fix64 spawnY = battleMode == BattleMode.SWARM ? 0 : (playerIndex != GameConstants.PLAYER_TEAM ? players[playerIndex].minSpawnY : players[playerIndex].maxSpawnY);
                            GameUnit newUnit = this.SpawnUnit(characterLoadout, playerIndex, i, startPos[0], startPos[1] + spawnY, characterLoadout.spawnDelay, startingLevel);
                            if (characterLoadout.essential)
                            {
                                // If a wave holds several essential entries, the last one spawned
                                // becomes the side's EssentialUnit.
                                players[playerIndex].EssentialUnit = newUnit;
                            }
                        }
                    }
                }
            }
            // The wave's timeToSpawn becomes the countdown to the next wave.
            waveTimeGoal = team.waves[this.currentCharacterWave].timeToSpawn;

            if (team.waves[this.currentCharacterWave].energyGenMod <= 0.0f)
                players[playerIndex].energy = 0;

            return true;
        }

        /// <summary>
        /// Spawns the current wave's remaining entries, those without spawnImmediately, and then
        /// applies the wave's energy rate. Simulate calls it for the enemy once the wave move has
        /// finished. It returns false without changing energy when the index is past this side's
        /// waves.
        /// </summary>
        public bool CreateCharacterWavePost(Loadout loadout, int playerIndex)
        {

            GameManager_Local.Instance.changeAudioSnapshot(true);
            Team team = loadout.opponent;
            if (playerIndex == GameConstants.PLAYER_TEAM)
            {
                team = loadout.player;
            }
            if (this.currentCharacterWave >= team.waves.Length)
            {
                return false;
            }

            for (int i = 0; i < team.waves[this.currentCharacterWave].characterLoadouts.Count; ++i)
            {
                CharacterLoadout characterLoadout = team.waves[this.currentCharacterWave].characterLoadouts[i];
                if (characterLoadout != null && characterLoadout.characterUnitID != UnitName.NONE)
                {
                    if (characterLoadout.spawnImmediately == false)
                    {
                        if (characterLoadout.essential || characterLoadout.boss || playerIndex != GameConstants.PLAYER_TEAM || i > 2)
                        {
                            var startPos = GameConstants.GetSpawnPosition(characterLoadout.startSlot);
                            int startingLevel = loadout.EnemyCharacterLevel;
                            if (playerIndex == GameConstants.PLAYER_TEAM)
                            {
                                startingLevel = players[playerIndex].level;
                                startingLevel = loadout.AllyCharacterLevel;
                            }

                            Fix64 spawnY = battleMode == BattleMode.SWARM ? 0 : (playerIndex != GameConstants.PLAYER_TEAM ? players[playerIndex].minSpawnY : players[playerIndex].maxSpawnY);
                            GameUnit newUnit = this.SpawnUnit(characterLoadout, playerIndex, i, startPos[0], startPos[1] + spawnY, characterLoadout.spawnDelay, startingLevel);
                            if (characterLoadout.essential)
                            {
                                players[playerIndex].EssentialUnit = newUnit;
                            }
                        }
                    }
                }
            }

            float prevEnergyGen = players[playerIndex].energyGenMod;
            // An enemy wave that clears its deck and brings no new deck cards generates no energy,
            // whatever energyGenMod the wave lists.
            players[playerIndex].energyGenMod = playerIndex == GameConstants.ENEMY_TEAM && team.waves[this.currentCharacterWave].clearDeck == true && team.waves[this.currentCharacterWave].enemyDeck.Count == 0 ? 0.0f : team.waves[this.currentCharacterWave].energyGenMod;
            // When a side changes from no generation to some generation, it is given
            // STARTING_ENERGY. For example, a rate going from 0 to 1.5 refills the side, while a
            // rate going from 1 to 1.5 keeps its current energy.
            if (prevEnergyGen <= 0.0f && players[playerIndex].energyGenMod > 0.0f)
                players[playerIndex].energy = GameConstants.STARTING_ENERGY;
            return true;
        }

        /// <summary>
        /// Leader bonuses apply only in ARENA and VIP. The player's leader level comes from the
        /// mission loadout entry that spawns the bonus's leader unit, so that entry must exist. The
        /// enemy uses its GamePlayer level. Below LEADER_BONUS_ACTIVATION_LEVEL nothing is
        /// assigned, and captainAbilityId keeps its previous value.
        /// </summary>
        public void checkForLeaderBonus(LeaderBonusId leaderBonusId, int playerIndex) {

            if (leaderBonusId != LeaderBonusId.NONE && (ArenaMode() || battleMode == BattleMode.VIP)) {

                int activeLeaderLevel = 1;

                if (playerIndex == GameConstants.PLAYER_TEAM) {

                    LeaderBonusStatic lbs = StaticData.Instance.allLeaderBonuses.Get((int)leaderBonusId);
                    GameAbilityData gad = AccountManager.Current.CurrentMissionLoadout.FirstOrDefault((GameAbilityData x) => { return GameAbilityData.SpawnLeader(x.attackType) && x.unitId == (int)lbs.unitId; });
                    activeLeaderLevel = gad.level;
                }
                else {
                    activeLeaderLevel = players[playerIndex].level;
                }

                if (activeLeaderLevel >= GameConstants.LEADER_BONUS_ACTIVATION_LEVEL) {
                    players[playerIndex].leaderBonusId = leaderBonusId;
                    GameLeaderBonusData gameLbData = GameLeaderBonusData.Get((int)players[playerIndex].leaderBonusId, activeLeaderLevel);
                    players[playerIndex].leaderBonusData = gameLbData;
                    players[playerIndex].captainAbilityId = StaticData.Instance.allLeaderBonuses.Get((int)players[playerIndex].leaderBonusId).captainAbilityId;
                }
            }
        }

        /// <summary>
        /// Inclusive test against the horizontal band shrunk by bodyRadius, with the same bounds
        /// that SpawnWithinLevelBoundsX and PushWithinLevelBoundsX clamp to.
        /// </summary>
        public bool IsWithinLevelBoundsX(Fix64 posX, Fix64 bodyRadius, int team)
        {
            if (posX >= (-GameConstants.LEVEL_WIDTH * 0.5) + bodyRadius + 5 && posX <= (GameConstants.LEVEL_WIDTH * 0.5) - bodyRadius + 5)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The vertical band depends on mode, radius and team. SWARM uses the full height. For
        /// units with a positive radius, the player's band is [maxSpawnY - H/2, maxSpawnY] and the
        /// enemy's is the player's spawn band moved up by H/2. Otherwise each team's own spawn band
        /// is widened by H/2 toward the other side. With H = 100, player min -50 and max 0, a
        /// bodied enemy must lie within [0, 50], shrunk by its radius.
        /// </summary>
        public bool IsWithinLevelBoundsY(Fix64 posY, Fix64 bodyRadius, int team)
        {
            Fix64 minY = -GameConstants.LEVEL_HEIGHT * 0.5;
            Fix64 maxY = GameConstants.LEVEL_HEIGHT * 0.5;
            if (battleMode != BattleMode.SWARM) {
                if (bodyRadius > 0) {
                    if (team == GameConstants.PLAYER_TEAM) {
                        maxY = players[team].maxSpawnY;
                        minY = maxY - GameConstants.LEVEL_HEIGHT * 0.5;
                    }
                    else {
                        maxY = players[GameConstants.PLAYER_TEAM].maxSpawnY + (GameConstants.LEVEL_HEIGHT * 0.5);
                        minY = players[GameConstants.PLAYER_TEAM].minSpawnY + (GameConstants.LEVEL_HEIGHT * 0.5);
                    }
                }
                else {
                    if (team == GameConstants.PLAYER_TEAM) {
                        if (battleMode != BattleMode.SWARM) {
                            minY = players[team].minSpawnY;
                            maxY = players[team].maxSpawnY + (GameConstants.LEVEL_HEIGHT * 0.5);
                        }
                    }
                    else {
                        if (battleMode != BattleMode.SWARM) {
                            minY = players[team].minSpawnY - (GameConstants.LEVEL_HEIGHT * 0.5);
                            maxY = players[team].maxSpawnY;
                        }
                    }
                }
            }

            // Both edges are shrunk by bodyRadius, so with a negative radius the allowed range
            // grows instead.
            if (posY < minY + bodyRadius || posY > maxY - bodyRadius)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passes only when both axis tests pass.
        /// </summary>
        public bool IsWithinLevelBounds(Fix64 posX, Fix64 posY, float bodyRadius, int team)
        {
            if (!IsWithinLevelBoundsX(posX, bodyRadius, team) || !IsWithinLevelBoundsY(posY, bodyRadius, team))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clamps to the same range IsWithinLevelBoundsX accepts, so a clamped X always passes that
        /// test.
        /// </summary>
        public Fix64 SpawnWithinLevelBoundsX(Fix64 posX, Fix64 bodyRadius, int team)
        {
            return Fix64.Clamp(posX, (-GameConstants.LEVEL_WIDTH * 0.5) + bodyRadius + 5, (GameConstants.LEVEL_WIDTH * 0.5) - bodyRadius + 5);
        }
        /// <summary>
        /// Uses the same bands as the positive-radius case of IsWithinLevelBoundsY, whatever the
        /// radius is. When the radius is large enough that the lower edge passes the upper one, the
        /// edges are swapped so that Fix64.Clamp still gets its minimum first.
        /// </summary>
        public Fix64 SpawnWithinLevelBoundsY(Fix64 posY, Fix64 bodyRadius, int team)
        {
            Fix64 minY = -GameConstants.LEVEL_HEIGHT * 0.5;
            Fix64 maxY = GameConstants.LEVEL_HEIGHT * 0.5;
            if (battleMode != BattleMode.SWARM) {
                if (team == GameConstants.PLAYER_TEAM) {
                    maxY = players[team].maxSpawnY;
                    minY = maxY - GameConstants.LEVEL_HEIGHT * 0.5;
                }
                else {
                    maxY = players[GameConstants.PLAYER_TEAM].maxSpawnY + (GameConstants.LEVEL_HEIGHT * 0.5);
                    minY = players[GameConstants.PLAYER_TEAM].minSpawnY + (GameConstants.LEVEL_HEIGHT * 0.5);
                }
            }
            if (minY + bodyRadius < maxY - bodyRadius) {
                return Fix64.Clamp(posY, minY + bodyRadius, maxY - bodyRadius);
            }
            else {
                return Fix64.Clamp(posY, maxY - bodyRadius, minY + bodyRadius);
            }
        }
        /// <summary>
        /// Same horizontal clamp as the spawn variant; collision pushes are kept inside the level's
        /// width.
        /// </summary>
        public Fix64 PushWithinLevelBoundsX(Fix64 posX, Fix64 bodyRadius, int team)
        {
            return Fix64.Clamp(posX, (-GameConstants.LEVEL_WIDTH * 0.5) + bodyRadius + 5, (GameConstants.LEVEL_WIDTH * 0.5) - bodyRadius + 5);
        }
        /// <summary>
        /// Ignores team and mode. The band runs from the player's minSpawnY to the player's
        /// maxSpawnY plus H/2, which covers both teams' fields. With min -50, max 0 and H = 100, a
        /// pushed unit stays within [-50, 50], less its radius.
        /// </summary>
        public Fix64 PushWithinLevelBoundsY(Fix64 posY, Fix64 bodyRadius, int team)
        {
            Fix64 maxY = (players[GameConstants.PLAYER_TEAM].maxSpawnY + (GameConstants.LEVEL_HEIGHT * 0.5));
            Fix64 minY = players[GameConstants.PLAYER_TEAM].minSpawnY;
            return Fix64.Clamp(posY, minY + bodyRadius, maxY - bodyRadius);
        }

        /// <summary>
        /// Spawns a unit described by a wave loadout entry. CreateSpawnedUnit runs first, so
        /// placement, initial targeting and the SPAWN_INTRO_DELAY state change happen before the
        /// loadout's flags and mods are copied onto the unit. stateTimeTotal is overwritten after
        /// the state change, and stateTimeRemaining keeps the spawn delay.
        /// </summary>
        public GameUnit SpawnUnit(CharacterLoadout characterLoadout, int team, int teamMember, Fix64 posX, Fix64 posY, Fix64 spawnDelay, int level, Rarity rarity = Rarity.BASIC, GameAbilityData.AttackType attackType = GameAbilityData.AttackType.CHARACTER_ATTACK)
        {
            var unit = CreateSpawnedUnit((int)characterLoadout.characterUnitID, team, teamMember, posX, posY, spawnDelay, level, rarity, attackType);
            unit.Essential = characterLoadout.essential;
            unit.holographic = characterLoadout.holographic;
            unit.speedMod = characterLoadout.speedMod;
            unit.HealthMod = characterLoadout.healthMod;
            unit.healthRegen = characterLoadout.healthRegen;
            unit.Boss = characterLoadout.boss;
            unit.SegmentedHealth = characterLoadout.segmentedHealth;
            unit.StartHidden = characterLoadout.startHidden;
            unit.stateTimeTotal = GameConstants.SPAWN_INTRO_TIME;
            
            // A per-unit death override takes precedence over the team-wide one, and each is built
            // at the unit's own level and rarity.
            if(characterLoadout.onDeathOverride != AbilityId.NONE) {
                unit.onDeathAbility = new GameUnit.AbilityInfo(GameAbilityData.Get((int)characterLoadout.onDeathOverride, unit.level, unit.rarity));
            }
            else if(players[team].onDeathOverride != AbilityId.NONE) {
                unit.onDeathAbility = new GameUnit.AbilityInfo(GameAbilityData.Get((int)players[team].onDeathOverride, unit.level, unit.rarity));
            }

            if (gameStateEventHandler != null)
            {
                gameStateEventHandler.UnitSpawned(unit, false);
            }
            return unit;
        }

        /// <summary>
        /// Spawn path for units that are not described by a loadout entry, such as captains and
        /// summons. fromSuper is forwarded to the handler to mark spawns caused by a super attack.
        /// </summary>
        public GameUnit SpawnUnit(int unitId, int team, int teamMember, Fix64 posX, Fix64 posY, Fix64 spawnDelay, int level = 1, Rarity rarity = Rarity.BASIC, GameAbilityData.AttackType attack = GameAbilityData.AttackType.CHARACTER_ATTACK, bool holographic = false, int parentId = -1, bool fromSuper = false)
        {
            var unit = CreateSpawnedUnit(unitId, team, teamMember, posX, posY, spawnDelay, level, rarity, attack, holographic, parentId);
            if (gameStateEventHandler != null)
            {
                gameStateEventHandler.UnitSpawned(unit, fromSuper);
            }

            return unit;
        }

        /// <summary>
        /// Creates a unit, places it, picks its first aim point, registers it and starts its spawn
        /// intro. The unit is added to units only after pushToClearPos and the target search, so
        /// neither step sees the unit itself. Spell casts and CHARGE_SPAWN_UNITS spawns skip the
        /// bounds clamp and keep the position they were given.
        /// </summary>
        public GameUnit CreateSpawnedUnit(int unitId, int team, int teamMember, Fix64 posX, Fix64 posY, Fix64 spawnDelay, int level = 1, Rarity rarity = Rarity.BASIC, GameAbilityData.AttackType attackType = GameAbilityData.AttackType.CHARACTER_ATTACK, bool holographic = false, int parentId = -1)
        {
            GameUnit unit = GameUnitData.CreateUnitWithId(unitId, GenerateUniqueId(), level: level, rarity: rarity, attackType: attackType);
            unit.spawnTick = time;
            unit.holographic = holographic;
            unit.team = team;
            unit.teamMember = teamMember;
            unit.parentId = parentId;

            // Every unit except an essential building whose ability reaches at least
            // ATTACK_RANGE_SHORT gets the leader bonus range modifier. The step is skipped when no
            // GameManager_Local instance exists.
            if (!unit.Essential || !unit.IsBuilding()) {
                if (unit.currentAbility.data.attackRadius >= GameConstants.ATTACK_RANGE_SHORT) {
                    if(GameManager_Local.Instance != null)
                        unit.bonusAttackRange = (Fix64)unit.LeaderBonusModVal(GameManager_Local.Instance.GetCurrentGameState(), GameLeaderBonusData.LeaderBonusModifiers.RANGE_MOD);
                }
            }

            bool isSpell = GameAbilityData.CastSpell(attackType);
            if (!isSpell && attackType != GameAbilityData.AttackType.CHARGE_SPAWN_UNITS)
            {
                posY = SpawnWithinLevelBoundsY(posY, unit.unitData.bodyRadius, unit.team);
                posX = SpawnWithinLevelBoundsX(posX, unit.unitData.bodyRadius, unit.team);
            }

            // Untargetable units are placed exactly; targetable ones go through pushToClearPos,
            // which may move them and their neighbours.
            if(unit.unitData.Targetable() == false) {
                unit.position = new Fix64Vec2(posX, posY);
            }
            else {
                pushToClearPos(unit, new Fix64Vec2(posX, posY));
            }
            
            var newPos = unit.position;
            GameUnit targetIn = null;

            if (unit.baseAbility.data != null) {
                // Friendly abilities search the unit's own team and others the opposing team. A
                // facing angle of -1 disables the arc check.
                targetIn = SingleTargetGetUnitInRange((GameAbilityData.FriendlyAbility(unit.baseAbility.data.attackType) ? team : team ^ 1), newPos, -1, unit.baseAbility.data, unit.Boss);
            }
            
            // Aim at the found target. With no target, aim straight ahead at refUnit's target y,
            // or at the origin before refUnit is set.
            unit.targetPosition = (targetIn == null ? (refUnit == null ? new Fix64Vec2(0, 0) : new Fix64Vec2(newPos.x, refUnit.targetPosition.y)) : targetIn.position);
            unit.startPosition = newPos;
            unit.spawnPosition = newPos;
            unit.desiredPosition = unit.targetPosition;
            units.Add(unit.id, unit);
            ChangeUnitState(unit, GameUnit.State.SPAWN_INTRO_DELAY, spawnDelay);

            return unit;
        }

        /// <summary>
        /// Places the unit at desiredPos and then makes one pass over all units, resolving each
        /// overlap with the same rules and push order as ResolveCollisions. Overlaps created by a
        /// later push in the pass are not rechecked.
        /// </summary>
        public void pushToClearPos(GameUnit unit, Fix64Vec2 desiredPos) {
            unit.position = desiredPos;
            foreach (var pair in units) {
                var otherUnit = pair.Value;
                // No pushes apply to a unit that has a movement ability, or between a unit and its
                // current target, its parent or its child.
                if (unit.unitData.Targetable() && unit.movementAbility.data == null && otherUnit.id != unit.id && otherUnit.id != unit.targetId && otherUnit.parentId != unit.id && otherUnit.id != unit.parentId && unit.IsUnitColliding(otherUnit)) {
                    if (otherUnit.CanPush(unit)) {
                        otherUnit.PushUnitOut(unit);
                        unit.position = new Fix64Vec2(PushWithinLevelBoundsX(unit.position.x, unit.unitData.bodyRadius, unit.team), PushWithinLevelBoundsY((unit.position.y), unit.unitData.bodyRadius, unit.team));
                        // A unit still in its spawn intro has its start and spawn positions moved
                        // with it, so the intro plays from the pushed spot.
                        if (unit.state == GameUnit.State.SPAWN_INTRO || unit.state == GameUnit.State.SPAWN_INTRO_DELAY) {
                            unit.startPosition = unit.position;
                            unit.spawnPosition = unit.position;
                        }
                    }

                    if (unit.CanPush(otherUnit)) {
                        unit.PushUnitOut(otherUnit);
                        otherUnit.position = new Fix64Vec2(PushWithinLevelBoundsX(otherUnit.position.x, otherUnit.unitData.bodyRadius, otherUnit.team), PushWithinLevelBoundsY((otherUnit.position.y), otherUnit.unitData.bodyRadius, otherUnit.team));
                        if (otherUnit.state == GameUnit.State.SPAWN_INTRO || otherUnit.state == GameUnit.State.SPAWN_INTRO_DELAY) {
                            otherUnit.startPosition = otherUnit.position;
                            otherUnit.spawnPosition = otherUnit.position;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a point near desiredPos whose circle of radius desiredSize does not overlap any
        /// building, moving it outward along the line from each overlapping building's centre to a
        /// distance of the two radii plus 0.01. The search stops after a round with no overlap or
        /// after 10 rounds. A point exactly on a building's centre has no direction, so it is not
        /// moved in that round.
        /// </summary>
        public Fix64Vec2 getClearPos(Fix64 desiredSize, Fix64Vec2 desiredPos) {
            bool again = true;
            int attemptsCap = 10;//soft cap to break out if AI spawns end up dead
            while(again && attemptsCap > 0) {
                attemptsCap--;
                again = false;
                foreach(var unitPair in units) {
                    if(unitPair.Value.IsBuilding() && Utils.DoCirclesCollide(desiredPos, desiredSize, unitPair.Value.position, unitPair.Value.unitData.bodyRadius)) {
                        again = true;
                        Fix64 desiredDist = desiredSize + unitPair.Value.unitData.bodyRadius + (Fix64)0.01;
                        bool skip = false;
                        if (!skip) {
                            var toUnit = desiredPos - unitPair.Value.position;
                            var toUnitLen2 = toUnit.dot(toUnit);
                            var toUnitLen = FixMath.NET.Fix64.Sqrt(toUnitLen2);
                            if (toUnitLen >= desiredDist)
                                break; //given pos doesn't intersect this shape
                            if (toUnitLen > 0) {
                                var toUnitNorm = desiredDist / toUnitLen;
                                desiredPos = unitPair.Value.position + (Fix64Vec2)toUnit * toUnitNorm;
                            }
                        }
                    }
                }
            }
            return desiredPos;
        }

        /// <summary>
        /// Queues a unit for removal and, for enemy units, decides whether their wave has ended.
        /// The dictionary entry is only deleted by Simulate after ResolveCollisions. The unit being
        /// removed is still in units during the checks below, so it counts as alive unless its
        /// state is already DEATH.
        /// </summary>
        public void RemoveUnit(GameUnit unit)
        {
            //death of unit must be considered here to trigger new waves to appear
            if(unit.team == GameConstants.ENEMY_TEAM) {
                bool essentialDead = false;
                // When no live, non-projectile enemy essential remains, enemy energy generation
                // stops, except in defend modes and on the final wave.
                if(unit.Essential) {
                    essentialDead = true;
                    foreach(var testUnitPair in units) {
                        GameUnit testUnit = testUnitPair.Value;
                        if(testUnit.team == unit.team && testUnit.Essential && testUnit.state != GameUnit.State.DEATH && testUnit.unitData.unitType != GameUnitData.UnitType.PROJECTILE) {
                            essentialDead = false;
                        }
                    }
                    if(essentialDead && !BattleModeDefend() && !FinalWave()) {
                        players[GameConstants.ENEMY_TEAM].energyGenMod = 0.0f;
                    }
                }
                if( !(unit is GameUnitProjectile)) {
                    // Reset on every non-projectile enemy removal, then rebuilt below; projectile
                    // removals leave it unchanged.
                    fullWaveDead = false;
                    bool onlyAir = true;
                    //skip wave death when safehouse is moving
                    if(!movingToNextWave) {
                        fullWaveDead = true;
                        foreach(var testUnitPair in units) {
                            GameUnit testUnit = testUnitPair.Value;
                            //arrows don't count
                            if(testUnit.team == unit.team && testUnit.state != GameUnit.State.DEATH && testUnit.unitData.Targetable()) {
                                //defenses don't count
                                if(testUnit.unitData.unitClass != GameAbilityData.ClassType.DEFENSIVE_TOWER || testUnit.state != GameUnit.State.DEPLOYING) {
                                    fullWaveDead = false;
                                    if(!testUnit.IsAirborne()) {
                                        onlyAir = false;
                                    }
                                }
                            }
                        }
                        if(!fullWaveDead) {
                            // If every surviving enemy is airborne, the wave still counts as dead
                            // unless some opposing unit is attacking a target other than the
                            // removed unit.
                            if(onlyAir) {
                                fullWaveDead = true;
                                foreach(var testUnitPair in units) {
                                    GameUnit testUnit = testUnitPair.Value;
                                    if(testUnit.team != unit.team && testUnit.state == GameUnit.State.ATTACKING && testUnit.targetId != unit.id) {
                                        fullWaveDead = false;
                                    }
                                }
                            }
                        }
                    }
                    // On the final wave, only the death of all enemy essentials ends the wave,
                    // whatever else remains.
                    if(FinalWave()) {
                        fullWaveDead = essentialDead;
                    }
                    if(fullWaveDead) {
                        waveTimeCurr = 0;
                        // A dead wave shortens the countdown to WAVE_DELAY. With WAVE_DELAY 5, a
                        // goal of 30 becomes 5, a goal of 3 stays 3, and a goal of 0 becomes 5 so
                        // the timer still fires.
                        if(waveTimeGoal > GameConstants.WAVE_DELAY || waveTimeGoal <= 0) {
                            waveTimeGoal = GameConstants.WAVE_DELAY;
                        }
                    }
                }
            }

            unitsToBeRemoved.Add(unit);
            if(gameStateEventHandler != null) {
                gameStateEventHandler.UnitDeath(unit);
            }
        }

        /// <summary>
        /// Pre-increments, so the first id after creation is 1 and a cloned state continues the
        /// same sequence because uuid is copied.
        /// </summary>
        int GenerateUniqueId()
        {
            return ++this.uuid;
        }

        /// <summary>
        /// Advances one tick in a fixed order: time and sudden death, energy, unit logic,
        /// collisions, deferred removals, the wave timer, the wave move, and the one-time level
        /// offset. Collisions see units that died this tick, because removal waits until after
        /// ResolveCollisions.
        /// </summary>
        public void Simulate()
        {
            this.introCutscene = false;
            ++time;

            // Sudden death starts in ARENA once the tick count reaches matchTime in ticks while
            // both sides have activated defenses equally. Once set, this method never clears it.
            if(!suddenDeath && battleMode == BattleMode.ARENA && ((Fix64)time >= matchTime / GameConstants.LOGIC_TICK_DELAY_SECONDS) && GameManager_Local.Instance.UserDefenseActivated == GameManager_Local.Instance.OpponentDefenseActivated) {
                suddenDeath = true;
            }

            for (int team = 0; team < this.players.Length; ++team)
            {
                // Enemy energy is frozen while a wave move is in progress.
                if (this.movingToNextWave == true && team == GameConstants.ENEMY_TEAM) { continue; }
                if (suddenDeath)
					players[team].energyGenMod = GameConstants.SUDDEN_DEATH_ENERGY_MOD;
                // Each tick adds tick length divided by (ENERGY_REFILL_TIME / rate). With a 0.1 s
                // tick, a refill time of 2 and a rate of 1, that is 0.05 per tick, or one energy
                // every 2 seconds, and a rate of 2 doubles it. The cap is checked before adding,
                // so the last increment can carry energy slightly past MAX_ENERGY plus the pool
                // bonus.
                if (this.players[team].energy < GameConstants.MAX_ENERGY + players[team].energyPoolAdditionalSize && players[team].energyGenMod > 0.0f)
                {
                    this.players[team].energy += (float)GameConstants.LOGIC_TICK_DELAY_SECONDS / (GameConstants.ENERGY_REFILL_TIME / players[team].energyGenMod);
                }
            }
			unitsToBeRemoved.Clear();
            // A snapshot list lets ProcessLogic spawn or remove units without breaking the loop.
            // Units spawned during the tick are not processed until the next one.
            List<GameUnit> unitsList = this.units.Values.ToList();
            for (int i = 0; i < unitsList.Count; ++i)
            {
                unitsList[i].ProcessLogic(this);
            }

            ResolveCollisions();
            for(int i = 0; i < unitsToBeRemoved.Count; ++i) {
                units.Remove(this.unitsToBeRemoved[i].id);
            }
            // The timer runs while a goal is set or the wave has been wiped out. When it fires and
            // further opponent waves exist, the next wave's goals are loaded, its immediate units
            // are spawned, and the move starts. On the last wave only the counters are reset.
            if (this.fullWaveDead || this.waveTimeGoal > 0)
            {
                if (movingToNextWave == false)
                {
                    waveTimeCurr++;
                }
                if ((Fix64)this.waveTimeCurr >= this.waveTimeGoal / GameConstants.LOGIC_TICK_DELAY_SECONDS)
                {
                    //update Wave positions and possibly trigger startup strategy

                    if(this.currentCharacterWave < GameManager_Local.Instance.currentLoadout.opponent.waves.Length-1) {

                        currentCharacterWave++;
                        levelPositionGoal = GameManager_Local.Instance.currentLoadout.opponent.waves[this.currentCharacterWave].distanceToSpawn;
                        waveTimeGoal = GameManager_Local.Instance.currentLoadout.opponent.waves[this.currentCharacterWave].timeToSpawn;

                        //first we need to move the reference unit which is the players essential unit
                        lastRefUnitStartPosition = new Fix64Vec2(this.refUnit.startPosition.x, this.refUnit.startPosition.y);

                        Fix64Vec2 targetLocation = new Fix64Vec2(this.refUnit.startPosition.x, this.refUnit.startPosition.y + levelPositionGoal);

                        if (CreateCharacterWavePre(GameManager_Local.Instance.currentLoadout, GameConstants.ENEMY_TEAM))
                        {
                            // Enemy abilities are loaded only when the new wave exists for the
                            // enemy side.
                            GameManager_Local.Instance.LoadAbilities(GameConstants.ENEMY_TEAM, currentCharacterWave);
                        }

                        movingToNextWave = true;

                        if (Math.Abs((float)levelPositionGoal) > 0.0f)
                        {
                            // Move duration is distance divided by one tenth of the cutscene
                            // speed. With a speed of 5, the step is 0.5, so a goal of 40 gives a
                            // duration of 80.
                            Fix64 motionIntroSpeed = GameConstants.GetUnitSpeed(UnitSpeed.CUTSCENE_SPEED) * (Fix64)0.1f;
                            foreach (var unitPair in units)
                            {
                                GameUnit unit = unitPair.Value;
                                Fix64 motionIntroDurration = levelPositionGoal / motionIntroSpeed;
                                // Only the player side takes part in the move: live units that are
                                // not projectiles or AOE, counting buildings only when they are
                                // essential.
                                if (unit.IsBuilding() == false || unit.Essential == true)
                                {
                                    if (unit.team != GameConstants.ENEMY_TEAM && unit.state != GameUnit.State.DEATH && unit.unitData.unitType != GameUnitData.UnitType.PROJECTILE && unit.unitData.unitType != GameUnitData.UnitType.AOE)
                                    {
                                        bool isReferenceUnit = unit.id == this.refUnit.id;
                                        bool enforceClosestUnit = true;
                                        if (isReferenceUnit == false)
                                        {
                                            // Other units keep their y offset from the reference
                                            // unit, divided by 1.2, measured from the reference
                                            // unit's desired position. A unit 12 below the
                                            // reference aims 10 below it. A unit already within 4
                                            // of that point is left where it is.
                                            float refDist = (float)(unit.position - refUnit.position).y / 1.2f;
                                            targetLocation = new Fix64Vec2(unit.position.x, refUnit.desiredPosition.y + (Fix64)refDist);
                                            Fix64 distance = (Fix64)Math.Abs((float)(unit.position - targetLocation).y);
                                            if (distance < 4)
                                            {
                                                enforceClosestUnit = false;
                                            }
                                        }
                                        // Only units that are settled (not in SPAWN_INTRO, with no
                                        // state time left, on their base ability) are moved. Units
                                        // below their target enter ENTER_BATTLE for the move's
                                        // duration, and every eligible unit has its aim and start
                                        // reset.
                                        if (enforceClosestUnit &&
                                            unit.state != GameUnit.State.SPAWN_INTRO &&
                                            unit.stateTimeRemaining <= 0 &&
                                            unit.BaseAbility())
                                        {
                                            if (unit.position.y < targetLocation.y)
                                            {
                                                ChangeUnitState(unit, GameUnit.State.ENTER_BATTLE, motionIntroDurration);
                                            }

                                            unit.targetPosition = new Fix64Vec2(unit.position.x, unit.position.y + GameConstants.LEVEL_HEIGHT);
                                            unit.desiredPosition = targetLocation;
                                            unit.startPosition = targetLocation;
                                        }
                                    }
                                }
                            }

                        }
                    }
                    this.fullWaveDead = false;
                    this.waveTimeCurr = 0;

                }
            }

            // While moving, the move ends once no non-projectile unit is left in ENTER_BATTLE.
            if (this.movingToNextWave == true)
            {
                bool endMoveToNextWave = true;
                foreach (var unitPair in units)
                {
                    GameUnit unit = unitPair.Value;
                    if (unit.unitData.unitType != GameUnitData.UnitType.PROJECTILE)
                    {
                        if (unit.state == GameUnit.State.ENTER_BATTLE)
                            endMoveToNextWave = false;
                    }
                }

                // Spawn zones follow the reference unit's progress. With a state time total of 4
                // and 1 remaining, 75% of the move is done, so a goal of 40 puts the zone 30 past
                // the recorded start.
                if (Math.Abs((float)levelPositionGoal) > 0.0f && this.refUnit.stateTimeTotal > 0.0f)
                {
                    Fix64 movePercentage = (this.refUnit.stateTimeTotal - this.refUnit.stateTimeRemaining) / this.refUnit.stateTimeTotal;
                    Fix64 lastSpawnZone = this.lastRefUnitStartPosition.y + (this.levelPositionGoal * movePercentage);
                    UpdateSpawnZones(lastSpawnZone);
                }
                else
                {
                    UpdateSpawnZones(this.refUnit.startPosition.y);
                }

                // When the move ends, the rest of the enemy wave spawns and its energy rate is
                // applied. Any non-essential building now outside the player's band, from
                // minSpawnY to maxSpawnY plus H/2 less its radius, is sent into a 0.5 s DEATH.
                if (endMoveToNextWave)
                {
                    CreateCharacterWavePost(GameManager_Local.Instance.currentLoadout, GameConstants.ENEMY_TEAM);
                    this.movingToNextWave = false;
                    foreach (var unitPair in units)
                    {
                        GameUnit unit = unitPair.Value;
                        if (unit.state != GameUnit.State.DEATH &&
                            unit.unitData.unitType != GameUnitData.UnitType.PROJECTILE &&
                            unit.unitData.unitType != GameUnitData.UnitType.AOE &&
                            unit.Essential == false &&
                            unit.IsBuilding() == true)
                        {
                            if (unit.position.y > players[GameConstants.PLAYER_TEAM].maxSpawnY + (GameConstants.LEVEL_HEIGHT * 0.5) - unit.unitData.bodyRadius ||
                                unit.position.y < players[GameConstants.PLAYER_TEAM].minSpawnY + unit.unitData.bodyRadius)
                            {
                                ChangeUnitState(unit, GameUnit.State.DEATH, (Fix64)0.5);
                            }
                        }
                    }
                }

            }

            // Runs once. The y of the first essential player building found wins and ends the
            // search; an essential non-building only supplies the value if no essential building
            // is reached first.
            if (this.resetLevelOffset == true)
            {
                foreach (var unitPair in this.units)
                {
                    GameUnit unit = unitPair.Value;
                    if (unit.team == GameConstants.PLAYER_TEAM)
                    {
                        if (unit.Essential == true)
                        {
                            if (unit.IsBuilding() == true)
                            {
                                levelPositionOffset = unit.position.y;
                                break;
                            }
                            else
                            {
                                // if no essential building sets the offset, keep the last essential non-building offset
                                this.levelPositionOffset = unit.position.y;
                            }
                        }
                    }
                }
                this.resetLevelOffset = false;
            }
            
		}

        /// <summary>
        /// Runs unit logic and collisions for the intro without advancing time, energy, waves or
        /// removals. The dictionary is iterated directly, so ProcessLogic must not add or remove
        /// units while the intro runs.
        /// </summary>
        public void IntroSimulate()
        {
            this.introCutscene = true;

            Fix64 redMinY = players[GameConstants.PLAYER_TEAM].minSpawnY;
            Fix64 blueMinY = players[GameConstants.ENEMY_TEAM].minSpawnY;
            foreach (var unitPair in units)
            {
                GameUnit unit = unitPair.Value;
                unit.ProcessLogic(this);
            }
            ResolveCollisions();
        }

        /// <summary>
        /// Checks each unordered pair once over a snapshot of the units. The exclusion tests use
        /// the first unit of the pair: its targetability, its movement ability, its target and its
        /// parent links. Both push directions are tried, so two pushable units can shove each other
        /// in the same check, and each moved unit is kept inside the push bounds.
        /// </summary>
        public void ResolveCollisions()
        {
            List<GameUnit> unitsList = this.units.Values.ToList();
            for (int i = 0; i < unitsList.Count; i++)
            {
                GameUnit unit = unitsList[i];
                for (int j = i + 1; j < unitsList.Count; j++)
                {
                    GameUnit otherUnit = unitsList[j];

                    if (unit.unitData.Targetable() && unit.movementAbility.data == null && otherUnit.id != unit.id && otherUnit.id != unit.targetId && otherUnit.parentId != unit.id && otherUnit.id != unit.parentId && unit.IsUnitColliding(otherUnit))
                    {
                        if (otherUnit.CanPush(unit))
                        {
                            otherUnit.PushUnitOut(unit);
                            unit.position = new Fix64Vec2(PushWithinLevelBoundsX(unit.position.x, unit.unitData.bodyRadius, unit.team), PushWithinLevelBoundsY((unit.position.y), unit.unitData.bodyRadius, unit.team));
                            if (unit.state == GameUnit.State.SPAWN_INTRO || unit.state == GameUnit.State.SPAWN_INTRO_DELAY)
                            {
                                unit.startPosition = unit.position;
                                unit.spawnPosition = unit.position;
                            }
                        }
                        if (unit.CanPush(otherUnit))
                        {
                            unit.PushUnitOut(otherUnit);
                            otherUnit.position = new Fix64Vec2(PushWithinLevelBoundsX(otherUnit.position.x, otherUnit.unitData.bodyRadius, otherUnit.team), PushWithinLevelBoundsY((otherUnit.position.y), otherUnit.unitData.bodyRadius, otherUnit.team));
                            if (otherUnit.state == GameUnit.State.SPAWN_INTRO || otherUnit.state == GameUnit.State.SPAWN_INTRO_DELAY)
                            {
                                otherUnit.startPosition = otherUnit.position;
                                otherUnit.spawnPosition = otherUnit.position;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The event is applied before it is logged, and the log stores a new GameAbility built
        /// from it rather than the instance that was passed in.
        /// </summary>
        public void ApplyGameEvent(GameAbility gameEvent)
        {
            gameEvent.Apply(this);
            this.gameEvents.Add(new GameAbility(gameEvent));
        }

        #region Units

        /// <summary>
        /// Range test between circles. A target overlapping the minRange circle is rejected even if
        /// it also overlaps range. A negative facingAngle or a spread of 360 or more accepts any
        /// direction. Otherwise the bearing from atan2(dx, dy), in degrees with 0 along +y, must
        /// fall strictly inside the arc. With facing 90 and spread 60, minAngle becomes 120 and
        /// maxAngle 60, so bearings between 60 and 120 pass. With facing 0 the arc wraps, and
        /// bearings below 30 or above 330 pass.
        /// </summary>
        private bool IsUnitInRange(Fix64 posX, Fix64 posY, Fix64 minRange, Fix64 range, Fix64 facingAngle, Fix64 angleSpread, GameUnit target)
        {
            if (minRange > 0 && Utils.DoCirclesCollide(new Fix64Vec2(posX, posY), minRange, target.position, target.unitData.bodyRadius))
			{
                return false;
            }
            if (Utils.DoCirclesCollide(new Fix64Vec2(posX, posY), range, target.position, target.unitData.bodyRadius))
            {
                if (facingAngle < 0)
                {
                    return true;
                }
                if (angleSpread < 360)
                {
                    Fix64 minAngle = facingAngle + angleSpread / 2 - 360;
                    while (minAngle < 0)
                    {
                        minAngle += 360;
                    }
                    Fix64 maxAngle = facingAngle - angleSpread / 2;
                    while (maxAngle < 0)
                    {
                        maxAngle += 360;
                    }
                    Fix64 rads = (Fix64)Math.Atan2((double)(target.position.x - posX), (double)(target.position.y - posY));
                    Fix64 angle = rads * 180 / (Fix64)Math.PI;
                    while (angle < 0)
                    {
                        angle += 360;
                    }

                    if (minAngle > maxAngle)
                    {
                        if (angle < minAngle && angle > maxAngle)
                        {
                            return true;
                        }
                    }
                    else if (angle < minAngle || angle > maxAngle)
                    {
                        return true;
                    }
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns members of the team with health above zero; units at zero health are left out
        /// even before they are removed.
        /// </summary>
        public List<GameUnit> GetUnits(int team)
        {
            List<GameUnit> units = new List<GameUnit>();
            foreach (KeyValuePair<int, GameUnit> item in this.units)
            {
                if (item.Value.team == team && item.Value.Health > Fix64.Zero)
                {
                    units.Add(item.Value);
                }
            }
            return units;
        }
        public List<GameUnit> GetUnitsOfType(int team, int typeId)
        {
            List<GameUnit> units = new List<GameUnit>();
            foreach (KeyValuePair<int, GameUnit> item in this.units)
            {
                if (item.Value.unitData.ID == typeId && item.Value.team == team && item.Value.Health > Fix64.Zero)
                {
                    units.Add(item.Value);
                }
            }
            return units;
        }
        /// <summary>
        /// Returns null when the id is not in units, for example after the unit has been removed.
        /// </summary>
        public GameUnit GetUnitWithID(int targetId)
        {
            GameUnit unit = null;
            this.units.TryGetValue(targetId, out unit);
            return unit;
        }

        /// <summary>
        /// This is for a non targeted ability as it searches its AoE radius for targets
        /// </summary>
        public List<GameUnit> AOEGetUnitsInRange(int team, Fix64Vec2 pos, Fix64 facingAngle, GameAbilityData ability, bool boss = false)
        {
            // mobile is left false here, so area searches never widen their range or pull in
            // out-of-range essentials.
            return this.GetUnitsInRange(team, pos.x, pos.y, ability.aoeMinRadius, ability.aoeRadius, facingAngle, ability.aoeAngle, ability.targetMask, ability.priorityTarget, ability.secondaryTarget, ability.fallbackTarget, ability.targetingMethod, (int)ability.aoeNumTargets, boss: boss);
        }
        /// <summary>
        /// This is for a targeted ability as it searches its attack radius for a single most optimal target
        /// </summary>
        public GameUnit SingleTargetGetUnitInRange(int team, Fix64Vec2 pos, Fix64 facingAngle, GameAbilityData ability, bool boss = false)
        {
            // Asks for at most one target. Mobile abilities widen the search to AGGRO_RANGE, may
            // fall back to essential units anywhere, and retry over the whole level when nothing
            // is in reach.
            List<GameUnit> units = this.GetUnitsInRange(team, pos.x, pos.y, ability.minAttackRadius, ability.attackRadius, facingAngle, ability.aoeAngle, ability.targetMask, ability.priorityTarget, ability.secondaryTarget, ability.fallbackTarget, ability.targetingMethod, 1, mobile: !(ability.movementSpeed == UnitSpeed.STATIC), boss: boss);
            if(units.Count > 0) {
                return units[0];
            }
            return null;
        }

        /// <summary>
        /// Get all valid targets(which use targetPref and targetMethod) in range.
        /// (Ex: asserts this gameUnit is the fastest Highest HP melee enemy who can target ground units in range of pos)
        /// </summary>
        /// <param name="team">The team of the Owner - Team that is attacking(Opposite of Players we are checking agianst)</param>
        /// <param name="posX">The X position of the Owner - X position of spawn area(unit we are finding target for)</param>
        /// <param name="posY">The Y position of the Owner - Y position of spawn area(unit we are finding target for)</param>
        /// <param name="minRange">The MinRange of the GameUnitData - Unit spawning the missle's Min range value in game units</param>
        /// <param name="range">The Range of the GameUnitData - Unit spawning the missle's Max range value in game units</param>
        /// <param name="facingAngle">Is the unit spinning - Angle we are facing</param>
        /// <param name="angleSpread">How far around the unit, unit can target - Any target is in this arc</param>
        /// <param name="targetMask">Who can these units target - Mask for Air/Ground unit targets valid for this missle</param>
        /// <param name="priorityTargetPref">What is their prefered target pick if in range - First Most Important Target we are looking for(choose most important enum set)</param>
        /// <param name="secondaryTargetPref">What do they prefer if no priority target - Second Important Target we are looking for(if missing primary, choose most important enum set)</param>
        /// <param name="fallbackTargetPref">What do they prefer if no priority target or secondary - Third Important Target we are looking for(if missing secondary, choose most important enum set)</param>
        /// <param name="targetingMethod">Closest, HighestHP - How should we percieve most important</param>
        /// <param name="aoeNumTargets">For attack shape - For any aoe attacks, what's the MAX number we can target(Ex: -1  - All Max, 3 - Only target 3 Max)</param>
        /// <param name="mobile">Is the unit Mobile(ability move speed is not static) </param>
        /// <returns></returns>
        public List<GameUnit> GetUnitsInRange(int team, Fix64 posX, Fix64 posY, Fix64 minRange, Fix64 range, Fix64 facingAngle, Fix64 angleSpread, uint targetMask = UInt32.MaxValue, GameAbilityData.TargetPref priorityTargetPref = GameAbilityData.TargetPref.NONE, GameAbilityData.TargetPref secondaryTargetPref = GameAbilityData.TargetPref.NONE, GameAbilityData.TargetPref fallbackTargetPref = GameAbilityData.TargetPref.NONE, GameAbilityData.TargetMethod targetingMethod = GameAbilityData.TargetMethod.NEAREST, int aoeNumTargets = -1, bool mobile = false, bool boss = false)
        {
            //mobile is used to ensure essential units(leaders) can ALWAYS be targeted by mobile units, regardless of distance(both Melee & Range)
            if (mobile){
                // Mobile searches reach at least AGGRO_RANGE.
                range = Fix64.Max(GameConstants.AGGRO_RANGE, range);
            }
            List<GameUnit> prioritizedUnitsInRange = new List<GameUnit>();
            List<GameUnit> nonPrioritizedUnitsInRange = new List<GameUnit>();
            List<GameUnit> fallbackUnitsInRange = new List<GameUnit>();
            int numTotalTargets = 0;
            foreach (KeyValuePair<int, GameUnit> item in this.units)
            {
                // Every attackable, mask-legal unit of the searched team counts toward
                // numTotalTargets, whether or not it is in range.
                if (item.Value.team == team && item.Value.CanBeAttacked() && item.Value.LegalTarget(targetMask))
                {
                    numTotalTargets++;
                    if (item.Value.TargetPriority(priorityTargetPref) && IsUnitInRange(posX, posY, minRange, range, facingAngle, angleSpread, item.Value))
                    {
                        prioritizedUnitsInRange.Add(item.Value);
                    }
                    else if (item.Value.TargetPriority(secondaryTargetPref) && IsUnitInRange(posX, posY, minRange, range, facingAngle, angleSpread, item.Value))
                    {
                        nonPrioritizedUnitsInRange.Add(item.Value);
                    }
                    else if (item.Value.TargetPriority(fallbackTargetPref) && IsUnitInRange(posX, posY, minRange, range, facingAngle, angleSpread, item.Value) || mobile && item.Value.Essential && !boss)
                    {
                        fallbackUnitsInRange.Add(item.Value);
                    }
                }
            }

			// Tiers are filled in order, each with the quota left by the earlier ones. With a
			// quota of 3, one priority unit and five secondary ones, the result is the priority
			// unit plus the two best secondary ones. A quota of -1 stays negative and returns
			// every tier whole.
			List<GameUnit> units = SortUnitsInRange(posX, posY, aoeNumTargets, prioritizedUnitsInRange, targetingMethod);
            units.AddRange(SortUnitsInRange(posX, posY, aoeNumTargets - units.Count, nonPrioritizedUnitsInRange, targetingMethod));
            units.AddRange(SortUnitsInRange(posX, posY, aoeNumTargets - units.Count, fallbackUnitsInRange, targetingMethod));

            if (numTotalTargets > 0 && units.Count == 0)
			{
                // A range equal to the level's width times its height is used as a search with no
                // effective limit. The recursive call passes that range, so it cannot recurse
                // again.
                if (mobile && range < GameConstants.LEVEL_WIDTH * GameConstants.LEVEL_HEIGHT && facingAngle < 0)
				{
                    //if there are targets to attack and nothing in range but we are able to spin to find a close enough target, override the max range
					return GetUnitsInRange(team, posX, posY, minRange, GameConstants.LEVEL_WIDTH * GameConstants.LEVEL_HEIGHT, facingAngle, angleSpread, targetMask, priorityTargetPref, secondaryTargetPref, fallbackTargetPref, targetingMethod, aoeNumTargets, mobile, boss);
				}
            }

            return units;
        }

        /// <summary>
        /// Picks up to numTargets units by repeated selection over squared distances or health.
        /// Each pick marks its slot as used: distance set to MaxValue (or MinValue for FURTHEST),
        /// health set to 0 for HIGH_HP or MaxValue for LOW_HP. Strict comparisons make ties go to
        /// the lower index. Any method not listed falls to nearest. When the list already fits the
        /// quota, or the quota is negative, it is returned unsorted and is the same list object.
        /// </summary>
        public List<GameUnit> SortUnitsInRange(Fix64 posX, Fix64 posY, int numTargets, List<GameUnit> unitsInRange, GameAbilityData.TargetMethod targetingMethod = GameAbilityData.TargetMethod.NEAREST)
        {
            if (unitsInRange.Count <= numTargets || numTargets < 0) return unitsInRange;
            Fix64[] distances = new Fix64[unitsInRange.Count];
            Fix64[] totalHealths = new Fix64[unitsInRange.Count];
            for (int i = 0; i < unitsInRange.Count; ++i)
            {
                GameUnit unit = unitsInRange[i];
                Fix64 diffX = unit.position.x - posX;
                Fix64 diffY = unit.position.y - posY;
                Fix64 dist =  diffX * diffX + diffY * diffY;
                distances[i] = dist;
                totalHealths[i] = unit.Health;
            }
            //N^2 find any remaining.
            List<GameUnit> nearestNUnits = new List<GameUnit>();
            for (int i = 0; i < numTargets; ++i)
            {
                Fix64 nearestDist = Fix64.MaxValue;
                Fix64 healthiestDist = 0;
                Fix64 weakestDist = Fix64.MaxValue;
                Fix64 furthestDist = 0;
                int nearestIndex = -1;

                //O(N) nearest one
                for (int j = 0; j < unitsInRange.Count; ++j)
                {
                    if (targetingMethod == GameAbilityData.TargetMethod.HIGH_HP)
                    {
                        if (totalHealths[j] > healthiestDist)
                        {
                            healthiestDist = totalHealths[j];
                            nearestIndex = j;
                        }
                    }
                    else if (targetingMethod == GameAbilityData.TargetMethod.LOW_HP)
                    {
                        if (totalHealths[j] < weakestDist)
                        {
                            weakestDist = totalHealths[j];
                            nearestIndex = j;
                        }
                    }
                    else if (targetingMethod == GameAbilityData.TargetMethod.FURTHEST)
                    {
                        if (distances[j] > furthestDist)
                        {
                            furthestDist = distances[j];
                            nearestIndex = j;
                        }
                    }
                    else if(distances[j] < nearestDist)
                    {
                        nearestDist = distances[j];
                        nearestIndex = j;
                    }
                }

                nearestNUnits.Add(unitsInRange[nearestIndex]);
                distances[nearestIndex] = targetingMethod == GameAbilityData.TargetMethod.FURTHEST ? Fix64.MinValue : Fix64.MaxValue;
                if (targetingMethod == GameAbilityData.TargetMethod.HIGH_HP)
                {
                    totalHealths[nearestIndex] = 0;
                }
                else if (targetingMethod == GameAbilityData.TargetMethod.LOW_HP)
                {
                    totalHealths[nearestIndex] = Fix64.MaxValue;
                }
            }
            return nearestNUnits;
        }

        /// <summary>
        /// Uses the same search as a single-target ability, always ranked by nearest, with no
        /// facing restriction.
        /// </summary>
        public GameUnit GetClosestUnitInRange(int team, Fix64 posX, Fix64 posY, GameAbilityData ability, bool boss)
        {
            bool isBase = (ability == null);
            Fix64 closestDist2 = Fix64.MaxValue;
            List<GameUnit> units = GetUnitsInRange(team, posX, posY, ability.minAttackRadius, ability.attackRadius, -1, ability.aoeAngle, ability.targetMask, ability.priorityTarget, ability.secondaryTarget, ability.fallbackTarget, GameAbilityData.TargetMethod.NEAREST, 1, mobile: !(ability.movementSpeed == UnitSpeed.STATIC), boss: boss);
            if (units.Count > 0) return units[0];
            return null;
        }
        public GameUnit GetClosestUnit(int team, Fix64 posX, Fix64 posY, GameAbilityData ability, bool boss)
        {
            return this.GetClosestUnitInRange(team, posX, posY, ability, boss);
        }

        #endregion

        #region GameEvents

        /// <summary>
        /// Ranks unitOne against unitTwo through the priority, secondary and fallback tiers of the
        /// ability. Returns 1 when unitOne sits in a strictly higher tier, 0 when both share the
        /// first matching tier, and -1 when unitTwo is higher or neither matches any tier. Callers
        /// switch targets on a result of 0 or more, so a tie also moves the target to the attacker.
        /// A secondary unitOne against a fallback unitTwo returns 1.
        /// </summary>
        public int HigherPriorityTarget(GameAbilityData gad, GameUnit unitOne, GameUnit unitTwo)
        {
            if (unitTwo == null) return 1; // the target is gone from the state: any attacker comes first
            if (unitOne.TargetPriority(gad.priorityTarget))
            {
                if (unitTwo.TargetPriority(gad.priorityTarget))
                    return 0;
                else
                    return 1;
            }
            else
            { 
                if (unitTwo.TargetPriority(gad.priorityTarget))
                    return -1;

                if (unitOne.TargetPriority(gad.secondaryTarget))
                {
                    if (unitTwo.TargetPriority(gad.secondaryTarget))
                        return 0;
                    else
                        return 1;
                }
                else
                {
                    if (unitTwo.TargetPriority(gad.secondaryTarget))
                        return -1;

                    if (unitOne.TargetPriority(gad.fallbackTarget))
                    {
                        if (unitTwo.TargetPriority(gad.fallbackTarget))
                            return 0;
                        else
                            return 1;
                    }
                    else
                    {
                        if (unitTwo.TargetPriority(gad.fallbackTarget))
                            return -1;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// An event applies only on the exact tick it names; earlier or later ticks reject it.
        /// </summary>
        public bool IsValidEvent(GameAbility gameEvent)
        {
            return (this.time == gameEvent.time);
        }

        /// <summary>
        /// Spawn Projectiles will track all spawnedProjectiles to be shot at the end of the GAme Tick/Processing NEW Ability
        /// </summary>
        public List<GameUnit.ProjectileData> SpawnProjectile(GameUnit.AbilityInfo ability, GameUnit defender, int team)
        {
            List<GameUnit.ProjectileData> projectiles = new List<GameUnit.ProjectileData>();
            for (int i = 0; i < ability.data.spawnsPerSalvo; ++i)
            {
                int defenderId = -1;
                if (defender != null)
                    defenderId = defender.id;
                GameUnitProjectile unit = new GameUnitProjectile(ability, 0, defenderId, GenerateUniqueId(), level: ability.data.level, rarity: Rarity.BASIC);
                unit.spawnTick = time;
                unit.team = team;
                projectiles.Add(new GameUnit.ProjectileData { id = unit.id, time = this.time });
                this.units.Add(unit.id, unit);
                if (gameStateEventHandler != null)
                {
                    gameStateEventHandler.ProjectileSpawned((GameUnitProjectile)unit);
                }
            }
            return projectiles;
        }

        /// <summary>
        /// Spawn Projectiles will track all spawnedProjectiles to be shot at the end of the GAme Tick/Processing Attack Ability
        /// </summary>
        public List<GameUnit.ProjectileData> SpawnProjectile(GameUnit attacker, GameUnit defender, int team)
        {
            if (attacker.state == GameUnit.State.DEATH)
            {
                return null;
            }
            
            List<GameUnit.ProjectileData> projectiles = new List<GameUnit.ProjectileData>();
            for (int i = 0; i < attacker.CurrentAbility.spawnsPerSalvo; ++i)
            {
                int defenderId = -1;
                if (defender != null)
                    defenderId = defender.id;
                GameUnitProjectile unit = new GameUnitProjectile(attacker.currentAbility, attacker.id, defenderId, GenerateUniqueId(), level: attacker.CurrentAbility.level, rarity: Rarity.BASIC);
                unit.spawnTick = time;
                unit.team = team;
                projectiles.Add(new GameUnit.ProjectileData { id = unit.id, time = this.time });
                this.units.Add(unit.id, unit);

                if (attacker != null && attacker.CanUpdateSuper() && attacker.unitData.unitClass == GameAbilityData.ClassType.RANGED)
                {
                    attacker.updateSuper(this, attacker.unitData.superAttackCoefficient, false);
                }
                if (gameStateEventHandler != null)
                {
                    gameStateEventHandler.ProjectileSpawned(unit);
                }
            }
            return projectiles;
        }

        /// <summary>
        /// Fires each listed projectile whose stamped tick has been reached and removes it from the
        /// caller's list; projectiles not yet due stay listed. Walking the list backwards keeps
        /// RemoveAt from shifting entries not yet visited. An empty list is an error only when a
        /// handler is attached, and an id that maps to a PROJECTILE-type unit that is not a
        /// GameUnitProjectile raises an exception.
        /// </summary>
        public void FireProjectile(List<GameUnit.ProjectileData> projectiles, GameUnit defender)
        {
            if (gameStateEventHandler != null && projectiles.Count == 0)
                throw new Exception("There must be at least one projectile");
            
            for(int i = projectiles.Count - 1; i >= 0; --i) {
                foreach (KeyValuePair<int, GameUnit> pair in units) {
                    GameUnit unit = pair.Value;
                    if(unit.unitData.unitType == GameUnitData.UnitType.PROJECTILE) {
                        if(unit.id == projectiles[i].id) {
                            if(this.time >= projectiles[i].time) {
                                if(unit is GameUnitProjectile) {
                                    GameUnitProjectile projectileUnit = unit as GameUnitProjectile;
                                    projectileUnit.Fire(this);
                                    projectiles.RemoveAt(i);
                                }
                                else {
                                    var unitName = unit.unitData.name;
                                    throw new Exception("WTF? Unit " + unitName + " says it is a projectile but Unit is not a projectile!");
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only notifies the handler; the attacker's stored target is not changed here.
        /// </summary>
        public void SetTarget(GameUnit attacker, GameUnit defender) {
            if(gameStateEventHandler != null) {
                gameStateEventHandler.UnitSetTarget(attacker, defender);
            }
        }

        /// <summary>
        /// Builds and applies every hit of one attack. When unit is a projectile, attacker is the
        /// unit that fired it, looked up by id, and may be null. Ability data is taken from the
        /// argument, then from the event at BASIC rarity, then from the unit's current ability. AoE
        /// hits come first, from ProcessAoEAttack; a direct hit on defender is appended after them,
        /// so a defender inside the area receives both.
        /// </summary>
        public void ProcessAttack(GameUnit unit, GameUnit defender, GameAbility ability = null, GameAbilityData abilityData = null)
        {
            List<GameUnit.AttackData> attacks = new List<GameUnit.AttackData>();
            GameUnit attacker = unit as GameUnitProjectile == null ? unit : GetUnitWithID((unit as GameUnitProjectile).attackerId);

            if (abilityData == null)
            {
                if (ability != null)
                {
                    abilityData = GameAbilityData.Get(ability.abilityId, ability.level, Rarity.BASIC);
                }
                else if (unit != null)
                {
                    abilityData = unit.CurrentAbility;
                }
            }

            // Generated energy goes to the acting unit's team, or to the event's team when no unit
            // acts.
            if (abilityData.energyGenerated > 0)
            {
                if(unit != null)
                    players[unit.team].energy += abilityData.energyGenerated;
                else if (ability != null)
                    players[ability.team].energy += abilityData.energyGenerated;
            }            

            if (abilityData.aoeRadius > Fix64.Zero)
            {
                Fix64 aoeRotationAngle = 0;
                Fix64 aoeRotationSpread = abilityData.aoeAngle * (Fix64)Math.PI / 180;
                Fix64Vec2 aoePos = Fix64Vec2.Zero;
                // The area's centre starts at the unit's placement point or, for aoeFromSelf, the
                // unit itself. Without aoeFromSelf it is then replaced by the defender's position,
                // the event's target point, or the attacker's placement, in that order.
                if (unit != null)
                {
                    aoeRotationAngle = unit.facingAngle;
                    aoePos = new Fix64Vec2(unit.currentAbility.PlacementPosX, unit.currentAbility.PlacementPosY);
                    if (abilityData.aoeFromSelf && unit != null)
                        aoePos = unit.position;
                }

                if (!abilityData.aoeFromSelf)
                {
                    if (defender != null)
                        aoePos = defender.position;
                    else if (ability != null)
                        aoePos = new Fix64Vec2(ability.targetX, ability.targetY);
                    else if (attacker != null)
                        aoePos = new Fix64Vec2(attacker.currentAbility.PlacementPosX, attacker.currentAbility.PlacementPosY);
                }
                int team = 0;
                // Hostile abilities hit the opposing team (team ^ 1) and friendly ones hit the
                // caster's own team.
                if (unit != null)
                    team = !GameAbilityData.FriendlyAbility(unit.CurrentAbility.attackType) ? unit.team ^ 1 : unit.team;
                else if (ability != null)
                {
                    if (abilityData != null)
                        team = !GameAbilityData.FriendlyAbility(abilityData.attackType) ? ability.team ^ 1 : ability.team;
                }

                this.ProcessAoEAttack(unit, this.AOEGetUnitsInRange(team, aoePos, aoeRotationAngle, abilityData, false), out attacks, abilityData);
            }

            // Direct damage is the base damage times the attacker's AttackMod and any special
            // attack bonus. Instant kill replaces it with the defender's current health, and
            // leader defenders scale it by leaderDamageMod. With damage 20, AttackMod 1.5 and
            // leaderDamageMod 0.5, a leader takes 15.
            Fix64 damage = abilityData.damage;

            if (attacker != null)
                damage *= attacker.AttackMod;

            if (unit != null)
            {
                if(unit.UseSpecialAttackBonus)
                    damage *= unit.CurrentAbility.specialAttackBonus;
            }
            if (defender != null)
            {
                if (abilityData != null && abilityData.instantKill)
                {
                    damage = defender.Health;
                }
                else
                {
                    if (defender.IsLeader())
                    {
                        if (abilityData != null)
                            damage *= abilityData.leaderDamageMod;
                        else if (unit != null)
                            damage *= unit.CurrentAbility.leaderDamageMod;
                    }
                }

                int attackerId = 0;
                if (unit != null)
                    attackerId = unit.id;
                if (unit as GameUnitProjectile != null && attacker != null)
                    attackerId = attacker.id;

                // The hit carries a follow-up tick of the current time plus the ability's
                // AttackRate, truncated to an integer.
                GameUnit.AttackData data = new GameUnit.AttackData
                {
                    abilityDataId = abilityData.ID,
                    unitDamage = damage,
                    defenderId = defender.id,
                    attackerId = attackerId,
                    abilityElements = abilityData.abilityElements,
                    statusEffects = abilityData.statusEffectsData,
                    time = time + (int)abilityData.AttackRate
                };
                attacks.Add(data);
            }

            foreach (GameUnit.AttackData attackData in attacks)
			{
				// Every defender id must still be in units, because defUnit is dereferenced
				// without a check.
				GameUnit defUnit = GetUnitWithID(attackData.defenderId);
                if (unit != null)
				{
                    unit.lastTeamAttacked = defUnit.team;
                    if (unit.unitData.unitClass == GameAbilityData.ClassType.FIGHTER || unit.unitData.unitClass == GameAbilityData.ClassType.RANGED)
                    {
                        if (unit.BaseAbility() && unit.CanUpdateSuper())
                            unit.updateSuper(this, unit.unitData.superAttackCoefficient, true);
                    }
                }
                // Armour absorbs a whole positive hit, one point per hit, instead of health being
                // reduced. Only hits that reach health charge the super of TANK and FIGHTER
                // defenders.
                if (defUnit.Armour > 0 && attackData.unitDamage > 0)
                    defUnit.Armour -= 1;
                else
                {
                    defUnit.Health = defUnit.Health - attackData.unitDamage;
                    if (defUnit.unitData.unitClass == GameAbilityData.ClassType.TANK || defUnit.unitData.unitClass == GameAbilityData.ClassType.FIGHTER)
                    {
                        if (defUnit.CanUpdateSuper())
                            defUnit.updateSuper(this, defUnit.unitData.superAttackCoefficient, true);
                    }
                }

                foreach (var statusEffectData in attackData.statusEffects)
                {
                    var modifier = statusEffectData.modifier;
                    var duration = statusEffectData.duration;
                    if (statusEffectData.effect != GameAbilityData.StatusEffect.NONE)
                    {
                        // A taunt resets the defender to IDLE and turns it onto the attacker, if
                        // the defender is on its base ability, the attacker suits its mask, and
                        // the attacker ranks at least as high as its current target.
                        if ((statusEffectData.effect & GameAbilityData.StatusEffect.TAUNT) != 0)
                        {
                            this.ChangeUnitState(defUnit, GameUnit.State.IDLE);
                            if (defUnit.CurrentAbility.ID == defUnit.baseAbility.AbilityId && attacker.LegalTarget(defUnit.CurrentAbility.targetMask)) {
                                if (defUnit.targetId <= 0 || HigherPriorityTarget(defUnit.CurrentAbility, attacker, GetUnitWithID(defUnit.targetId)) >= 0) {
                                    defUnit.SetTarget(attacker.id);
                                }
                            }
                        }
                        if ((statusEffectData.effect & GameAbilityData.StatusEffect.ARMOR_BUFF) != 0)
                        {
                            // Armour gains the modifier but never goes above MAX_ARMOUR.
                            defUnit.Armour = Math.Min(defUnit.Armour + (int)modifier, GameConstants.MAX_ARMOUR);
                        }
                        if ((statusEffectData.effect & GameAbilityData.StatusEffect.KNOCKBACK) != 0 && (defUnit.statusEffectImmunities & GameAbilityData.StatusEffect.KNOCKBACK) == 0)
                        {
                            Fix64Vec2 diff = Fix64Vec2.Zero;
                            if (attacker != null)
                            {
                                diff = defUnit.position - attacker.position;
                            }
                            else if (ability != null)
                            {
                                diff = new Fix64Vec2(defUnit.position.x - ability.targetX, defUnit.position.y - ability.targetY);
                            }
                            // Knockback pushes away from the attacker, or from the event's target
                            // point, by KNOCKBACK_DISTANCE times the modifier along the normalised
                            // direction; a modifier of 2 pushes twice as far. The defender drops
                            // to IDLE so its move can play.
                            diff = new Fix64Vec2(diff.x / diff.length(), diff.y / diff.length());

                            defUnit.knockbackPosition.x = defUnit.position.x + GameConstants.KNOCKBACK_DISTANCE * statusEffectData.modifier * diff.x;
                            defUnit.knockbackPosition.y = defUnit.position.y + GameConstants.KNOCKBACK_DISTANCE * statusEffectData.modifier * diff.y;
                            this.ChangeUnitState(defUnit, GameUnit.State.IDLE);
                        }

                        defUnit.AddStatusEffects(statusEffectData.effect, duration, modifier);
                    }
                }

                // The DEATH test is an equality check against zero.
                if (defUnit.Health == Fix64.Zero)
                {
                    this.ChangeUnitState(defUnit, GameUnit.State.DEATH);
                }

                 
                // A defender struck by a direct, non-projectile hit from the other team turns on
                // the attacker under the same priority rule, provided the attacker is within its
                // attack range and both units are able to fight.
                if (attacker != null && unit as GameUnitProjectile == null &&
                    attacker.team != defUnit.team && defUnit.IsUnitInAttackRange(attacker, true) && defUnit.CanAttack() &&
                    attacker.CanBeAttacked() && defUnit.CurrentAbility.ID == defUnit.baseAbility.AbilityId && attacker.LegalTarget(defUnit.CurrentAbility.targetMask)) {
                    if (defUnit.targetId <= 0 || HigherPriorityTarget(defUnit.CurrentAbility, attacker, GetUnitWithID(defUnit.targetId)) >= 0) {
                        defUnit.SetTarget(attacker.id);
                    }
                }
            }
            

            // The finished hit list replaces the attacker's attacks. With no attacker, the handler
            // receives it under attacker id 0, and projectiles also keep a running copy.
            if (attacker != null)
            {
                attacker.attacks = attacks;
            }
            else if (gameStateEventHandler != null)
            {
                gameStateEventHandler.UnitAttacked(0, attacks);
            }

            if (unit as GameUnitProjectile != null)
            {
                (unit as GameUnitProjectile).attacks.AddRange(attacks);
            }

        }

        /// <summary>
        /// Builds one hit per defender without applying it. Leaders take aoeDamage times AttackMod
        /// times leaderDamageMod, and everyone else takes aoeDamage times AttackMod. With aoeDamage
        /// 10, AttackMod 1.5 and leaderDamageMod 0.5, that is 7.5 for leaders and 15 for others.
        /// Instant kill sets both values to each defender's own current health.
        /// </summary>
        public void ProcessAoEAttack(GameUnit attacker, List<GameUnit> defenders, out List<GameUnit.AttackData> attacks, GameAbilityData ability = null)
        {
            List<GameUnit.AttackData> datas = new List<GameUnit.AttackData>();
            if (ability == null && attacker != null)
            {
                ability = attacker.CurrentAbility;
            }
            Fix64 damage = ability.aoeDamage;
            if (attacker != null)
                damage *= attacker.AttackMod;
            Fix64 leaderDamageMod = damage * ability.leaderDamageMod;
            for (int i = 0; i < defenders.Count; ++i)
            {
                if (ability != null && ability.instantKill)
                {
                    damage = defenders[i].Health;
                    leaderDamageMod = defenders[i].Health;
                }
                if (defenders[i].IsLeader())
                {
                    GameUnit.AttackData data = new GameUnit.AttackData
                    {
                        abilityDataId = ability.ID,
                        unitDamage = leaderDamageMod,
                        defenderId = defenders[i].id,
                        attackerId = (attacker == null) ? 0 : attacker.id,           
                        abilityElements = ability.abilityElements,
                        statusEffects = ability.statusEffectsData,
                        time = time + (int)ability.AttackRate
                    };
                    datas.Add(data);
                }
                else
                {
                    GameUnit.AttackData data = new GameUnit.AttackData
                    {
                        abilityDataId = ability.ID,
                        unitDamage = damage,
                        defenderId = defenders[i].id,
                        attackerId = (attacker == null) ? 0 : attacker.id,
                        abilityElements = ability.abilityElements,
                        statusEffects = ability.statusEffectsData,
                        time = time + (int)ability.AttackRate
                    };
                    datas.Add(data);
                }
            }
            attacks = datas;
        }

        #endregion

        #region GameState
        /// <summary>
        /// The timer restarts at the full duration, which defaults to zero. The handler is told
        /// both the old and the new state.
        /// </summary>
        public void ChangeUnitState(GameUnit unit, GameUnit.State newState, Fix64 stateTime = default(Fix64))
        {
            GameUnit.State oldState = unit.state;
            unit.state = newState;
            unit.stateTimeTotal = stateTime;
            unit.stateTimeRemaining = unit.stateTimeTotal;
            if (gameStateEventHandler != null)
            {
                gameStateEventHandler.UnitStateChanged(unit, oldState, newState, stateTime);
            }
        }

        /// <summary>
        /// Only instant-spawn abilities do anything. The target is searched on the opposing team
        /// around the event's point. Summons are placed at that point and given the target's id, or
        /// 0. The attack is then run with no acting unit, so its area centres on the event's point
        /// and its hits go to the handler.
        /// </summary>
        public void ApplyAbility(GameAbility newAbility)
        {
            GameAbilityData abilityData = GameAbilityData.Get(newAbility.abilityId, newAbility.level, newAbility.rarity);
            if (GameAbilityData.InstantSpawn(abilityData.attackType))
            {
                GameUnit target = SingleTargetGetUnitInRange(newAbility.team ^ 1, new Fix64Vec2(newAbility.targetX, newAbility.targetY), -1, abilityData, boss: false);
                if (abilityData.spawnsPerSalvo > 0)
                {
                    ProcessSummon(newAbility.team, new GameUnit.AbilityInfo(abilityData) { PlacementPosX = newAbility.targetX, PlacementPosY = newAbility.targetY }, target == null ? 0 : target.id);
                }
                ProcessAttack(null, null, newAbility, abilityData);
            }
        }

        public void ApplyAbility(GameUnit unit, GameAbility newAbility)
        {
            GameAbilityData abilityData = GameAbilityData.Get(newAbility.abilityId, newAbility.level, newAbility.rarity);
            // A defender id of 0 marks a freshly issued ability. The unit picks its own target,
            // treating the ability as a super when its id matches the unit's super, and the
            // event's target point is overwritten with that target's position.
            bool isNew = newAbility.defenderId == 0;
            GameUnit defender = GetUnitWithID(newAbility.defenderId);
            if (isNew)
            {
                defender = unit.AcquireTarget(this, newAbility.abilityId == unit.SuperAbilityId());
                if (defender != null)
                {
                    newAbility.targetX = defender.position.x;
                    newAbility.targetY = defender.position.y;
                }
            }
            // The handler is notified only when the unit reports that it accepted the ability.
            bool result = unit.ApplyAbility(new GameUnit.AbilityInfo(abilityData), newAbility.targetX, newAbility.targetY, defender == null ? 0 : defender.id);
            if (result && gameStateEventHandler != null)
            {
                gameStateEventHandler.UnitAbilityChanged(unit, unit.CurrentAbility);
            }
        }

        /// <summary>
        /// Restores a previously held ability and always notifies the handler, whatever the unit's
        /// ApplyAbility returns.
        /// </summary>
        public void ApplyLastAbility(GameUnit unit, GameUnit.AbilityInfo lastAbility)
        {
            unit.ApplyAbility(lastAbility);
            if(gameStateEventHandler != null) {
                gameStateEventHandler.UnitAbilityChanged(unit, unit.CurrentAbility);
            }
        }

        public void ActivateSpecialAttack(GameUnit unit, float pct)
        {
            if(gameStateEventHandler != null) {
                gameStateEventHandler.UnitActivateSpecialAttack(unit, pct);
            }
        }

        public void UpdateLeaderBonusCharge(GameUnitCaptain unit, float pct) {
            if (gameStateEventHandler != null) {
                gameStateEventHandler.UnitUpdateLeaderBonusTimer(unit, pct);
            }
        }
        #endregion

        #region Collisions
        /// <summary>
        /// Unlike ResolveCollisions, this ignores targets, parents and movement abilities and
        /// reports any overlap with another unit.
        /// </summary>
        public bool CheckCollisions(GameUnit unit)
        {
            foreach (var otherUnitPair in units)
            {
                GameUnit otherUnit = otherUnitPair.Value;
                if (otherUnit.id != unit.id && unit.IsUnitColliding(otherUnit)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tests the segment from the unit to p against each other unit's circle, grown by both
        /// radii. Among all intersection points it keeps the one with the smallest dot product
        /// between the unit's position and the point. intersection is written only when something
        /// is hit.
        /// </summary>
        public bool CheckCollisions(GameUnit unit, Fix64Vec2 p, ref Fix64Vec2 intersection)
        {
            Fix64Vec2 pos = new Fix64Vec2(unit.position.x, unit.position.y);
            Fix64 currentDist = Fix64.MaxValue;
            bool collision = false;

            foreach (var otherUnitPair in units)
            {
                GameUnit otherUnit = otherUnitPair.Value;

                if (otherUnit.id != unit.id)
                {
                    Fix64Vec2 p2 = new Fix64Vec2(otherUnit.position.x, otherUnit.position.y);
                    Fix64Vec2[] inters = Utils.CircleLineIntersection(pos, p, p2, unit.unitData.bodyRadius + otherUnit.unitData.bodyRadius);

                    if (inters.Length > 0)
                    {
                        foreach (Fix64Vec2 intersect in inters)
                        {
                            Fix64 dot = unit.position.dot(intersect);
                            if (dot < currentDist)
                            {
                                currentDist = dot;
                                intersection = intersect;
                                collision = true;
                            }
                        }
                    }
                }
            }
            return collision;
        }

        #endregion

        /// <summary>
        /// Returns the winning team, GameConstants.DRAW, or -1 while the battle goes on. The player
        /// is checked before the enemy, so if both sides have lost their essentials the enemy wins.
        /// </summary>
        public int GetWinningTeam()
        {
            for (int team = 0; team <= GameConstants.ENEMY_TEAM; ++team)
            {
                // In defend modes the enemy never loses through its essentials, and can only win
                // or outlast the timer.
                if (team == GameConstants.ENEMY_TEAM && BattleModeDefend())
                    continue;
				bool essentialUnitsDead = true;
				// During sudden death, a side whose essential unit has lost a health segment
				// counts as beaten without scanning units. Before the final wave, any unit in the
				// dictionary keeps the enemy alive.
				if (!suddenDeath || (suddenDeath && !players[team].EssentialUnit.lostHealthSegment)) {
					foreach (var unitPair in units)
					{
						GameUnit unit = unitPair.Value;
						if ((unit.team == team && unit.Essential && unit.state != GameUnit.State.DEATH) || (team == GameConstants.ENEMY_TEAM && !FinalWave()))
						{
							essentialUnitsDead = false;
							break;
						}
					}
				}
                if (essentialUnitsDead)
                {
                    return team ^ 1;
                }
            }
            // The timer ends the match only in timed modes. Sudden death extends it by
            // MATCH_OVERTIME. With a matchTime of 180 and a 0.1 s tick, that happens at tick 1800.
            if (EnableTimer() && ((Fix64)time >= (matchTime + (suddenDeath ? GameConstants.MATCH_OVERTIME : 0)) / GameConstants.LOGIC_TICK_DELAY_SECONDS)) //add match end from overtime purchase
            {
                // On timeout the player wins DEFEND and SWARM, the enemy wins RUSH, and in ARENA
                // the side with fewer defense activations wins. An ARENA tie is a draw only in
                // sudden death; otherwise -1 lets play continue.
                if (BattleModeDefend())
                    return GameConstants.PLAYER_TEAM;
                else if (BattleModeTimeSensitive())
                    return GameConstants.ENEMY_TEAM;
                else if (battleMode == BattleMode.ARENA) {
                    //poor draws and honor draws
                    if (GameManager_Local.Instance.UserDefenseActivated < GameManager_Local.Instance.OpponentDefenseActivated)
                        return GameConstants.PLAYER_TEAM;
                    else if (GameManager_Local.Instance.UserDefenseActivated > GameManager_Local.Instance.OpponentDefenseActivated)
                        return GameConstants.ENEMY_TEAM;
                    else if(suddenDeath) {
                        return GameConstants.DRAW;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Does nothing until the player has an essential unit. The player's zone is derived from
        /// the absolute spawn y of that unit, the H/4 barracks offset used in SWARM, and posY. The
        /// enemy's zone is then derived from the player's updated maxSpawnY, so the player must be
        /// updated first.
        /// </summary>
        public void UpdateSpawnZones(Fix64 posY)
        {
            if (this.players[GameConstants.PLAYER_TEAM].EssentialUnit != null)
            {
                Fix64 barracksOffset = 0;
                if (battleMode == BattleMode.SWARM) {
                    barracksOffset = GameConstants.LEVEL_HEIGHT / 4;
				}
                players[GameConstants.PLAYER_TEAM].UpdateSpawnZone(Fix64.Abs(this.players[GameConstants.PLAYER_TEAM].EssentialUnit.spawnPosition.y) + barracksOffset + posY);
                if (players[GameConstants.ENEMY_TEAM] != null) {
                    players[GameConstants.ENEMY_TEAM].UpdateSpawnZone(this.players[GameConstants.PLAYER_TEAM].maxSpawnY);
                }
            }
        }

        public bool ArenaMode() {
            return battleMode == BattleMode.ARENA;
        }

        #region Equality
        /// <summary>
        /// Compares the fields that can differ between two runs: counters, players, units by id,
        /// events in order, wave fields and refUnit. battleMode, matchTime, introCutscene,
        /// lastRefUnitStartPosition and the projectile and removal lists do not affect the result.
        /// </summary>
        public bool Equals(GameState other)
        {
            if (other == null)
            {
                return false;
            }

            if (this.version != other.version)
            {
                return false;
            }

            if (this.time != other.time)
            {
                return false;
            }

            if (this.uuid != other.uuid)
            {
                return false;
            }

            if (this.players.Length != other.players.Length)
            {
                return false;
            }

            for (int i = 0; i < this.players.Length; ++i)
            {
                if (!this.players[i].Equals(other.players[i]))
                {
                    return false;
                }
            }

            if (this.units.Count != other.units.Count)
            {
                return false;
            }

            foreach (var unitPair in this.units)
            {
                GameUnit unit = unitPair.Value;
                if (!other.units.TryGetValue(unit.id, out GameUnit otherUnit) || !unit.Equals(otherUnit))
                {
                    return false;
                }
            }

            if (this.gameEvents.Count != other.gameEvents.Count)
            {
                return false;
            }

            for (int i = 0; i < this.gameEvents.Count; ++i)
            {
                if (!this.gameEvents[i].Equals(other.gameEvents[i]))
                {
                    return false;
                }
            }

            bool endWaveCheck = this.currentCharacterWave == other.currentCharacterWave &&
                this.levelPositionOffset == other.levelPositionOffset &&
                this.levelPositionGoal == other.levelPositionGoal &&
                this.levelInitialPosition == other.levelInitialPosition &&
                this.waveTimeGoal == other.waveTimeGoal &&
                this.waveTimeCurr == other.waveTimeCurr &&
                this.resetLevelOffset == other.resetLevelOffset &&
                this.movingToNextWave == other.movingToNextWave &&
                this.fullWaveDead == other.fullWaveDead &&
                this.suddenDeath == other.suddenDeath &&
                this.refUnit.Equals(other.refUnit);
            if (!endWaveCheck)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reachable only through CreateFromLoadout, which sets up the rest of the state.
        /// </summary>
        private GameState()
        {
            this.Logger = new GameStateLogger();
        }

        /// <summary>
        /// Deep copy. Players, units and pending removals are cloned, and events are rebuilt. The
        /// handler and spawnProjectiles are not copied, so the clone starts with no handler and an
        /// empty projectile list.
        /// </summary>
        public GameState(GameState copy)
        {
            this.uuid = copy.uuid;
            this.time = copy.time;
            this.currentCharacterWave = copy.currentCharacterWave;
            this.levelPositionOffset = copy.levelPositionOffset;
            this.levelPositionGoal = copy.levelPositionGoal;
            this.levelInitialPosition = copy.levelInitialPosition;
            this.waveTimeGoal = copy.waveTimeGoal;
            this.waveTimeCurr = copy.waveTimeCurr;
            this.resetLevelOffset = copy.resetLevelOffset;
            this.movingToNextWave = copy.movingToNextWave;
            this.fullWaveDead = copy.fullWaveDead;
			this.suddenDeath = copy.suddenDeath;
            this.battleMode = copy.battleMode;
            this.version = copy.version;
            this.matchTime = copy.matchTime;
            this.lastRefUnitStartPosition = copy.lastRefUnitStartPosition;
            this.Logger = copy.Logger;

            for (int i = 0; i < copy.players.Length; ++i)
            {
                if (copy.players[i] != null)
                {
                    this.players[i] = new GamePlayer(copy.players[i]);
                }
            }

            foreach (var pair in copy.units)
            {
                GameUnit unit = pair.Value;
                if (unit != null)
                {
                    this.units.Add(unit.id, (GameUnit)unit.Clone());
                }
            }

            // Pending removals are separate clones, not the entries in the new units dictionary;
            // Simulate only reads their ids.
            for (int i = 0; i < copy.unitsToBeRemoved.Count; ++i)
			{
                if (copy.unitsToBeRemoved[i] != null)
				{
                    this.unitsToBeRemoved.Add((GameUnit)copy.unitsToBeRemoved[i].Clone());
                }
			}

            for (int i = 0; i < copy.gameEvents.Count; ++i)
            {
                if (copy.gameEvents[i] != null)
                {
                    this.gameEvents.Add(new GameAbility(copy.gameEvents[i]));
                }
            }
            introCutscene = copy.introCutscene;

            // refUnit and each player's EssentialUnit are remapped by id to the cloned units, so
            // they point into the new dictionary. copy.refUnit must be set, and refUnit becomes
            // null if its id is missing.
            this.units.TryGetValue(copy.refUnit.id, out this.refUnit);
            foreach (var player in this.players) if (player != null && player.EssentialUnit != null && this.units.ContainsKey(player.EssentialUnit.id)) player.EssentialUnit = this.units[player.EssentialUnit.id];
        }

        /// <summary>
        /// Only objects of exactly the same runtime type can be equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals(obj as GameState);
        }

        /// <summary>
        /// ARENA, DEFEND, SWARM and RUSH end on a timer; the other modes run until an essential
        /// side is beaten.
        /// </summary>
        public bool EnableTimer() {
            return battleMode == BattleMode.ARENA || BattleModeDefend() || BattleModeTimeSensitive();
        }

        /// <summary>
        /// SWARM is treated as a defend mode for timeouts, win checks and wave energy.
        /// </summary>
        public bool BattleModeDefend() {
            return battleMode == BattleMode.DEFEND || battleMode == BattleMode.SWARM;
        }

        public bool BattleModeTimeSensitive() {
            return battleMode == BattleMode.RUSH;
        }
        #endregion

        #region Summon
        /// <summary>
        /// Spawns the units or projectiles of a summon ability around its placement point. Deploy
        /// time applies in ARENA and to the player's summons; other enemy summons deploy at once.
        /// Projectile summons are created and fired immediately, because their stamp equals the
        /// current tick.
        /// </summary>
        public virtual void ProcessSummon(int team, GameUnit.AbilityInfo ability, int targetId = 0)
        {
            Fix64Vec2 spawnPos = new Fix64Vec2(ability.PlacementPosX, ability.PlacementPosY);

            GameUnitData unitData = GameUnitData.Get(ability.data.spawnUnitId, ability.data.level, ability.data.rarity);
            Fix64 spawnDelay = 0;
            if (battleMode == BattleMode.ARENA || team == GameConstants.PLAYER_TEAM) {
                spawnDelay = ability.data.spawnDeployTime;
            }

            if (GameAbilityData.SpawnBuilding(ability.data.attackType))
            {
                spawnPos.x = ability.PlacementPosX;
                spawnPos.y = ability.PlacementPosY;
            }
            else
            {
                // spawn out from the placement position
                Fix64Vec2 offsetDir = new Fix64Vec2(spawnPos.x - ability.PlacementPosX, spawnPos.y - ability.PlacementPosY);
                Fix64 currentLen = offsetDir.length();
                if (currentLen > 0)
                {
                    offsetDir.x = offsetDir.x / currentLen;
                    offsetDir.y = offsetDir.y / currentLen;
                    offsetDir *= unitData.bodyRadius;
                    spawnPos.x = ability.PlacementPosX + offsetDir.x;
                    spawnPos.y = ability.PlacementPosY + offsetDir.y;
                }
            }
            if (unitData != null && unitData.unitType == GameUnitData.UnitType.PROJECTILE)
            {
                if (ability.data.spawnsPerSalvo > 0)
                {
                    this.spawnProjectiles = SpawnProjectile(ability, null, team);
                }
                this.FireProjectile(this.spawnProjectiles, null);
            }
            else
            {
				Fix64 borgAngle = 0;
				Fix64 borgScale = 2.5;
				Fix64 borgCenter = ability.data.spawnsPerSalvo / 2;
				Fix64 borgBodySize = GameUnitData.Get(ability.data.spawnUnitId, 1, Rarity.BASIC).bodyRadius;
				if(borgBodySize == 0) {
                    borgBodySize = ability.data.aoeRadius;
                }
                Fix64 spawnCenterX = 0;
                Fix64 spawnCenterY = 0;
                // Each unit's intro is delayed by its index times SPAWN_INTRO_TIME_VARIANCE, so a
                // salvo appears one unit after another. Outside ARENA, enemy summons take the
                // loadout's enemy level instead of the ability's.
                for (int i = 0; i < ability.data.spawnsPerSalvo; ++i)
                {
                    // NEW SUMMONED UNIT
                    int spawnLevel = ability.data.level;
                    if (team == GameConstants.ENEMY_TEAM && GameManager_Local.Instance.GetCurrentGameState().ArenaMode() == false)
                    {
                        // spawn the same level as the player for non leveled modes
                        spawnLevel = GameManager_Local.Instance.currentLoadout.EnemyCharacterLevel;
                    }

                    Fix64Vec2 offset = Fix64Vec2.Zero;
                    this.SpawnShapeOffset(i, ability.data.spawnsPerSalvo, ability.data.spawnShape, GameUnitData.Get(ability.data.spawnUnitId, 1, Rarity.BASIC).bodyRadius, out offset);

                    GameUnit unit = this.SpawnUnit(ability.data.spawnUnitId, team, -1, spawnPos.x + offset.x, spawnPos.y + offset.y, i * GameConstants.SPAWN_INTRO_TIME_VARIANCE, level: spawnLevel, rarity: ability.data.rarity, attack: ability.data.attackType);
                    unit.deployTime = spawnDelay;

                    // The deploy timer is shown at the average of the final positions, after any
                    // clamping and pushing done by SpawnUnit.
                    spawnCenterX += unit.position.x; spawnCenterY += unit.position.y;
                }

                GameManager_Local.Instance.ShowDeployTimer(spawnDelay + GameConstants.SPAWN_INTRO_TIME, spawnCenterX / ability.data.spawnsPerSalvo, spawnCenterY / ability.data.spawnsPerSalvo, ability.data.spawnUnitId);
			}
		}
        /// <summary>
        /// Offsets one member of a group from the group's centre, spaced 3 body radii apart. Groups
        /// of fewer than 2 get no offset. half is the count divided by 2, rounded down. COLUMN
        /// spreads along x and ROW along y at (index - half) spacings. With 5 spawns that gives -2
        /// to +2, and with 4 it gives -2 to +1.
        /// </summary>
        public void SpawnShapeOffset(Fix64 spawnIndex, Fix64 totalSpawns, GameAbilityData.SpawnShape spawnshape, Fix64 bodyRadius, out Fix64Vec2 offset)
        {
            offset = Fix64Vec2.Zero;
            if (totalSpawns >= 2)
            {
                Fix64 mult = 3 * bodyRadius;
                Fix64 half = (Fix64)(int)(totalSpawns / 2);
                switch (spawnshape)
                {
                    // Evenly spaced around a ring whose radius is the spacing divided by the step
                    // angle, truncated to whole units. With 4 spawns and radius 10 the step is
                    // about 1.571 rad and the ring about 19, so index 0 lands at (19, 0).
                    case GameAbilityData.SpawnShape.CIRCLE:
                        Fix64 angle = (Fix64)(2 * Math.PI) / totalSpawns;
                        double rads = (double)(angle * spawnIndex);
                        offset.x = (Fix64)(int)((mult / angle) * (Fix64)Math.Cos(rads));
                        offset.y = (Fix64)(int)((mult / angle) * (Fix64)Math.Sin(rads));
                        break;
                    case GameAbilityData.SpawnShape.COLUMN:
                        offset.x = (spawnIndex - half) * mult;
                        break;
                    // half / 2 is a fixed-point division, not an integer one. With 8 spawns half
                    // is 4: indexes 0, 1 and 3 go along x at -2, -1 and +1 spacings, index 2 sits
                    // at the centre, and indexes 4, 5 and 7 go along y around 6. Index 6 keeps the
                    // zero offset.
                    case GameAbilityData.SpawnShape.CROSS:
                        if (spawnIndex < half / 2 || (spawnIndex > half / 2 && spawnIndex < half))
                        {
                            offset.x = (spawnIndex - half / 2) * mult;
                            offset.y = 0;
                        }
                        else if (spawnIndex == half / 2)
                        {
                            offset.x = 0;
                            offset.y = 0;
						}
                        else if (spawnIndex != 3 * half / 2)
                        {
                            offset.x = 0;
                            offset.y = (spawnIndex - 3 * half / 2) * mult;
                        }
                        break;
                    case GameAbilityData.SpawnShape.ROW:
                        offset.y = (spawnIndex - half) * mult;
                        break;
                    // Uses the same index split as CROSS, but members off the centre move along
                    // both axes at once, which gives diagonal placements.
                    case GameAbilityData.SpawnShape.X_SHAPE:
                        if (spawnIndex < half / 2 || (spawnIndex > half / 2 && spawnIndex < half))
                        {
                            offset.x = (spawnIndex - half / 2) * mult;
                            offset.y = (spawnIndex - 3 * half / 2) * mult;
                        }
                        else if (spawnIndex == half / 2)
                        {
                            offset.x = 0;
                            offset.y = 0;
						}
                        else if (spawnIndex != 3 * half / 2)
                        {
                            offset.x = (spawnIndex - half / 2) * mult;
                            offset.y = (spawnIndex - 3 * half / 2) * mult;
                        }
                        break;
                    //line
                    default:
                        // Index 0 stays at the centre. The others sit on a small ring at one tenth
                        // of the CIRCLE radius, stepping 2π/(count - 1), which is always defined
                        // because count is at least 2 here.
                        if (spawnIndex > 0)
                        {
                            Fix64 cicAngle = (Fix64)(2 * Math.PI) / (totalSpawns - 1);
                            double radsS = (double)(cicAngle * spawnIndex);
                            offset.x = (Fix64)(int)(0.1 * (mult / cicAngle) * (Fix64)Math.Cos(radsS));
                            offset.y = (Fix64)(int)(0.1 * (mult / cicAngle) * (Fix64)Math.Sin(radsS));
                        }
                        break;
                }
            }
        }
        #endregion
    }
}
