/*
 * Leader bonus templates held in a static registry keyed by ID. Load replaces the whole registry
 * and Add inserts one entry. Get returns a clone of a template with its level set, so callers can
 * change the level without touching the stored template. A template holds permanent fixed-point
 * modifiers, card cost modifiers for three card kinds, and a targeted species.
 */
using System;
using System.Collections.Generic;
using FullInspector;
using Newtonsoft.Json;
using DalleNia.Shared;
using FixMath.NET;
using UnityEngine;

namespace DalleNia.State
{
	[Serializable]
	public class GameLeaderBonusData : IGameData, ICloneable
	{
		private static Dictionary<int, GameLeaderBonusData> leaderBonusData = new Dictionary<int, GameLeaderBonusData>();
		public int level = 1; //non-zero default

		public int ID
		{
			get;
			set;
		}

		public enum LeaderBonusModifiers
		{
			DAMAGE_MOD,
			RANGE_MOD,
			SUPER_METER_MOD,
			SUPER_DAMAGE_MOD
		};
		public Dictionary<LeaderBonusModifiers, Fix64> permLeaderBonusMods = new Dictionary<LeaderBonusModifiers, Fix64>();
		public int heroCardCostMod = 0;
		public int sidekickCardCostMod = 0;
		public int strikeCardCostMod = 0;
		public GameUnitData.UnitSpecies targetedSpecies;

		public GameLeaderBonusData()
		{
		}

		/// <summary>
		/// The modifier dictionary is assigned by reference, so a clone and its source share one
		/// dictionary, and a change through either is seen by both.
		/// </summary>
		public GameLeaderBonusData(GameLeaderBonusData copy)
		{
			this.ID = copy.ID;
			this.level = copy.level;
			this.heroCardCostMod = copy.heroCardCostMod;
			this.sidekickCardCostMod = copy.sidekickCardCostMod;
			this.strikeCardCostMod = copy.strikeCardCostMod;
			this.permLeaderBonusMods = copy.permLeaderBonusMods;
			this.targetedSpecies = copy.targetedSpecies;
		}

		public virtual object Clone()
		{
			return new GameLeaderBonusData(this);
		}

		/// <summary>
		/// The modifier dictionaries are compared by reference, so two objects are equal only when
		/// they share the same dictionary instance.
		/// </summary>
		public bool Equals(GameLeaderBonusData other)
		{
			bool isEqual = ((this.ID == other.ID)
				&& (this.level == other.level)
				&& (this.heroCardCostMod == other.heroCardCostMod)
				&& (this.sidekickCardCostMod == other.sidekickCardCostMod)
				&& (this.strikeCardCostMod == other.strikeCardCostMod)
				&& (this.permLeaderBonusMods == other.permLeaderBonusMods)
				&& (this.targetedSpecies == other.targetedSpecies));
			return isEqual;

		}

		public void SetLevel(int level)
		{
			this.level = level;
		}

		/// <summary>
		/// Clears the registry first. A duplicate ID in data makes Dictionary.Add throw and leaves
		/// the registry partly filled.
		/// </summary>
		public static void Load(GameLeaderBonusData[] data)
		{
			leaderBonusData.Clear();

			foreach (GameLeaderBonusData iter in data)
			{
				leaderBonusData.Add(iter.ID, iter);
			}
		}

		public static void Add(GameLeaderBonusData data)
		{
			leaderBonusData.Add(data.ID, data);
		}

		/// <summary>
		/// Returns null for an unknown ID. Otherwise it returns a fresh clone whose level is set to
		/// the requested value, which is 1 by default.
		/// </summary>
		public static GameLeaderBonusData Get(int leaderBonusDataId, int level = 1)
		{
			if (leaderBonusData.ContainsKey(leaderBonusDataId))
			{
				GameLeaderBonusData leaderBonusData = (GameLeaderBonusData)GameLeaderBonusData.leaderBonusData[leaderBonusDataId].Clone();
				leaderBonusData.SetLevel(level);

				return leaderBonusData;
			}

			return null;
		}

		/// <summary>
		/// True once at least one template is registered.
		/// </summary>
		public static bool loaded()
		{
			return GameLeaderBonusData.leaderBonusData.Count > 0;
		}
	}
}
