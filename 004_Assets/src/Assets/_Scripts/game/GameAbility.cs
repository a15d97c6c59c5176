/*
 * Records one ability cast as plain serializable values so it can be replayed against a GameState
 * later. Apply looks up the ability's data, picks a caster unit from the state when the ability is
 * a character attack, charges the team's energy and hands the cast to GameState.ApplyAbility.
 * Equality and hashing cover time, team, ability id, target position and level, leaving out rarity
 * and defenderId.
 */
using FixMath.NET;
using Newtonsoft.Json;
using System;
using DalleNia.Shared;
using UnityEngine;

// Data required to re-create a cast of an ability (if targeted, the positions must be saved incase the target unit moves or goes away)

namespace DalleNia.State
{
    [Serializable]
    public class GameAbility : IEquatable<GameAbility>
    {
        public int time;
        public int team;
        public int abilityId;
        public int level;
        public Rarity rarity;
        public Fix64 targetX;
        public Fix64 targetY;
        public int defenderId;

        public GameAbility()
        {
        }

        public GameAbility(GameUnit.AbilityInfo ability, int time, int team)
        {
            this.time = time;
            this.team = team;
            this.abilityId = ability.AbilityId;
            this.targetX = ability.PlacementPosX;
            this.targetY = ability.PlacementPosY;
            this.level = ability.Level;
            // Rarity is read from the ability's data rather than from the info itself.
            this.rarity = ability.data.rarity;
            this.defenderId = ability.DefenderId;
        }

        public GameAbility(GameAbility copy)
        {
            this.time = copy.time;
            this.team = copy.team;
            this.abilityId = copy.abilityId;
            this.targetX = copy.targetX;
            this.targetY = copy.targetY;
            this.level = copy.level;
            this.rarity = copy.rarity;
            this.defenderId = copy.defenderId;
        }

        public virtual void Apply(GameState gameState)
        {
            GameAbilityData data = GameAbilityData.Get(abilityId, level, rarity);

            GameUnit attacker = null;
            // The first unit of the casting team whose unit data id matches the ability's unitId
            // becomes the attacker; if the attack type is not a character attack the test fails
            // for every unit and attacker stays null.
            foreach (var unit in gameState.units.Values)
            {
                if (unit.team == team && unit.unitData.ID == data.unitId && GameAbilityData.CharacterAttack(data.attackType))
                {
                    attacker = unit;
                    break;
                }
            }

            // Energy is charged before the cast is applied, on both branches below.
            gameState.players[team].energy -= data.Energy(team);

            if (attacker != null)
            {
                gameState.ApplyAbility(attacker, this);
            }
            else
            {
                gameState.ApplyAbility(this);
            }
        }

        public bool Equals(GameAbility other)
        {
            return time == other.time && team == other.team && abilityId == other.abilityId && targetX == other.targetX && targetY == other.targetY && level == other.level;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals(obj as GameAbility);
        }

        public override int GetHashCode()
        {
            int hash = 71;

            // Each step computes hash*14 + field with wrapping int arithmetic; starting at 71 with
            // time 0, the first step gives 994.
            hash = hash + (hash * 13 + time);
            hash = hash + (hash * 13 + team);
            hash = hash + (hash * 13 + abilityId);
            // The explicit Fix64-to-long cast keeps only the whole part, so targets that differ
            // only in their fraction hash alike.
            hash = hash + (hash * 13 + (int)(long)targetX);
            hash = hash + (hash * 13 + (int)(long)targetY);
            hash = hash + (hash * 13 + level);
            return hash.GetHashCode();
        }
    }
}
