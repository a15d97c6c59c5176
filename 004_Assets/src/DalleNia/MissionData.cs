/*
 * Describes a mission's setup: its battle mode, crate override, character levels for each side,
 * player and opponent teams, neutral units keyed by int, and per-element status strengths that
 * default to 1. The copy constructor passes each side to Team's copy constructor and copies the
 * levels and strengths as values.
 */
using FixMath.NET;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using DalleNia.State;
using System.Collections.Generic;
using static DalleNia.State.GameState;

namespace DalleNia.Shared
{
    public class MissionData : IGameData
    {
        public GameState.BattleMode battleMode;
        public CrateStatic crateOverride;
        public int EnemyCharacterLevel = 1;
        public int AllyCharacterLevel = 1;

		/// <summary>
		/// Odin draws this field under its own Player tab, and the Enemy tab below holds the
		/// opponent; both teams start as Team(1, 0).
		/// </summary>
		[ShowInInspector, TabGroup ("Player"), HideReferenceObjectPicker]
		public Team player = new Team(1, 0);

		[ShowInInspector, TabGroup ("Enemy"), HideReferenceObjectPicker]
		public Team opponent = new Team(1, 0);

		[JsonProperty("id")]
		public int ID { get; set; }

        /// <summary>
        /// The copy constructor assigns this same dictionary instance to the copy, so adding or
        /// removing units through either mission shows in both.
        /// </summary>
        public Dictionary<int, UnitName> neutralUnits = new Dictionary<int, UnitName>();

        public float iceStatusStrength = 1;
        public float fireStatusStrength = 1;
        public float electricStatusStrength = 1;
        public float poisonStatusStrength = 1;

        public MissionData(MissionData copy)
        {
            crateOverride = copy.crateOverride;
            battleMode = copy.battleMode;
            AllyCharacterLevel = copy.AllyCharacterLevel;
            EnemyCharacterLevel = copy.EnemyCharacterLevel;
            electricStatusStrength = copy.electricStatusStrength;
            poisonStatusStrength = copy.poisonStatusStrength;
            fireStatusStrength = copy.fireStatusStrength;
            iceStatusStrength = copy.iceStatusStrength;
            neutralUnits = copy.neutralUnits;
            opponent = new Team(copy.opponent);
            player = new Team(copy.player);
        }

        public MissionData()
        {
        }
    }
}
