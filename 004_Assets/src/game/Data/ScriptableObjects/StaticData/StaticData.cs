/*
 * Declares StaticData2, a singleton asset at a fixed path that exposes keyed lists of abilities,
 * units, characters, mission chains and leader bonuses. It also declares the generic
 * StaticDataList, which stores items by integer ID in a dictionary mapped to JSON as "data".
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DalleNia.State;
using DalleNia.Shared;
using Newtonsoft.Json;
using Random = UnityEngine.Random;

namespace DalleNia {
	public class StaticData2 : SingletonScriptableObjectWithPath<StaticData2>, IScriptablePath {

		public string ScriptableObjectPath => "Assets/StaticData/StaticData2.asset";

		public StaticDataList<GameAbilityData, ViewAbilityData> abilities { get; private set; }
		public StaticDataList<GameUnitData, ViewUnitData> units { get; private set; }
		public StaticDataList<CharacterData, ViewCharacterData> characters { get; private set; }
		public StaticDataList<MissionChainData, ViewMissionChainData> missions { get; private set; }
		public StaticDataList<GameLeaderBonusData, ViewLeaderBonusData> leaderBonuses { get; private set; }
		public int maxJobs { get; private set; }

	}

	public class StaticDataList<GAME_T, VIEW_T> where GAME_T : IGameData {
		public StaticDataList() {
			data = new Dictionary<int, StaticDataItem<GAME_T, VIEW_T>>();
		}

		[JsonProperty("data")]
		public Dictionary<int, StaticDataItem<GAME_T, VIEW_T>> data { get; set; }

		/// <summary>
		/// Returns null instead of throwing when the ID is not present.
		/// </summary>
		public StaticDataItem<GAME_T, VIEW_T> this[int id] {
			get {
				if (data.ContainsKey(id))
					return data[id];
				else
					return null;
			}
		}

		/// <summary>
		/// Projects each item to its game half. The array follows the dictionary's enumeration
		/// order, which is not guaranteed to be ID order.
		/// </summary>
		public GAME_T[] getGameDataList() {
			var values = data.Values;
			return values.Select(x => x.gameData).ToArray();
		}
	}
}
