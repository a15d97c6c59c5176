/*
 * Holds match setup and per-team runtime state. Loadout describes a fixed match between two
 * players: both teams, character levels, neutral units keyed by int, and the battle mode, and its
 * copy constructor duplicates the teams through Team's own copy constructor. GamePlayer carries
 * one team's energy, spawn band and leader settings; UpdateSpawnZone recomputes the band from an
 * offset, and Equals compares a subset of the fields.
 */
using System;
using System.Collections.Generic;
using FixMath.NET;
using UnityEngine;
using Common;
using Newtonsoft.Json;
using DalleNia.Shared;

namespace DalleNia.State
{
	/// <summary>
	/// Loadout for a fixed state match between two players
	/// </summary>
	[System.Serializable]
	public class Loadout
	{
		public Team player = new Team(1, 0, AbilityId.NONE);
		public Team opponent = new Team(1, 0, AbilityId.NONE);
		[HideInInspector] public int MissionID;                     // So we can send back to the server which mission was completed
		public int EnemyCharacterLevel;
		public int AllyCharacterLevel;
		public Dictionary<int, UnitName> neutralUnits = new Dictionary<int, UnitName>();
		public GameState.BattleMode battleMode;

        public Loadout()
        {
        }
        
		public Loadout(Loadout copy)
		{
			this.MissionID = copy.MissionID;
			this.EnemyCharacterLevel = copy.EnemyCharacterLevel;
            this.AllyCharacterLevel = copy.AllyCharacterLevel;
            this.battleMode = copy.battleMode;

			this.player = new Team(copy.player);
			this.opponent = new Team(copy.opponent);
			// The dictionary is assigned, not cloned, so the copy and the source share one neutral
			// unit map and changes through either show in both.
			this.neutralUnits = copy.neutralUnits;
		}
	}

    [Serializable]
    public class GamePlayer : IEquatable<GamePlayer>
    {
        public int team;
        public float energy;
        public int level = 1;
        public Fix64 energyRefillTime;
        public Fix64 maxSpawnY;
        public Fix64 minSpawnY;
        public int energyPoolAdditionalSize = 0;
        public GameUnit EssentialUnit { get; set; }
        public AbilityId onDeathOverride = AbilityId.NONE;
        public float energyGenMod = 0;
        public LeaderBonusId leaderBonusId;
        public AbilityId captainAbilityId;
        public GameLeaderBonusData leaderBonusData = null;
        public bool startHidden = false;

        public GamePlayer() { }

        /// <summary>
        /// EssentialUnit and leaderBonusData are assigned rather than cloned, so the copy refers to
        /// the same unit and bonus data as the source.
        /// </summary>
        public GamePlayer(GamePlayer copy)
        {
            this.team = copy.team;
            this.level = copy.level;
            this.energy = copy.energy;
            this.energyRefillTime = copy.energyRefillTime;
            this.maxSpawnY = copy.maxSpawnY;
            this.minSpawnY = copy.minSpawnY;
            this.energyPoolAdditionalSize = copy.energyPoolAdditionalSize;
            this.onDeathOverride = copy.onDeathOverride;
            this.energyGenMod = copy.energyGenMod;
            this.leaderBonusId = copy.leaderBonusId;
            this.captainAbilityId = copy.captainAbilityId;
            this.leaderBonusData = copy.leaderBonusData;
            this.EssentialUnit = copy.EssentialUnit;
            this.startHidden = copy.startHidden;
        }

        /// <summary>
        /// Team 0 spawns in the half-level band ending at offset and any other team in the band
        /// starting at it; for a level height of 20 and offset 10, team 0 gets 0 to 10 and team 1
        /// gets 10 to 20.
        /// </summary>
        public void UpdateSpawnZone(Fix64 offset)
        {
            if (team == 0)
            {
                maxSpawnY = offset;
                minSpawnY = maxSpawnY - GameConstants.LEVEL_HEIGHT * (Fix64)0.5;
            }
            else
            {
                minSpawnY = offset;
                maxSpawnY = minSpawnY + GameConstants.LEVEL_HEIGHT * (Fix64)0.5;
            }
        }

        public bool Equals(GamePlayer other)
        {
            if (other == null)
            {
                return false;
            }

            // Only team, energy, refill time, level and the essential unit decide equality; spawn
            // bounds, energy pool size, modifiers and leader settings are ignored. The essential
            // unit is compared only when this player has one.
            if (team != other.team ||
                energy != other.energy ||         // Note that this isn't a round in case we have forrounded some calcualtion (e.g. ene rgy = 84.99998 vs 85.0001)
                energyRefillTime != other.energyRefillTime ||
                level != other.level ||
                (EssentialUnit != null && (EssentialUnit == null || !EssentialUnit.Equals(other.EssentialUnit))))
            {
                return false;
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals(obj as GamePlayer);
        }

    }
}
