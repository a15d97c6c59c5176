/*
 * Holds tunable match, energy, spawn and unit-speed constants in a ScriptableObject edited in the
 * inspector. Two context-menu commands write those values to files beside the server data, one
 * through XmlSerializer and one through JsonUtility.
 */
using FixMath.NET;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using System.IO;
using Sirenix.OdinInspector;

namespace DalleNia.Shared {
	[XmlRootAttribute("GameConstants"), HideMonoScript]
	public class GameConstantsData : ScriptableObject {
		[Title("Num Characters", "Max characters there are in each wave")]
		public int NUM_CHAR_MAX_PER_WAVE = 6;
		[Space(10)] public int NUM_PLAYERS = 2;

		[Title("Level Width (Meters)")] public Fix64 LEVEL_WIDTH = (Fix64)25;
		[Title("Level Height (Meters)")] public Fix64 LEVEL_HEIGHT = (Fix64)50;

		[Title("Match Time (Seconds)")] public int MATCH_TIME = 180;
		[Title("Match Overtime (Seconds)")] public int MATCH_OVERTIME = 60;
		[Title("Rush Match Time (Seconds)")] public int RUSH_MATCH_TIME = 300;

		[Space(10)] public int MAX_ENERGY = 10;
		[Space(10)] public int STARTING_ENERGY = 5;
		public int NUM_HP_SEGMENTS = 3;
		[Title("Energy Refill Time (Seconds)")] public int ENERGY_REFILL_TIME = 2;
		/// <summary>
		/// This is in seconds per logic step, so at 0.1 there are ten steps each second.
		/// </summary>
		[Title("Logic Tick Delay (Seconds)")] public Fix64 LOGIC_TICK_DELAY_SECONDS = (Fix64)0.1;

		[Title("Max Animations Per Attack")] public int MAX_ANIMATIONS_PER_ATTACK = 4;
		[Title("Dropzone Offset")] public Fix64 DROPZONE_OFFSET = (Fix64)5;

		[Title("Show Debug")] public bool SHOW_DEBUG = true;
		[Title("Hand Size", "How many mods abilities a player can hold in their hand at one time during a battle")] public int HAND_SIZE = 4;

		[Title("Spawn Start Y (Meters)")] public Fix64 SPAWN_START_Y = (Fix64)4.7;
		[Title("Spawn Start X (Meters)")] public Fix64 SPAWN_START_X = (Fix64)4.5;
		[Title("Spawn Spacing X (Meters)")] public Fix64 SPAWN_SPACING_X = (Fix64)8;
		/// <summary>
		/// XmlSerializer cannot serialize a Dictionary, so XmlIgnore keeps it out of the XML
		/// export. Unity's serializer skips dictionaries as well, so these values come from this
		/// initializer and are only displayed through Odin's ShowInInspector.
		/// </summary>
		[ShowInInspector, Title("Unit Speeds"), XmlIgnore] public Dictionary<UnitSpeed, Fix64> unitSpeeds = new Dictionary<UnitSpeed, Fix64>() {
			{ UnitSpeed.STATIC, Fix64.Zero },
			{ UnitSpeed.SLOW, (Fix64)2 },
			{ UnitSpeed.MEDIUM, (Fix64)3 },
			{ UnitSpeed.FAST, (Fix64)4 },
			{ UnitSpeed.VERY_FAST, (Fix64)5 },
			{ UnitSpeed.PROJECTILE_FAST, (Fix64)20 },
			{ UnitSpeed.MISSILE_FAST, (Fix64)35 },
			{ UnitSpeed.CUTSCENE_SPEED, (Fix64)45 },
			{ UnitSpeed.LIGHT_SPEED, (Fix64)60 },
			{ UnitSpeed.LUDICROUS_SPEED, (Fix64)90 }
		};

		/// <summary>
		/// The path has no extension, and each export appends .xml or .json to it. Relative paths
		/// resolve against the process working directory. Because the field is private and has no
		/// SerializeField, it is left out of both exports.
		/// </summary>
		[ShowInInspector]
		private string serverDataPath = "../../server/data/gameConstants";

		[ContextMenu("Export to Server Data XML")]
		public void exportToXml() {
			XmlSerializer s = new XmlSerializer(typeof(GameConstantsData));

			// FileMode.Create replaces any file that already exists at this path.
			using (var fs = new FileStream(serverDataPath + ".xml", FileMode.Create)) {
				s.Serialize(fs, this);
			}
		}

		[ContextMenu("Export to Server Data JSON")]
		public void exportToJson() {
			// JsonUtility writes only the fields Unity can serialize, so the unit-speed dictionary
			// is not included.
			string jsonString = JsonUtility.ToJson(this);
			using (var fs = new FileStream(serverDataPath + ".json", FileMode.Create)) {
				using (var writer = new StreamWriter(fs)) {
					writer.WriteLine(jsonString);
					writer.Close();
				}
			}
		}
	}
}
