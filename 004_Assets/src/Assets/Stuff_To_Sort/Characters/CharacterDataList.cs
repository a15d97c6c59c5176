/*
 * Asset list of character data whose indexer returns the first character with the given ID, or
 * null when none matches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FullInspector;
using Newtonsoft.Json;
using DalleNia.Shared;

namespace DalleNia
{
	public class CharacterDataList : BaseScriptableObject
	{
		public List<CharacterData> characters { get; private set; }

		public CharacterData this[int id]
		{
			get { return characters.FirstOrDefault(x => x.ID == id); }
		}
	}
}
