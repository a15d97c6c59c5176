/*
 * ScriptableObject asset of static ability definitions, with lookup by game-data ID and a flat
 * array of each entry's game data in list order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using DalleNia.Shared;

namespace DalleNia.State
{
	public class AbilityDataList : ScriptableObject
	{
		[JsonProperty("abilities")]
		public List<AbilityStatic> abilities;


		[ContextMenu("Import from ModStatic")]
		public void importFromModStatic()
		{
			
		}

		public void SortAbilites()
		{
		}
		/// <summary>
		/// Linear scan that returns the first match, so a duplicate ID hides later entries; returns
		/// null when none match.
		/// </summary>
		public AbilityStatic Get(int abilityId)
		{
			for (int i = 0; i < abilities.Count; i++)
			{
				if (abilities[i].gameData.ID == abilityId)
					return abilities[i];
			}

			return null;
		}

		public GameAbilityData[] GetAbilityDataList()
		{
			GameAbilityData[] abilityData = new GameAbilityData[abilities.Count];
			for (int i = 0; i < abilities.Count; i++)
				abilityData[i] = abilities[i].gameData;
			return abilityData;
		}
	}
}
