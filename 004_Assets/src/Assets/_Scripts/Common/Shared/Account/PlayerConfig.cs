/*
 * Holds one player's saved account state (characters, snap-on cards, currencies, teams, story,
 * event and arena progress, achievements, daily missions and deals) together with the rules that
 * change it. Each stored collection appears twice: as a JSON property for Newtonsoft
 * serialization, and as a private string property under a Column attribute whose getter and setter
 * convert that same object to and from JSON text. Methods such as MissionCompleted, UpdateEvents
 * and SetArenaMissionComplete queue commands through AccountManager.CommandQueue. Methods that
 * take a GameContext and a command time apply outcomes, and they seed System.Random from that
 * time, so the same time always gives the same rolls. Generated rewards go through AddReward,
 * which routes each one into characters, snap-ons, currencies or XP and advances achievements.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using DalleNia.State;
using System;
using System.Linq;
using Database;
using UnityCommon.Singleton;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using DalleNia.Server;
using Newtonsoft.Json.Linq;
using RSG;
using cInput = UnityEngine.Input;
using Stores;
using DalleNia.Tutorial;
using Sirenix.Utilities;
using DalleNia.Events;
using RentaLia.Client.Networking;


namespace DalleNia.Shared
{
	[Serializable]
	[Table("player_core_data")]
	public class PlayerConfig
	{
		/// <summary>
		/// Newtonsoft picks this public parameterless constructor when deserializing, so every
		/// collection starts non-null and the name starts as "UNKNOWN" until the JSON overwrites
		/// it.
		/// </summary>
		public PlayerConfig() : this("UNKNOWN") {}

		#region Local Only Members
		public bool IsDirty { get; set; }

		[JsonPropertyAttribute("playerID")]
		public string playerID { get; set; }

		public int ClientLevel { get; set; }

		/// <summary>
		/// AddReward's fallback branch raises this together with AddXP, but nothing here lowers it
		/// on a level up, so it keeps a running total of reward XP rather than progress within the
		/// current level.
		/// </summary>
		public int ClientXP { get; set; }

		public int LastArenaScore { get; set; }

		public int LastBestArenaScore { get; set; }

		/// <summary>
		/// Position in arenaMissions used by nearly every arena method. HasActiveArenaSession
		/// assigns a mission's ID here, so it treats an arena mission's ID as its list position.
		/// </summary>
		public int ArenaMissionIndex { get; set; }

		/// <summary>
		/// Raised by SetArenaMissionComplete whenever CurrentArenaScore passes it.
		/// ResetArenaMissions leaves it unchanged while zeroing the current and last scores.
		/// </summary>
		public int BestArenaScore { get; set; }

		public int CurrentArenaScore { get; set; }

		public int TotalArenaWins { get; set; }

		/// <summary>
		/// Refreshed by UpdateEvents from the schedule of the ARENA event mission chain.
		/// </summary>
		public MissionScheduleInstance ArenaSchedule { get; set; }

		[JsonPropertyAttribute("selected_avatar_border")]
		public int selectedAvatarBorder { get; protected set; }

		[JsonPropertyAttribute("avatar_id")]
		public UnitName avatarId { get; protected set; } = UnitName.DEREK_A1;

		/// <summary>
		/// Selects which per-difficulty entry HasMissionCompleted reads and which enemy level bonus
		/// MissionDifficultyMod adds.
		/// </summary>
		public GameConstants.DifficultySetting CurrentDifficulty { get; set; }

		[JsonIgnore]
		public Dictionary<RewardType, int> lockedCrateRewards { get; protected set; }

		/// <summary>
		/// Holds the rewards of the most recent crate. GenerateRewards empties it through
		/// ClearRewards, AddReward with crateReward set merges into it, and AddReward without it
		/// clears it.
		/// </summary>
		[JsonPropertyAttribute("rewards")]
		public Dictionary<int, RewardAmount> rewards { get; protected set; } = new Dictionary<int, RewardAmount>();

		/// <summary>
		/// A public field with no attribute, so Newtonsoft serializes it under its field name.
		/// </summary>
		public MailBox mailbox = new MailBox();

		[JsonPropertyAttribute("name"), Column("name")]
		public string name { get; protected set; }

		[JsonPropertyAttribute("level"), Column("level")]
		public int level { get; protected set; }

		[JsonPropertyAttribute("experience"), Column("experience")]
		public int experience { get; protected set; }

		/// <summary>
		/// An alias over experience, which holds XP toward the next level and not lifetime XP,
		/// because AddXP subtracts each level's requirement.
		/// </summary>
		public int XP { get { return experience; } set {experience = value;} }

		[JsonPropertyAttribute("clan")]
		public PlayerClan clan
		{
			get;
			protected set;
		}

		/// <summary>
		/// Column-mapped mirror of clan. Reading it serializes the current object to JSON text, and
		/// writing it replaces clan with a newly deserialized object, so a storage layer sees one
		/// text column per collection. The string properties below follow the same pattern.
		/// </summary>
		[Column("clan")]
		private string clansString
		{
			get { return JsonConvert.SerializeObject(clan); }
			set { clan = JsonConvert.DeserializeObject<PlayerClan>(value); }
		}

		[JsonPropertyAttribute("snap_ons")]
		public Dictionary<int, SnapOn> snapOns
		{
			get;
			protected set;
		}

		[Column("snap_ons")]
		private string snapOnsString
		{
			get { return JsonConvert.SerializeObject(snapOns); }
			set { snapOns = JsonConvert.DeserializeObject<Dictionary<int, SnapOn>>(value); }
		}

		[JsonPropertyAttribute("characters")]
		public Dictionary<UnitName, Character> Characters
		{
			get;
			protected set;
		}

		[Column("characters")]
		private string charactersString
		{
			get { return JsonConvert.SerializeObject(Characters); }
			set { Characters = JsonConvert.DeserializeObject<Dictionary<UnitName, Character>>(value); }
		}

		[JsonPropertyAttribute("achievements")]
		public Dictionary<int, Achievement> Achievements
		{
			get;
			protected set;
		}

		[Column("achievements")]
		private string achievementsString
		{
			get { return JsonConvert.SerializeObject(Achievements); }
			set { Achievements = JsonConvert.DeserializeObject<Dictionary<int, Achievement>>(value); }
		}

		[Column("teams")]
		private string teamsString
		{
			get { return JsonConvert.SerializeObject(teams); }
			set { teams = JsonConvert.DeserializeObject<Dictionary<GameConstants.PLAYER_TEAM_LOADOUTS, List<UnitName>>>(value); }
		}

		[JsonPropertyAttribute("teams")]
		public Dictionary<GameConstants.PLAYER_TEAM_LOADOUTS, List<UnitName>> teams
		{
			get;
			protected set;
		}

		[Column("currencies")]
		private string currenciesString
		{
			get { return JsonConvert.SerializeObject(currencies); }
			set { currencies = JsonConvert.DeserializeObject<Dictionary<Currency, long>>(value); }
		}

		[JsonPropertyAttribute("currencies")]
		public Dictionary<Currency, long> currencies
		{
			get;
			protected set;
		}

		[JsonPropertyAttribute("current_locked_crate"), Column("current_locked_crate")]
		public int lockedCrateIndex
		{
			get;
			protected set;
		}

		[Column("last_mission_chain_completed")]
		private string lastCompletedMissionChainString
		{
			get { return JsonConvert.SerializeObject(lastCompletedMissionChain); }
			set { lastCompletedMissionChain = JsonConvert.DeserializeObject<Dictionary<GameConstants.DifficultySetting, int>>(value); }
		}

		/// <summary>
		/// Highest completed mission chain per difficulty. The constructor starts every entry at 0,
		/// which IsDifficultyUnlock and PreviousMissionChainDifficultyCompleted read as "no chain
		/// finished". It is private, and the JsonProperty attribute is what lets Newtonsoft include
		/// it.
		/// </summary>
		[JsonProperty("last_mission_chain_completed")]
		private Dictionary<GameConstants.DifficultySetting, int> lastCompletedMissionChain;

		[Column("last_mission_chain_unlocked")]
		private string lastMissionChainUnlockedString
		{
			get { return JsonConvert.SerializeObject(lastMissionChainUnlocked); }
			set { lastMissionChainUnlocked = JsonConvert.DeserializeObject<Dictionary<GameConstants.DifficultySetting, int>>(value); }
		}

		/// <summary>
		/// Read and written only through SetLastMissionChainUnlocked and
		/// GetLastMissionChainUnlocked.
		/// </summary>
		[JsonProperty("last_mission_chain_unlocked")]
		private Dictionary<GameConstants.DifficultySetting, int> lastMissionChainUnlocked;

		[Column("last_story_mission_completed")]
		private string lastCompletedStoryMissionString
		{
			get { return JsonConvert.SerializeObject(lastCompletedStoryMission); }
			set { lastCompletedStoryMission = JsonConvert.DeserializeObject<Dictionary<GameConstants.DifficultySetting, int>>(value); }
		}

		/// <summary>
		/// Highest completed story mission ID per difficulty, starting at -1 so that any real
		/// mission ID compares as newer in SetLastCompletedStoryMission.
		/// </summary>
		[JsonProperty("last_story_mission_completed")]
		private Dictionary<GameConstants.DifficultySetting, int> lastCompletedStoryMission;

		/// <summary>
		/// Each entry's opponentId indexes its opponents list, -1 meaning no opponent chosen yet. A
		/// result of -1 marks a mission that has not finished.
		/// </summary>
		[JsonPropertyAttribute("arena_missions")]
		public List<ArenaMissionData> arenaMissions { get; set; }

		[JsonPropertyAttribute("current_team_index"), Column("current_team_index")]
		public int CurrentTeamIndex { get; protected set; }

		[JsonPropertyAttribute("completed_tutorials")]
		public List<int> CompletedTutorials { get; protected set; }

		[Column("completed_tutorials")]
		private string completed_tutorialsString
		{
			get { return JsonConvert.SerializeObject(CompletedTutorials); }
			set { CompletedTutorials = JsonConvert.DeserializeObject<List<int>>(value); }
		}

		[Column("current_team")]
		private string current_teamString
		{
			get { return JsonConvert.SerializeObject(CurrentTeam); }
			set { CurrentTeam = JsonConvert.DeserializeObject<Team>(value); }
		}

		/// <summary>
		/// A public field replaced wholesale by SetupMission and ReloadPlayerTeam.
		/// LoadPlayerAbilities reads its Units to build CurrentMissionLoadout.
		/// </summary>
		[JsonProperty("current_team")]
		public Team CurrentTeam;

		/// <summary>
		/// Set by GenerateRewards to the type of the crate it rolled last.
		/// </summary>
		public CrateType crateType { get; set; }

		[JsonPropertyAttribute("daily_missions")]
		public List<DailyMission> dailyMissions { get; set; }

		[Column("daily_missions")]
		private string dailyMissionsString
		{
			get { return JsonConvert.SerializeObject(dailyMissions); }
			set { dailyMissions = JsonConvert.DeserializeObject<List<DailyMission>>(value); }
		}

		/// <summary>
		/// Compared in GetDailyMissions with the daily schedule's previous start. The constructor's
		/// default DateTime is earlier than any real start, so a fresh account regenerates on its
		/// first check.
		/// </summary>
		[JsonPropertyAttribute("last_created_daily_missions"), Column("last_created_daily_missions")]
		public DateTime lastCreatedDailyMissions { get; protected set; }

		/// <summary>
		/// Keyed by event ID. UpdateEvents adds entries for active schedules through commands, and
		/// RemoveInactiveEvents drops stale ones.
		/// </summary>
		[JsonPropertyAttribute("event_mission_info")]
		public Dictionary<int, EventInfoData> eventMissionInfo { get; protected set; }

		[Column("event_mission_info")]
		private string eventMissionInfoString
		{
			get { return JsonConvert.SerializeObject(eventMissionInfo); }
			set { eventMissionInfo = JsonConvert.DeserializeObject<Dictionary<int, EventInfoData>>(value); }
		}

		[JsonPropertyAttribute("daily_deals")]
		public DailyDealList dailyDeals { get; protected set; }

		[Column("daily_deals")]
		private string dailyDealString
		{
			get { return JsonConvert.SerializeObject(dailyDeals); }
			set { dailyDeals = JsonConvert.DeserializeObject<DailyDealList>(value); }
		}

		[JsonPropertyAttribute("subscription")]
		public SubscriptionToken subscription { get; protected set; }

		[Column("subscription")]
		private string subscriptionString
		{
			get { return JsonConvert.SerializeObject(subscription); }
			set { subscription = JsonConvert.DeserializeObject<SubscriptionToken>(value); }
		}

		[JsonPropertyAttribute("active_starter_packs")]
		public List<StarterPackData> activeStarterPacks { get; protected set; }

		[Column("active_starter_packs")]
		private string starterPackString
		{
			get { return JsonConvert.SerializeObject(activeStarterPacks); }
			set { activeStarterPacks = JsonConvert.DeserializeObject<List<StarterPackData>>(value); }
		}

		[JsonPropertyAttribute("avatar_borders")]
		public List<int> avatarBorders { get; protected set; }

		[Column("avatar_borders")]
		private string avatarBordersString
		{
			get { return JsonConvert.SerializeObject(avatarBorders); }
			set { avatarBorders = JsonConvert.DeserializeObject<List<int>>(value); }
		}

		[JsonPropertyAttribute("player_login")]
		public PlayerLogin playerLogin { get; protected set; }

		[Column("player_login")]
		private string player_login
		{
			get { return JsonConvert.SerializeObject(playerLogin); }
			set { playerLogin = JsonConvert.DeserializeObject<PlayerLogin>(value); }
		}


		/// <summary>
		/// The JsonIgnore members below are runtime-only state for the battle being set up; they
		/// are not saved with the account.
		/// </summary>
		[JsonIgnore]
		public MissionStatic CurrentMission;

		[JsonIgnore]
		public MissionChainData CurrentMissionChain;

		[JsonIgnore]
		public LevelData CurrentArenaLevel;

		[JsonIgnore]
		public List<GameAbilityData> CurrentMissionLoadout = new List<GameAbilityData>();

		/// <summary>
		/// Filled by SetupMission with battle mode, both teams, neutral units and character levels.
		/// </summary>
		public Loadout currentLoadout = new Loadout();

		public ulong requestNumber;

		/// <summary>
		/// Deployment counters copied unchanged into the mission-completion commands. Nothing in
		/// this class changes them.
		/// </summary>
		public int deployHeroes;
		public int deploySidekicks;
		public int deployStrikes;
		public int deploySupers;
		public Dictionary<int, int> deployAbilities = new Dictionary<int, int>();

		public long PlayerTimeDiff;

		[JsonPropertyAttribute("cohort_id")]
		public ulong cohortID;

		[JsonPropertyAttribute("arena_tier")]
		public int ArenaTier
		{
			get;
			set;
		}

		[JsonPropertyAttribute("arena_result")]
		public float ArenaResult
		{
			get;
			set;
		}

		/// <summary>
		/// Incremented by GenerateRewards for each wooden crate opened. WoodenCratesAvailable
		/// compares it with MAX_WOODEN_CRATES to stop repeat-mission wooden crates.
		/// </summary>
		[Column("num_wooden_crates")] 
		[JsonPropertyAttribute("num_wooden_crates")]
		public int numWoodenCrates
		{
			get;
			set;
		}

		#endregion

		public void SetUpListeners()
		{
		}

		/// <summary>
		/// Meant for an account just built by the constructor. teams.Add throws if a loadout key
		/// already exists, so a second call on the same object fails.
		/// </summary>
		public void Initialize(StaticData data, int seed)
		{
			// The constructor leaves level at 0, and this sets the starting level.
			level = 1;

			// AddCharacter adds ability snap-ons only when the token requirement is already met,
			// while Unlock(false) is called on each returned character regardless.
			AddCharacter (data, UnitName.DEREK_A1).Unlock(false);
			AddCharacter (data, UnitName.DALLENIA_A1).Unlock(false);
			AddCharacter (data, UnitName.DR_DYNAMO_A1).Unlock(false);

			// Walks every enum value from TEAM_1 up to but not including NUM_LOADOUTS, giving each
			// loadout the same three starting units.
			for (GameConstants.PLAYER_TEAM_LOADOUTS i = GameConstants.PLAYER_TEAM_LOADOUTS.TEAM_1; i < GameConstants.PLAYER_TEAM_LOADOUTS.NUM_LOADOUTS; i++) 
			{
				teams.Add (i, new List<UnitName> ());
				teams [i].Add (UnitName.DEREK_A1);
				teams [i].Add (UnitName.DALLENIA_A1);
				teams [i].Add (UnitName.DR_DYNAMO_A1);
			}

			CurrentTeam = new Team(1, 0, AbilityId.NONE);

			AddAvatarBorder(0);//default border

			AddStarterPack(data);
		}

		#region Account Data

		/// <summary>
		/// Because deserialization starts from the parameterless constructor, any collection that
		/// is missing from the JSON keeps its empty default instead of being null.
		/// </summary>
		public static PlayerConfig create(string json)
		{
			var player = JsonConvert.DeserializeObject<PlayerConfig>(json);

			return player;
		}

		/// <summary>
		/// Collects every static ability of the unit whose Energy() is non-zero and makes sure a
		/// snap-on exists for each. Existing snap-ons keep their token counts, because AddSnapOn
		/// adds zero tokens to them.
		/// </summary>
		public void AddAbilites(StaticData data, UnitName id)
		{
			AbilityStatic[] abilities = data.allAbilities.abilities.Where(x=> x.gameData.unitId == (int)id && x.gameData.Energy() != 0).ToArray();
			for (int i = 0; i < abilities.Length; ++i)
			{
				AddSnapOn((int)abilities[i].abilityId);
			}
		}

		#endregion

		#region Player Settings
		public void SetAvatarBorder(int id)
		{
			selectedAvatarBorder = id;
		}

		public void SetAvatar(UnitName id)
		{
			avatarId = id;
		}

		#endregion

		#region Mission Data

		/// <summary>
		/// The completion event is sent before any progress command is queued. Event chains report
		/// through LastCompletedEventMission. Story chains send LastCompletedStoryMission, which
		/// also carries the ID of the chain's last mission so that SetLastCompletedStoryMission can
		/// tell when the chain is finished.
		/// </summary>
		public void MissionCompleted()
		{
			EventManager.Instance.Send(new MissionCompleteEvent(AccountManager.Current.CurrentMission));
			if (CurrentMissionChain == null)
			{
				// With no chain chosen, falls back to the first chain in the static mission chain
				// list.
				CurrentMissionChain = DalleNia.StaticData.Instance.allMissionChains.missionchain[0].gameData;
			}
			if (CurrentMissionChain is EventMissionChainData)
			{
				EventMissionChainData data = (EventMissionChainData)CurrentMissionChain;
				var lastEventMissionCmd = AccountManager.CommandQueue.Execute(new LastCompletedEventMission(PlayerTime.Now, data.ID, CurrentMission.gameData.ID, (int)CurrentMission.gameData.battleMode, deployHeroes, deploySidekicks, deployStrikes, deploySupers, deployAbilities));
			}
			else
			{
				var lastMissionCmd = AccountManager.CommandQueue.Execute(new LastCompletedStoryMission(PlayerTime.Now, CurrentMission.gameData.ID, CurrentMissionChain.ID, CurrentDifficulty, CurrentMissionChain.missionStatics.Last().gameData.ID, (int)CurrentMission.gameData.battleMode, deployHeroes, deploySidekicks, deployStrikes, deploySupers, deployAbilities));
			}
			
		}

		/// <summary>
		/// EASY is always open, HARD opens once at least one EASY chain is finished, and EXTREME
		/// opens once at least one HARD chain is finished. Any other value returns false.
		/// </summary>
		public bool IsDifficultyUnlock(GameConstants.DifficultySetting diff)
		{
			return diff == GameConstants.DifficultySetting.EASY || (diff == GameConstants.DifficultySetting.HARD && lastCompletedMissionChain[GameConstants.DifficultySetting.EASY] > 0) || (diff == GameConstants.DifficultySetting.EXTREME && lastCompletedMissionChain[GameConstants.DifficultySetting.HARD] > 0);
		}

		/// <summary>
		/// Checks run in order. A chain number beyond the static chain count is UNAVAILABLE, and
		/// one needing more finished EASY chains is PREVIOUS_DIFFICULTY. Example: with EASY at 2,
		/// chain 3 passes (2 &gt;= 2), while chain 4 fails (2 &gt;= 3 is false).
		/// </summary>
		public GameConstants.MissionChainStatus IsMissionChainUnlocked(int missionChain)
		{
			bool previousDifficultyCompleted = missionChain <= DalleNia.StaticData.Instance.allMissionChains.missionchain.Count;
			bool previousMissionChainCompleted = lastCompletedMissionChain[GameConstants.DifficultySetting.EASY] >= missionChain - 1;
			bool hrsRemaining = false;//temporarily disabled

			if (!previousDifficultyCompleted)
			{
				return GameConstants.MissionChainStatus.UNAVAILABLE;
			}
			else if (hrsRemaining)
			{
				return GameConstants.MissionChainStatus.TIME_REMAINING;
			}
			else if (!previousMissionChainCompleted)
			{
				return GameConstants.MissionChainStatus.PREVIOUS_DIFFICULTY;
			}

			return GameConstants.MissionChainStatus.AVAILABLE;
		}

		public int GetLastCompletedStoryMission(GameConstants.DifficultySetting difficulty)
		{
			return lastCompletedStoryMission[difficulty];
		}

		public int GetLastCompletedStoryMissionChain(GameConstants.DifficultySetting difficulty)
		{
			return lastCompletedMissionChain[difficulty];
		}

		/// <summary>
		/// For HARD or EXTREME, chain 1 (or lower) needs only the easier difficulty to have reached
		/// it. Later chains also need the previous chain on the same difficulty. Example: EASY 3
		/// and HARD 1 give true for HARD chain 2 (1 &gt;= 1 and 3 &gt;= 2) and false for HARD chain
		/// 3. EASY and any other value return true.
		/// </summary>
		public bool PreviousMissionChainDifficultyCompleted(GameConstants.DifficultySetting difficulty, int missionChainId)
		{
			switch (difficulty)
			{
				case GameConstants.DifficultySetting.HARD:
					if (missionChainId <= 1)
					{
						return lastCompletedMissionChain[GameConstants.DifficultySetting.EASY] >= missionChainId;
					}
					
					return lastCompletedMissionChain[GameConstants.DifficultySetting.HARD] >= missionChainId - 1 &&
						   lastCompletedMissionChain[GameConstants.DifficultySetting.EASY] >= missionChainId;
				case GameConstants.DifficultySetting.EXTREME:
					if (missionChainId <= 1)
					{
						return lastCompletedMissionChain[GameConstants.DifficultySetting.HARD] >= missionChainId;
					}
					
					return lastCompletedMissionChain[GameConstants.DifficultySetting.EXTREME] >= missionChainId - 1 &&
						   lastCompletedMissionChain[GameConstants.DifficultySetting.HARD] >= missionChainId;
			}
			return true;
		}

		public bool HasTutorialCompleted(int id)
		{
			// With tutorials switched off, every tutorial counts as completed, so callers skip
			// tutorial flows without checking the flag themselves.
			if (!TutorialManager.TutorialsEnabled)
			{
				return true;
			}

			return CompletedTutorials.Contains(id);
		}

		public bool HasMissionCompleted(MissionStatic mission)
		{
			// Treats any mission whose ID is at or below the last completed ID at
			// CurrentDifficulty as completed. An ID of 0 or more is never completed while the
			// entry is still -1.
			return (lastCompletedStoryMission[CurrentDifficulty] >= mission.gameData.ID);
		}

		/// <summary>
		/// Builds the battle setup in a fixed order. It copies the mission's teams and levels,
		/// builds the player team from TEAM_1, merges the mission's per-wave player overrides,
		/// adjusts the VIP leader bonus, copies the team-wide options, and then stores the result
		/// and rebuilds the ability list.
		/// </summary>
		public void SetupMission(MissionData missionData, bool useDifficultyMod)
		{
			currentLoadout.battleMode = missionData.battleMode;
			currentLoadout.player = missionData.player;
			currentLoadout.opponent = missionData.opponent;
			currentLoadout.neutralUnits = missionData.neutralUnits;
			// Example: a mission enemy level of 5 on HARD with useDifficultyMod gives 5 +
			// HARD_DIFFICULTY_MOD. EASY, or useDifficultyMod false, leaves 5.
			currentLoadout.EnemyCharacterLevel = missionData.EnemyCharacterLevel + (useDifficultyMod ? MissionDifficultyMod() : 0);
			currentLoadout.AllyCharacterLevel = missionData.AllyCharacterLevel;

			if (missionData.battleMode == GameState.BattleMode.ARENA) 
			{
				// Arena battles replace the enemy level, difficulty bonus included, with the
				// selected opponent's level, so ArenaMissionIndex and that mission's opponentId
				// must both be valid indexes here.
				currentLoadout.EnemyCharacterLevel = arenaMissions [ArenaMissionIndex].opponents[arenaMissions[ArenaMissionIndex].opponentId].level;
			}

			//player team based on character loadouts with empty team stats
			Team newPlayerTeam = new Team (1, 0, AbilityId.NONE);

			// Only TEAM_1 is used. Each listed unit must exist in Characters, or the lookup
			// throws, and unit i fills slot i of wave 0.
			UnitName[] teamArray = teams [GameConstants.PLAYER_TEAM_LOADOUTS.TEAM_1].ToArray();
			for (int i = 0; i < teamArray.Length; i++) 
			{
				Character character = Characters [teamArray [i]];
				CharacterLoadout newLoadout = new CharacterLoadout (character);

				newPlayerTeam.SetCharacterLoadout(0, i, newLoadout);
			}

			// update it with the missions team changes 
			Team missionTeamStats = missionData.player;
			// Walks the new team's waves. Mission waves that are missing or null leave the
			// matching player wave at its defaults.
			for (int i = 0; i < newPlayerTeam.waves.Length; i++) 
			{ 	
				if (missionTeamStats.waves.Length > i && missionTeamStats.waves[i] != null) 
				{
					newPlayerTeam.waves[i].distanceToSpawn = missionTeamStats.waves[i].distanceToSpawn;
					newPlayerTeam.waves[i].energyGenMod = missionTeamStats.waves[i].energyGenMod;
					newPlayerTeam.waves[i].checkPoint = missionTeamStats.waves[i].checkPoint;
					for (int j = 0; j < missionTeamStats.waves[i].characterLoadouts.Count; j++) {
						int slot = -1;
						// Skips null entries, NONE units and any index j at or past the player
						// wave's slot count. Because of that, the append branch below only runs
						// for an in-range j whose unit matched no slot.
						if (missionTeamStats.waves[i].characterLoadouts[j] != null 
						&& j < newPlayerTeam.waves[i].characterLoadouts.Count 
						&& missionTeamStats.waves[i].characterLoadouts[j].characterUnitID != UnitName.NONE) {
							
							// An override defaults to slot j, but a player slot whose unit name
							// contains the mission unit's name before "_A" takes priority.
							// Example: a mission unit written X_A2 has the prefix "X" and replaces
							// a player slot holding X_A1. Without such a match, slot j is
							// overwritten.
							if (missionTeamStats.waves[i].characterLoadouts[j].overrideSlot) {
								slot = j;

								string inputString = missionTeamStats.waves[i].characterLoadouts[j].characterUnitID.ToString().Split(new string[]{ "_A"}, System.StringSplitOptions.None)[0];
								for (int k = 0; k < newPlayerTeam.waves [i].characterLoadouts.Count; k++) 
								{
									if (newPlayerTeam.waves [i].characterLoadouts [k].characterUnitID.ToString().Contains(inputString))
									{
										slot = k;
										break;
									}
								}
							} 
							else 
							{
								// Without an override only an exact unit match is replaced.
								// Otherwise slot stays -1 and the mission loadout is appended.
								for (int k = 0; k < newPlayerTeam.waves [i].characterLoadouts.Count; k++) 
								{
									if (newPlayerTeam.waves [i].characterLoadouts [k].characterUnitID == missionTeamStats.waves [i].characterLoadouts [j].characterUnitID) 
									{
										slot = k;
										break;
									}
								}
							}

							if (slot >= 0) 
							{
								// Only replaced slots get filloutAbilities. Appended loadouts are
								// added as copied.
								var loadout = new CharacterLoadout (missionTeamStats.waves [i].characterLoadouts [j]);
								loadout.filloutAbilities();
								newPlayerTeam.waves [i].characterLoadouts [slot] = loadout;
							} 
							else 
							{
								newPlayerTeam.waves [i].characterLoadouts.Add (new CharacterLoadout(missionTeamStats.waves [i].characterLoadouts [j]));
							}
						}
					}
				}
			}

			//swap out leader bonus so that highest bonus always matches current player boss
			if (missionData.battleMode == GameState.BattleMode.VIP && currentLoadout.EnemyCharacterLevel >= GameConstants.LEADER_BONUS_ACTIVATION_LEVEL) 
			{
				// Every boss in the opponent's first wave writes the opponent's leaderBonusId in
				// turn, so with several bosses the last one in the list wins.
				for (int i = 0; i < currentLoadout.opponent.waves[0].characterLoadouts.Count; i++) 
				{
					var c = currentLoadout.opponent.waves [0].characterLoadouts [i];
					if (c.boss)
					{
						var unitStatic = StaticData.Instance.allUnits.GetUnitStatic((int)c.characterUnitID);
						var bonusStatic = StaticData.Instance.allLeaderBonuses.leaderBonuses.FirstOrDefault(x => x.gameData.ID == (int)unitStatic.leaderBonusId);
						currentLoadout.opponent.leaderBonusId = bonusStatic.leaderBonusId;
					}
				}
			}

			//other non character loadout changes
			newPlayerTeam.energyPoolAdditionalSize = missionTeamStats.energyPoolAdditionalSize;
			// These team-wide options come only from the mission team, because the new team starts
			// from an empty Team.
			newPlayerTeam.onDeathOverride = missionTeamStats.onDeathOverride;
			newPlayerTeam.forcedInitialCards = missionTeamStats.forcedInitialCards;

			//save it all
			currentLoadout.player = newPlayerTeam;

			// CurrentTeam must be assigned before LoadPlayerAbilities runs, because that method
			// reads CurrentTeam.Units.
			CurrentTeam = newPlayerTeam;
			LoadPlayerAbilities();
		}

		/// <summary>
		/// Rebuilds CurrentTeam from the TEAM_1 lineup without any mission overrides, then
		/// refreshes the ability list. It leaves currentLoadout untouched.
		/// </summary>
		public void ReloadPlayerTeam()
		{
			// player team based on character loadouts with empty team stats
			Team newPlayerTeam = new Team (1, 0, AbilityId.NONE);

			UnitName[] teamArray = teams [GameConstants.PLAYER_TEAM_LOADOUTS.TEAM_1].ToArray();
			for (int i = 0; i < teamArray.Length; i++)
			{
				Character character = Characters [teamArray [i]];
				CharacterLoadout newLoadout = new CharacterLoadout (character);
				newPlayerTeam.SetCharacterLoadout(0, i, newLoadout);
			}

			CurrentTeam = newPlayerTeam;
			LoadPlayerAbilities ();
		}

		/// <summary>
		/// Clears CurrentMissionLoadout first, so if allAbilities is null the list is left empty
		/// rather than stale.
		/// </summary>
		public void LoadPlayerAbilities()
		{
			CurrentMissionLoadout.Clear ();

			if (StaticData.Instance.allAbilities != null) 
			{
				foreach (var uid in CurrentTeam.Units) 
				{
					var found = StaticData.Instance.allAbilities.abilities.Where (x => x.gameData.unitId == uid && x.gameData.Energy () != 0).ToList ();
					foreach (var ability in found)
					{
						int level = 1;
						Rarity rarity = Rarity.BASIC;
						// The level and rarity come from the snap-on of AccountManager.Current,
						// not necessarily this instance, and default to level 1 BASIC when no
						// snap-on exists.
						SnapOn sOn = AccountManager.Current.GetSnapOn ((int)ability.abilityId);
						if (sOn != null) {
							level = sOn.level;
							rarity = sOn.rarity;
						}

						var gameAbility = GameAbilityData.Get ((int)ability.abilityId, level, rarity);
						// AddUnique keeps an ability from being listed twice when it is found
						// again for another unit.
						CurrentMissionLoadout.AddUnique (gameAbility);
					}
				}
			}
		}

		/// <summary>
		/// Only HARD and EXTREME add a level bonus. EASY and any other setting add 0.
		/// </summary>
		private int MissionDifficultyMod()
		{
			switch (CurrentDifficulty)
			{
				case GameConstants.DifficultySetting.HARD:
					return GameConstants.HARD_DIFFICULTY_MOD;
				case GameConstants.DifficultySetting.EXTREME:
					return GameConstants.EXTREME_DIFFICULTY_MOD;
			}
			return 0;
		}

		#endregion

		#region Arena

		/// <summary>
		/// Returns arena player opponent data or null if opponents haven't been found yet
		/// </summary>
		public List<ArenaOpponentData> GetArenaMissionOpponents(int index)
		{
			// Returns the stored list itself, so changes made by the caller change the mission's
			// data. The index must be inside arenaMissions.
			if (arenaMissions[index].opponents != null)
			{
				return arenaMissions[index].opponents;
			}
			return null;
		}

		/// <summary>
		/// Win score = the chosen opponent's TeamValue + the user-defense bonus + opponent defenses
		/// × POINTS_PER_DEFENSE_ACTIVATED. A loss scores only the opponent-defense part. Example,
		/// if the per-defense value were 10: TeamValue 100, one user defense (+20) and two opponent
		/// defenses (+20) give 140.
		/// </summary>
		public void SetArenaMissionComplete(int result, int numUserDefenseActivated, int numOpponentsDefenseActivated) {

			int missionScore = 0;
			ArenaMissionData mData = arenaMissions [ArenaMissionIndex];
			mData.result = result;

			if (result == GameConstants.PLAYER_TEAM) {
				//Team Value Points
				missionScore += arenaMissions [ArenaMissionIndex].opponents [arenaMissions [ArenaMissionIndex].opponentId].TeamValue;

				//Points for User Defense
				switch (numUserDefenseActivated) {
				// Fewer defenses used earns more: none gives the fixed no-defense bonus, one gives
				// double the per-defense value and two gives a single one. Any other count adds
				// nothing.
				case 0:
					missionScore += GameConstants.POINTS_NO_DEFENSE_ACTIVATED;
					break;
				case 1:
					missionScore += GameConstants.POINTS_PER_DEFENSE_ACTIVATED * 2;
					break;
				case 2:
					missionScore += GameConstants.POINTS_PER_DEFENSE_ACTIVATED;
					break;				
				}

				//Points for Opponent Defense
				missionScore += numOpponentsDefenseActivated * GameConstants.POINTS_PER_DEFENSE_ACTIVATED;
			} 
			else { //Opponent Win
				//Points for Opponent Defense
				missionScore += numOpponentsDefenseActivated * GameConstants.POINTS_PER_DEFENSE_ACTIVATED;
			}
			mData.score = missionScore;

			// The running session score accumulates across arena missions until
			// ResetArenaMissions, and the best score only ever rises.
			CurrentArenaScore += missionScore;
			if (CurrentArenaScore > BestArenaScore) {
				BestArenaScore = CurrentArenaScore;
			}

			// The queued command carries the raw result and defense counts, not the computed
			// missionScore.
			var lastCompleteMissionCmd = AccountManager.CommandQueue.Execute(new LastCompletedArenaMission(PlayerTime.Now, ArenaMissionIndex, result, numUserDefenseActivated, numOpponentsDefenseActivated, deployHeroes, deploySidekicks, deployStrikes, deploySupers, deployAbilities));
		}

		public void SetArenaMissionOpponent(int opponentId)
		{
			arenaMissions[ArenaMissionIndex].opponentId = opponentId;
		}

		/// <summary>
		/// Throws if no opponent has been chosen, since opponentId is then -1 and is used directly
		/// as a list index.
		/// </summary>
		public ArenaOpponentData GetArenaMissionOpponent()
		{
			return arenaMissions[ArenaMissionIndex].opponents[arenaMissions[ArenaMissionIndex].opponentId];
		}

		/// <summary>
		/// This overload stores the opponent's defense count for the current arena mission, and the
		/// parameterless overload below reads it back for ForfeitArenaMission.
		/// </summary>
		public void OpponentDefenseActivated(int numDefenseActivated)
		{
			ArenaMissionData mData = arenaMissions [ArenaMissionIndex];
			mData.numOpponentDefenseActivated = numDefenseActivated;
		}

		public int OpponentDefenseActivated()
		{
			return arenaMissions [ArenaMissionIndex].numOpponentDefenseActivated;
		}

		/// <summary>
		/// Empties the session's missions and zeroes the current and last scores, but keeps
		/// BestArenaScore.
		/// </summary>
		public void ResetArenaMissions() {
			arenaMissions.Clear();

			CurrentArenaScore = 0;
			LastArenaScore = 0;
		}

		#endregion

		#region Player Config - Misc

		/// <summary>
		/// The counter starts at -1 so that the first character is taken even when every count is
		/// 0. Because the test is strictly greater, ties keep the earlier character in enumeration
		/// order, and an empty dictionary returns NONE.
		/// </summary>
		public UnitName GetMostUsedCharacter()
		{
			//default to first character (they will all be 0)
			UnitName unitId = UnitName.NONE;
			int numDeployment = -1;
			foreach (var c in Characters.Values) 
			{
				if (c.deploymentCount > numDeployment)
				{
					numDeployment = c.deploymentCount;
					unitId = c.characterDataID;
				}
			}

			return unitId;
		}

		/// <summary>
		/// Maps the setting to a quality level name and a frame rate (LOW 48, MEDIUM and HIGH 60).
		/// A value outside these cases leaves the name empty, so no quality level matches, and
		/// leaves the frame rate at 0.
		/// </summary>
		public void ChangePerformanceSetting(GameConstants.PerformanceSetting value)
		{
			performance = value;

			string qualitySetting = string.Empty;
			int frameRate = 0;

			switch (performance)
			{
				case GameConstants.PerformanceSetting.LOW:
				{
					qualitySetting = "DalleNiaLow";
					frameRate = 48;
					break;
				}
				case GameConstants.PerformanceSetting.MEDIUM:
				{
					qualitySetting = "DalleNia";
					frameRate = 60;
					break;
				}
				case GameConstants.PerformanceSetting.HIGH:
				{
					qualitySetting = "Beautiful";
					frameRate = 60;
					break;
				}
			}

			string[] qm = UnityEngine.QualitySettings.names;
			// Searches the project's quality level names and changes the level only when the match
			// is not already active.
			for (var i = 0; i < qm.Length; i++)
			{
				if (qm[i].Equals(qualitySetting))
				{
					if (UnityEngine.QualitySettings.GetQualityLevel() != i) 
					{
						UnityEngine.QualitySettings.SetQualityLevel(i, true);
					}
				}
			}
			Application.targetFrameRate = frameRate;
		}

		/// <summary>
		/// Setting this property alone changes nothing in Unity. ChangePerformanceSetting must run
		/// to apply the quality level and frame rate.
		/// </summary>
		[JsonPropertyAttribute("performance_setting")]
		public GameConstants.PerformanceSetting performance { get; set; } = GameConstants.PerformanceSetting.MEDIUM;

		#endregion

		#region Events
		/// <summary>
		/// Queues removals of stale events first, then records the arena schedule, then queues an
		/// AddEventMission for each active schedule that has no entry yet.
		/// </summary>
		public void UpdateEvents() {		
			RemoveInactiveEvents ();

			List<MissionScheduleInstance> activeEvents = Schedules.Instance.getActiveMissionSchedules ();
			ArenaSchedule = Schedules.Instance.getSchedule(StaticData.Instance.allEventMissionChains.GetMissionChainStatic(MissionChainData.MissionType.ARENA).gameData.ID);
			foreach (var mission in activeEvents) {
				if (!eventMissionInfo.ContainsKey(mission.mission_event_id)){
					var addEventMissionCmd = AccountManager.CommandQueue.Execute(new AddEventMission(PlayerTime.Now, mission.mission_event_id, mission.getEndTime()));
				}
			}
		}
		#endregion



		#region Event Cleanup
		/// <summary>
		/// An event counts as expired when no active schedule has its ID or when its end date has
		/// passed. AddIfNotPresent keeps an event that meets both rules to one removal command. The
		/// loop walks the separate expiredEvents dictionary, so the commands can change
		/// eventMissionInfo without disturbing the iteration.
		/// </summary>
		public void RemoveInactiveEvents() {
			List<MissionScheduleInstance> missions = Schedules.Instance.getActiveMissionSchedules ();

			Dictionary<int, EventInfoData> expiredEvents = new Dictionary<int, EventInfoData>();

			foreach (var x in eventMissionInfo.Where(x => !missions.Any(y => y.mission_event_id == x.Key)))
			{
				expiredEvents.AddIfNotPresent(x.Key, x.Value);
			}
						
			foreach (var eventInfo in eventMissionInfo)
			{
				// Find if schedule is active
				if (PlayerTime.Now >= eventInfo.Value.endDate)
				{
					// Schedule is not active (expired) get rid of it
					expiredEvents.AddIfNotPresent(eventInfo.Key, eventInfo.Value);
				}				
			}

			foreach (var expiredEvent in expiredEvents)
			{
				var removeEventMissionCmd = AccountManager.CommandQueue.Execute(new RemoveEventMission(PlayerTime.Now, expiredEvent.Key));
			}
		}
		#endregion

		#region Daily Missions
		/// <summary>
		/// Regenerates when the list is empty or was created before the daily schedule's latest
		/// start. Example: missions created yesterday, with a previous start of today at midnight,
		/// trigger a new set. Without a schedule, today's date is the start time and only an empty
		/// list triggers generation.
		/// </summary>
		public IPromise<List<DailyMission>> GetDailyMissions()
		{
			var schedule = StaticData.Instance.allEventMissionChains.GetMissionChainStatic(MissionChainData.MissionType.DAILY_MISSIONS);
			Promise<List<DailyMission>> promise = new Promise<List<DailyMission>>();

			MissionScheduleInstance missionSchedule = null;
			bool needsFreshMissions = false;
			if (schedule != null)
			{
				missionSchedule = Schedules.Instance.getSchedule(schedule.gameData.ID);
			}

			if (missionSchedule != null)
			{
				needsFreshMissions = (lastCreatedDailyMissions < missionSchedule.getPreviousStartTime());
			}

			DateTime startTime = missionSchedule == null ? PlayerTime.Now.Date : missionSchedule.getPreviousStartTime();
			//generate daily missions
			if (dailyMissions.Count == 0 || needsFreshMissions)
			{
				var dealsCmd = AccountManager.CommandQueue.Execute(new GenerateDailyMissionsCommand(PlayerTime.Now, startTime), true);
                // The promise resolves only after the generation command's promise, so callers
                // receive the refreshed list rather than the old one.
                dealsCmd.Promise.Then(() => promise?.Resolve(dailyMissions));
			}
			else
			{
				promise?.Resolve(dailyMissions);
			}

			return promise;
		}
		#endregion

		#region Daily Deals
		/// <summary>
		/// Deals count as expired when their expiry has passed or when there are none at all.
		/// </summary>
		public bool DidDailyDealsExpire()
		{
			return PlayerTime.Now > dailyDeals.expiry || dailyDeals.dailies.Count == 0;
		}

		/// <summary>
		/// Follows the same pattern as GetDailyMissions: regenerate through a command and resolve
		/// after its promise, or resolve at once with the current deals.
		/// </summary>
		public IPromise<DailyDealList> GetDailyDeals()
		{
			bool expired = false;

			if (PlayerTime.Now > dailyDeals.expiry)
			{
				expired = true;
			}
			Promise<DailyDealList> promise = new Promise<DailyDealList>();
			if (expired || dailyDeals.dailies.Count == 0)
			{
				var dealsCmd = AccountManager.CommandQueue.Execute(new GenerateDailyDealsCommand(PlayerTime.Now));
				dealsCmd.Promise.Then(()=> promise?.Resolve(dailyDeals));
			}
			else
			{
				promise?.Resolve(dailyDeals);
			}
			return promise;
		}
		#endregion

		/// <summary>
		/// Resumes the first mission that has opponents and no result (-1). As a side effect it
		/// sets ArenaMissionIndex to that mission's ID.
		/// </summary>
		public bool HasActiveArenaSession()
		{
			//check if there are active arena missions to continue
			foreach (var m in arenaMissions) 
			{
				if (m.opponents != null && m.opponents.Count > 0 && m.result == -1) {
					ArenaMissionIndex = m.ID;
					return true;
				}
			}

			return false;
		}

		public bool ArenaOpponentSelected()
		{
			return arenaMissions [ArenaMissionIndex].opponentId != -1;
		}

		/// <summary>
		/// Records a loss with zero user defenses and the stored opponent defense count, through
		/// the same scoring and command path as a played mission.
		/// </summary>
		public void ForfeitArenaMission()
		{
			SetArenaMissionComplete(GameConstants.ENEMY_TEAM, 0, OpponentDefenseActivated());
		}

		/// <summary>
		/// Does nothing while an error popup is already showing or the server is disabled.
		/// Otherwise it fetches the player record with auth retry and branches on the response
		/// code.
		/// </summary>
		public void ProcessingErrorCallback(Exception e)
		{
			if (ServerErrorHandler.Instance.ShowingErrorPopup || !ServerSettings.serverEnabled)
			{
				return;
			}

			AccountManager.Server.GetWithAuthRetry(string.Format("/player/{0}", playerID)).Then((r) =>
				{
					// On these codes the fetched record replaces local state. During startup this
					// happens silently, followed by a save and reset; otherwise it happens after
					// the player confirms the desync popup.
					if (r.responseCode == 200 || r.responseCode == 415)
					{
						if (AccountManager.StartingUp) // We don't want to error out to the user if we are starting up
						{
							ServerErrorHandler.Instance.ReloadPlayer(r.stringValue);
							ServerErrorHandler.Instance.SaveAndReset();
						}
						else
						{
							ServerErrorHandler.Instance.ShowResettingPopup("SERVER_DESYNC", e.Message, () =>
							{
								ServerErrorHandler.Instance.ReloadPlayer(r.stringValue);
							});
						}
					}
					else if (r.responseCode == 406 || r.responseCode == 409)
					{
						// These codes, 501, and any other code end in a shutdown popup, each with
						// its own message keys. The last one also shows the user's ID.
						ServerErrorHandler.Instance.ShowShutdownPopup("ACCOUNT_LOCKED_TITLE", "ACCOUNT_LOCKED_MESSAGE");
					}
					else if (r.responseCode == 501)
					{
						ServerErrorHandler.Instance.ShowShutdownPopup("OLD_VERSION_TITLE", "OLD_VERSION_MESSAGE");
					}
					else
					{
						ServerErrorHandler.Instance.ShowShutdownPopup("MAJOR_SERVER_ISSUE_TITLE", string.Format(new LocalizedString("MAJOR_SERVER_ISSUE_MESSAGE"), AccountManager.UserBBBID));
					}
				});
		}

		/// <summary>
		/// Grab loadout data that is trackable
		/// </summary>
		/// <returns>JObject of ability names and infos</returns>
		public JObject GetPlayerMetricsLoadoutInfo()
		{
			// Keys are ability names lowercased with spaces replaced by underscores (for example
			// "Fire Ball" becomes "fire_ball"), so two abilities with the same name share one key,
			// and the later one wins. Null entries are skipped.
			JObject loadoutInfo = new JObject();
			foreach (var ability in CurrentMissionLoadout)
			{
				if (ability != null)
				{
					JObject abilityInfo = new JObject();
					abilityInfo["attackType"] = (int)ability.attackType;//attackType
					abilityInfo["classType"] = ability.ClassName.ToLower();//class
					abilityInfo["level"] = ability.level; //level
					abilityInfo["rarity"] = ability.RarityName.ToLower(); //rarity

					loadoutInfo[ability.Name.ToLower().ToString().Replace(" ", "_")] = abilityInfo;
				}
			}
			return loadoutInfo;
		}

		#region Public Methods

		/// <summary>
		/// Leaves no stored collection null and seeds every Currency value with 0, so later
		/// currencies[...] lookups never miss. Level starts at 0, and Initialize raises it to 1 for
		/// new accounts.
		/// </summary>
		public PlayerConfig(string userGameID)
		{
			name = userGameID;
			level = 0;
			experience = 0;
			clan = new PlayerClan();
			snapOns = new Dictionary<int, SnapOn>();

			this.Characters = new Dictionary<UnitName, Character>();
			teams = new Dictionary<GameConstants.PLAYER_TEAM_LOADOUTS, List<UnitName>>();
			this.currencies = new Dictionary<Currency, long>();
			this.rewards = new Dictionary<int, RewardAmount>();

			this.Achievements = new Dictionary<int, Achievement>();
			this.CompletedTutorials = new List<int>();
			this.lockedCrateIndex = 0;

			foreach (Currency c in Enum.GetValues(typeof(Currency)))
			{
				this.currencies[c] = 0;
			}
			this.CurrentTeamIndex = 0;	
			this.CurrentTeam = new Team(1, 0, AbilityId.NONE);

			arenaMissions = new List<ArenaMissionData>();

			// Initialized last completed missions
			lastCompletedStoryMission = new Dictionary<GameConstants.DifficultySetting, int>
			{
				{ GameConstants.DifficultySetting.EASY, -1 },
				{ GameConstants.DifficultySetting.HARD, -1 },
				{ GameConstants.DifficultySetting.EXTREME, -1 }
			};
			// Chain counters start at 0 and story missions at -1, so a new account has finished no
			// chain and no mission on any difficulty.
			lastCompletedMissionChain = new Dictionary<GameConstants.DifficultySetting, int>
			{
				{ GameConstants.DifficultySetting.EASY, 0 },
				{ GameConstants.DifficultySetting.HARD, 0 },
				{ GameConstants.DifficultySetting.EXTREME, 0 }
			};
			lastMissionChainUnlocked = new Dictionary<GameConstants.DifficultySetting, int>
			{
				{ GameConstants.DifficultySetting.EASY, 0 },
				{ GameConstants.DifficultySetting.HARD, 0 },
				{ GameConstants.DifficultySetting.EXTREME, 0 }
			};

			eventMissionInfo = new Dictionary<int, EventInfoData>();
            dailyMissions = new List<DailyMission>();
			// A default DateTime is earlier than any real schedule start, which makes
			// GetDailyMissions generate missions on its first run.
			lastCreatedDailyMissions = new DateTime();
			playerLogin = new PlayerLogin();
			dailyDeals = new DailyDealList();
			avatarBorders = new List<int>();
			subscription = new SubscriptionToken();
			activeStarterPacks = new List<StarterPackData>();
		}

		public void ChangeName(string name)
		{
			this.name = name;
		}

		public void SetLevel(int level)
		{
			this.level = level;
		}

		// Get Character, creates if not existing
		public Character AddCharacter(StaticData data, UnitName characterId, int numTokens = 0, bool unlocked = false)
		{
			// An existing character gains the tokens, and a missing one is created and gains them.
			// Once the total reaches the unlock requirement, its abilities get snap-on entries on
			// every such call. Example: with a requirement of 10 and 7 held, adding 3 reaches 10
			// and adds the snap-ons.
			Character character = null;
			Characters.TryGetValue(characterId, out character);
			if (character != null)
			{
				character.SetTokens(character.tokensCollected + numTokens);

			}
			else
			{
				character = new Character (characterId, 1);
				character.SetTokens(character.tokensCollected + numTokens);
				Characters.Add(character.characterDataID, character);
			}

			if (CanUnlockCharacter(characterId))
			{
				AddAbilites(data, characterId);
			}					
			return character;
		}

		//Get Achievement, creates if not existing
		public Achievement AddAchievement(int achievementId, int[] amountTotal, int achievementType, int abilityID)
		{
			// Returns the stored achievement or a new one starting at 0 completed. For an existing
			// entry the tier totals are always replaced, and an active one first has its completed
			// amount set again to its current value.
			Achievement achievement = null;
			if (Achievements.ContainsKey(achievementId))
			{
				achievement = Achievements[achievementId];

				//check to see if its just been updated and refresh the tempcompleted
				if (achievement.active)
				{
					achievement.SetAmountCompleted(achievement.amountCompleted);					
				}
				achievement.SetAmountTotal(amountTotal);
				
			}
			else
			{
				achievement = new Achievement(achievementId, amountTotal, achievementType, abilityID);
				achievement.SetAmountCompleted(0);
				Achievements.Add(achievementId, achievement);
			}
			return achievement;
		}

		/// <summary>
		/// Advances only the first achievement matching both type and ability. If none matches,
		/// nothing changes.
		/// </summary>
		public void UpdateAbilityAchievement(int abilityId, int achievementType, int newAmountAdded)
		{
			Achievement achievement = Achievements.Values.FirstOrDefault(x => x.achievementType == achievementType && x.abilityID == abilityId);
			if (achievement != null)
			{
				achievement.SetAmountCompleted(achievement.amountCompleted + newAmountAdded);
			}
		}

		/// <summary>
		/// Unknown IDs, and IDs without static data, are ignored. Because &amp;&amp; binds tighter
		/// than ||, permanent goals always advance, while non-permanent daily goals advance only
		/// once level reaches DAILY_GOALS_TAB_UNLOCK.
		/// </summary>
		public void UpdateAchievementAmount(StaticData data, int achievementId, int newAmountAdded = 0)
		{			
			// Find Existing Achievement
			if (Achievements.ContainsKey(achievementId))
			{
				Achievement achievement = Achievements[achievementId];
				AchievementDataStatic goal = data.allAchievements.achievements.FirstOrDefault(x => x.gameData.ID == achievementId);
				if (goal != null)
				{
					if (goal.gameData.permanent || level >= GameConstants.DAILY_GOALS_TAB_UNLOCK && !goal.gameData.permanent)
					{
						achievement.SetAmountCompleted(achievement.amountCompleted + newAmountAdded);
					}
				}
			}
		}

		/// <summary>
		/// Returns true only when the achievement exists and was waiting for collection, after
		/// calling Collect on it.
		/// </summary>
		public bool CollectAchievement(int achievementId)
		{
			if (Achievements.ContainsKey(achievementId))
			{
				Achievement achievement = Achievements[achievementId];
				if (achievement.WaitingForCollection())
				{
					achievement.Collect();
					return true;
				}
			}
			return false;
		}

		public int numWaitingForCollection()
		{
			return Achievements.Values.Count(x => x.WaitingForCollection());
		}

		// Get SnapOn, creates if not existing
		public void AddSnapOn(int snapOnId, int numTokens = 0)
		{
			// Calling with zero tokens only makes sure the snap-on exists. AddAbilites relies on
			// that to register cards without changing existing counts.
			SnapOn snapOn;
			if (snapOns.ContainsKey(snapOnId))
			{
				snapOn = snapOns[snapOnId];
				snapOn.SetTokens(snapOn.tokensCollected + numTokens);
			}
			else
			{
				snapOn = new SnapOn(snapOnId, numTokens);
				snapOns.Add(snapOn.ID, snapOn);
			}
		}

		public void AddSubscription(StaticData data, SubscriptionRewardData subscriptionData, DateTime commandTime)
		{
			subscription.Subscribe(subscriptionData);
		}

		/// <summary>
		/// Crate rewards merge into rewards: a new ID stores the caller's RewardAmount object
		/// itself, and later rewards with the same ID add their base and bonus into that same
		/// object. Any non-crate reward empties rewards instead. The reward is then applied by
		/// type, with XP as the fallback for any type not listed.
		/// </summary>
		public void AddReward(StaticData data, RewardData reward, RewardAmount rewardAmount, bool crateReward = false)
		{
			if (crateReward)
			{
				if (rewards.ContainsKey(reward.ID))
				{
					rewards[reward.ID].baseAmount += rewardAmount.baseAmount;
					rewards[reward.ID].bonusAmount += rewardAmount.bonusAmount;
				}
				else
				{
					rewards.Add(reward.ID, rewardAmount);
				}
			}
			else
			{
				rewards.Clear();
			}

			if (reward.IsCharacterToken())
			{
				// Character tokens go through AddCharacter, so reaching the unlock requirement
				// also registers that character's ability snap-ons.
				AddCharacter(data, reward.characterId, rewardAmount.totalRewards());
			}
			else if (reward.IsTech())
			{
				AddSnapOn((int)reward.abilityId, rewardAmount.totalRewards());
				GameAbilityData abilityGameData = data.allAbilities.Get((int)reward.abilityId).gameData;
				UpdateAbilityAchievement((int)reward.abilityId, (int)AchievementData.AchievementType.OBTAIN_LOOT, rewardAmount.totalRewards());


				// The tech's attack type decides which collection goal advances: spawn-leader
				// types count as hero tech, cast-spell types as strike tech, and all others as
				// sidekick tech.
				if (GameAbilityData.SpawnLeader(abilityGameData.attackType))
				{
					UpdateAchievementAmount(data, (int)AchievementData.AchievementId.GOAL_COLLECT_HERO_TECH,	rewardAmount.totalRewards());// 200
				}
				else if (GameAbilityData.CastSpell(abilityGameData.attackType))
				{
					UpdateAchievementAmount(data, (int)AchievementData.AchievementId.GOAL_COLLECT_STRIKE_TECH, rewardAmount.totalRewards());// 201
				}
				else
				{
					UpdateAchievementAmount(data, (int)AchievementData.AchievementId.GOAL_COLLECT_SIDEKICK_TECH, rewardAmount.totalRewards());// 202
				}
			}
			else if (reward.IsCrateKey())
			{
				currencies[Currency.Key] = currencies[Currency.Key] + rewardAmount.totalRewards();
			}
			else if (reward.IsDynore())
			{
				currencies[Currency.Dynore] = currencies[Currency.Dynore] + rewardAmount.totalRewards();
			}
			else if (reward.IsCircuit())
			{
				currencies[Currency.Gold] = currencies[Currency.Gold] + rewardAmount.totalRewards();
			}
			else if (reward.IsArenaCards())
			{
				// NOTE: No overflow check
				currencies[Currency.ArenaCards] = Math.Min(rewardAmount.totalRewards() + currencies[Currency.ArenaCards], GameConstants.MAX_ARENA_CARDS);
			}
			else if (reward.IsAdvancementTokens())
			{
				currencies[Currency.AdvancementTokens] = currencies[Currency.AdvancementTokens] + rewardAmount.totalRewards();
			}
			else
			{
				// Unmatched reward types are treated as XP and can raise the level through AddXP.
				AddXP(data, rewardAmount.totalRewards());
				ClientXP += rewardAmount.totalRewards();
			}
		}

		/// <summary>
		/// Levels up while experience covers the current level's requirement, carrying the
		/// remainder forward and advancing the PLAYER_LEVEL goal once per level. Example: level 3
		/// needing 100, holding 80, gaining 50 reaches 130, then level 4 with 30. If the starting
		/// level has no table entry, no XP is added at all; reaching a level without an entry stops
		/// with the remaining XP kept.
		/// </summary>
		private void AddXP(StaticData data, int value)
		{
			if (!GameConstants.ExperiencePoints.ContainsKey(level))
			{
				return;
			}
			
			int required = GameConstants.ExperiencePoints[level][0];
			experience += value;
			while (experience >= required)
			{
				level += 1;
				UpdateAchievementAmount(data, (int)AchievementData.AchievementId.PLAYER_LEVEL, 1); // 1001
				experience -= required;

				if (!GameConstants.ExperiencePoints.ContainsKey(level))
				{
					return;
				}
				
				required = GameConstants.ExperiencePoints[level][0];
			}
		}

		/// <summary>
		/// Returns at the first snap-on whose tokens, counted through context.Player rather than
		/// this object, meet its next requirement, or that passes CanUpgradeRarity. After that it
		/// looks for any locked character with enough tokens to unlock.
		/// </summary>
		public bool UpgradeAvailable(GameContext context)
		{
			bool upgradeAvailable = false;
			foreach (var x in snapOns.Values)
			{
				GameAbilityData data = GameAbilityData.Get((int)x.snapOnID, x.level, x.rarity);
				int tokensRequired = data.SnapOnTokensRequired();
                int collected = context.Player.GetTokenAmount(data.ID, true);
                
				upgradeAvailable = collected >= tokensRequired;

				if (upgradeAvailable)
				{
					return true;
				}

				if (CanUpgradeRarity(data, x.rarity))
				{
					return true;
				}
			}

			foreach (var x in Characters)
			{
				if (!x.Value.unlocked && CanUnlockCharacter(x.Key))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Reads the key as an ability ID or as a UnitName depending on isAbility. Unknown keys
		/// return 0.
		/// </summary>
		public int GetTokenAmount(int key, bool isAbility)
		{
			if (isAbility && snapOns.ContainsKey(key))
			{
				return snapOns[key].tokensCollected;
			}

			if (!isAbility && Characters.ContainsKey((UnitName)key))
			{
				return Characters[(UnitName)key].tokensCollected;
			}

			return 0;
		}

		#endregion

		#region Currency
		/// <summary>
		/// Every Currency key exists from the constructor, so this lookup never misses for a
		/// constructed account.
		/// </summary>
		public bool CanAfford(Currency currencyType, int amount)
		{
			return (currencies[currencyType] >= amount);
		}
		#endregion

		#region CollectionTab
		/// <summary>
		/// Throws if the snap-on is missing. It checks tokens against tokensRequired and gold
		/// against currencyRequired.
		/// </summary>
		public bool CanUpgradeCharacterCard(int abilityId, int level, int tokensRequired, int currencyRequired)
		{
			SnapOn snapOn = snapOns[abilityId];
			return (snapOn.tokensCollected >= tokensRequired && currencies[Currency.Gold] >= currencyRequired);
		}

		/// <summary>
		/// Repeats the affordability check, so calling it without CanUpgradeCharacterCard changes
		/// nothing when unaffordable. Unlike UpgradeCardLevel, the caller passes the target level
		/// itself.
		/// </summary>
		public void UpgradeCharacterCard(int abilityId, int level, int tokensRequired, int currencyRequired)
		{
			SnapOn snapOn = snapOns[abilityId];
			if (snapOn.tokensCollected >= tokensRequired && currencies[Currency.Gold] >= currencyRequired)
			{
				snapOn.UpgradeLevel(level, tokensRequired);
				currencies[Currency.Gold] = currencies[Currency.Gold] - currencyRequired;
			}
		}

		public bool HasTokensForLevel(GameAbilityData ability, int level)
		{
			// A requirement of -1 makes this return false whatever tokens are held.
			int tokensRequired = GameConstants.GetCardsRequired(level);
			int tokensCollected = snapOns[ability.ID].tokensCollected;

			return tokensRequired != -1 && tokensCollected >= tokensRequired;
		}

		public bool HasCurrencyForLevel(GameAbilityData ability, int level)
		{
			int circuitsRequired = GameConstants.GetLevelUpgradeCurrencyCost(level);

			return currencies[Currency.Gold] >= circuitsRequired;
		}

		public bool CanUpgradeLevel(GameAbilityData ability, int level)
		{
			return HasTokensForLevel(ability,level) && HasCurrencyForLevel(ability, level);
		}

		/// <summary>
		/// Check if the unit and player have the necessary materials to rarity up
		/// </summary>
		public bool CanUpgradeRarity(GameAbilityData ability, Rarity rarity)
		{
			int advancementTokensRequired = GameConstants.GetAdvancementTokensRequired(rarity);

			return (advancementTokensRequired != -1 && currencies[Currency.AdvancementTokens] >= advancementTokensRequired);
		}

		/// <summary>
		/// Reduce tokens and currency as necessary for level upgrade
		/// </summary>
		public void UpgradeCardLevel(GameAbilityData ability, int level)
		{
			// Applies the checks of CanUpgradeLevel inline, then moves the snap-on to level + 1
			// and deducts the gold. Example: at level 2, needing 20 tokens and 500 gold, holding
			// 25 and 600 leads to level 3 with 100 gold left.
			int tokensRequired = GameConstants.GetCardsRequired(level);
			int circuitsRequired = GameConstants.GetLevelUpgradeCurrencyCost(level);
			int tokensCollected = snapOns[ability.ID].tokensCollected;

			if (tokensRequired != -1 && tokensCollected >= tokensRequired && currencies[Currency.Gold] >= circuitsRequired)
			{
				snapOns[ability.ID].UpgradeLevel(level + 1, tokensRequired);
				currencies[Currency.Gold] = currencies[Currency.Gold] - circuitsRequired;
			}
		}

		public void UpgradeCardRarity(GameAbilityData ability, Rarity rarity)
		{
			// Moves to the next Rarity enum value, so rarities must be declared in upgrade order.
			// A cost of -1 blocks the upgrade.
			int amount = GameConstants.GetAdvancementTokensRequired(rarity);

			if (amount != -1 && currencies[Currency.AdvancementTokens] >= amount)
			{
				snapOns[ability.ID].UpgradeRarity(rarity + 1);
				currencies[Currency.AdvancementTokens] = currencies[Currency.AdvancementTokens] - amount;
			}
		}

		/// <summary>
		/// Check to see if player has enough tokens to unlock a character
		/// </summary>
		public bool CanUnlockCharacter(UnitName unitId)
		{
			// Compares all collected tokens with the requirement whether or not the character is
			// already unlocked, which is why UpgradeAvailable also checks unlocked. A unit that is
			// not owned returns false.
			Character character = null;
			Characters.TryGetValue(unitId, out character);
			if (character != null)
			{
				int amount = GameConstants.GetCharacterTokensRequired(unitId);
				return (character.tokensCollected >= amount);
			}
			return false;
		}

		/// <summary>
		/// Reduce tokens tokens as necessary for character unlock
		/// </summary>
		public void UnlockCharacter(GameContext context, UnitName unitId)
		{
			// Performs no token check of its own, so callers check CanUnlockCharacter first. The
			// required tokens are subtracted and any extra tokens stay with the character.
			Character character = Characters[unitId];
			character.Unlock(true);
			character.SetTokens(character.tokensCollected - GameConstants.GetCharacterTokensRequired(unitId));
		}


		#endregion

		#region TeamTab
		/// <summary>
		/// Only rejects a unit that is already in that team. The slot does not affect the answer.
		/// </summary>
		public bool CanEquipUnit(int teamId, int slotId, int unitId)
		{
			return !UnitEquipped(unitId, teamId);
		}

		/// <summary>
		/// A slot past the end appends, and any other slot replaces. Example: in a three-unit team,
		/// slot 3 appends a fourth unit while slot 1 replaces the second. The unit must exist in
		/// Characters, whose new flag is cleared on equip.
		/// </summary>
		public void EquipUnit(int teamId, int slotId, int unitId)
		{
			if (UnitEquipped(unitId, teamId))
			{
				return;
			}

			if (slotId > teams[(GameConstants.PLAYER_TEAM_LOADOUTS)teamId].Count - 1)
			{
				// Add Unit
				teams[(GameConstants.PLAYER_TEAM_LOADOUTS)teamId].Add((UnitName)unitId);
			}
			else
			{
				// Replace Unit
				teams[(GameConstants.PLAYER_TEAM_LOADOUTS)teamId][slotId] = (UnitName)unitId;
			}

			if (Characters[(UnitName)unitId].IsNew)
			{
				Characters[(UnitName)unitId].IsNew = false;
			}
		}

		public bool UnitEquipped(int unitID, int teamId)
		{
			return teams[(GameConstants.PLAYER_TEAM_LOADOUTS) teamId].Contains((UnitName) unitID);
		}

		/// <summary>
		/// Builds one entry per TEAM_1 unit listing its cards with energy above or below zero,
		/// taking level and rarity from the player's snap-ons. A card without a snap-on makes the
		/// lookup throw.
		/// </summary>
		public List<ArenaLeaderData> GetPlayerTeamLoadout(StaticData data)
		{
			//Build Loadout for Arena
			List<ArenaLeaderData> playerLoadout = new List<ArenaLeaderData>();

			foreach (var unitId in teams[GameConstants.PLAYER_TEAM_LOADOUTS.TEAM_1])
			{
				ArenaLeaderData arenaLeaderData = new ArenaLeaderData();
				arenaLeaderData.LeaderId = (int)unitId;
				if (data.allAbilities != null)
				{
					var found = data.allAbilities.abilities.Where(x => x.gameData.unitId == (int)unitId && x.gameData.energy != 0).ToList();
					foreach (var ability in found)
					{
						SnapOn sOn = snapOns[(int)ability.abilityId];
						var cdata = new CardData();
						cdata.Id = ability.abilityId;
						cdata.Level = sOn.level;
						cdata.Rarity = sOn.rarity;
						cdata.Leader = GameAbilityData.SpawnLeader(ability.gameData.attackType);
						arenaLeaderData.Cards.Add(cdata);
					}
				}
				playerLoadout.Add(arenaLeaderData);
			}

			return playerLoadout;
		}
		#endregion

		#region GenerateCrateRewards


		/// <summary>
		/// Example: with 4 locked crates, index 3 wraps to 0.
		/// </summary>
		public void NextLockedCrate()
		{
			// Get Next Locked Crate index, if reached max index then roll back to 0
			lockedCrateIndex = ((lockedCrateIndex + 1) % GameConstants.lockedCrates.Count);
		}

		/// <summary>
		/// Only the first clear of a mission newer than the recorded one advances progress and
		/// grants a crate: EASY missions with a crate override grant that crate, and all others
		/// grant a SUPPLY crate. Completing the chain's last mission advances the chain counter.
		/// Replays grant a WOODEN crate while the wooden cap allows it.
		/// </summary>
		public void SetLastCompletedStoryMission(GameContext context, DateTime commandTime, int currentMissionId, int currentMissionChainID, GameConstants.DifficultySetting difficulty, int lastMissionIdInCurrentMissionChain)
		{
			CrateStatic crateStaticAward = null;
			if (lastCompletedStoryMission[difficulty] < currentMissionId)
			{
				// Update Mission and increment Mission Chain (IF last mission in Mission Chain)
				var missionChainData = context.Data.allMissionChains.GetMissionChainData(currentMissionChainID);
				MissionStatic missionData = missionChainData.GetMission(currentMissionId);
				if (missionData != null)
				{
					// Grab Supply CrateStatic Type, we will use for automatic rewards
					if (missionData.gameData.crateOverride != null && difficulty == GameConstants.DifficultySetting.EASY)
					{
						crateStaticAward = missionData.gameData.crateOverride;
					}
					else
					{
						crateStaticAward = context.Data.allCrates.Get(CrateType.SUPPLY);
					}

				}
				lastCompletedStoryMission[difficulty] = currentMissionId;
				if (currentMissionId == lastMissionIdInCurrentMissionChain)
				{
					// The increment writes the dictionary entry, and the clamped value then
					// overwrites it. Example: with 5 chains and the counter at 4, it becomes 5 and
					// is clamped back to 4, the last valid index.
					lastCompletedMissionChain[difficulty] = Math.Min(++lastCompletedMissionChain[difficulty], context.Data.allMissionChains.missionchain.Count - 1);
					CurrentMissionChain = context.Data.allMissionChains.missionchain[lastCompletedMissionChain[difficulty]].gameData;
				}
			}
			else if (WoodenCratesAvailable())
			{
				crateStaticAward = context.Data.allCrates.Get(CrateType.WOODEN);
			}

			// RECEIVE REWARDS
			if (crateStaticAward != null)
			{
				// GenerateRewards has just emptied the rewards property, and AddReward merges each
				// roll back into it, so afterwards it holds exactly this crate's rewards. The
				// local name shadows that property only inside this block.
				var rewards = GenerateRewards(context, commandTime, crateStaticAward);
				foreach (var reward in rewards)
				{
					AddReward(context.Data, reward.Key, reward.Value, true);
				}
			}
		}

		public void SetLastCompletedArenaMission(int missionIndex, int result, int score)
		{
			ArenaMissionData mData = arenaMissions[missionIndex];
			mData.score = score;
			mData.result = result;
		}

		public void SetLastCompletedEventMission(GameContext context, DateTime commandTime, int eid, int missionId)
		{			
			// Completion of an event that is not tracked is ignored.
			if (eventMissionInfo.ContainsKey(eid))
			{
				var eventInfo = eventMissionInfo[eid];
				eventInfo.SetLastMissionCompleted(context, commandTime, eid, missionId);
			}
		}

		public void SetLastMissionChainUnlocked(GameConstants.DifficultySetting difficulty, int missionChainId)
		{
			lastMissionChainUnlocked[difficulty] = missionChainId;
		}

		public int GetLastMissionChainUnlocked(GameConstants.DifficultySetting difficulty)
		{
			return lastMissionChainUnlocked[difficulty];
		}

		/// <summary>
		/// Keys are stored as long, and this narrows the count to int.
		/// </summary>
		public int KeyCount()
		{
			return (int) currencies[Currency.Key];
		}

		public void SetTutorialCompleted(int id)
		{
			CompletedTutorials.AddUnique(id);
		}

		public SnapOn GetSnapOn (int abilityId)
		{
			if (snapOns.ContainsKey(abilityId)) {
				return snapOns [abilityId];
			}
			return null;
		}
		#endregion

		#region Starter Pack

		/// <summary>
		/// Adds one pack per static starter pack, each expiring STARTER_PACK_AVAILABILITY days
		/// after today's midnight by player time.
		/// </summary>
		public void AddStarterPack(StaticData data) 
		{
			for (int i = 0; i < data.allInAppPurchases.starterPacks.Count; ++i) 
			{
				StarterPackData newPack = new StarterPackData(data.allInAppPurchases.starterPacks[i].gameData.ID, PlayerTime.Now.Date.AddDays(GameConstants.STARTER_PACK_AVAILABILITY));
				activeStarterPacks.Add(newPack);
			}
		}

		#endregion

		#region Avatar Border

		/// <summary>
		/// Returns if the id was not already in the list
		/// </summary>
		public bool AddAvatarBorder(int id)
		{
			return avatarBorders.AddUnique(id);
		}

		public bool AvatarBorderCollected(int id)
		{
			return avatarBorders.Contains(id);
		}

		#endregion

		/// <summary>
		/// Seeded from the command time, so the same time always yields the same deals. Without
		/// static deals it returns before clearing the existing ones. One roll from 0 to 99 decides
		/// whether the first deal is special. Each reward in a generated crate becomes one deal,
		/// and nonSpecialIndex advances per deal, so the next loop pass uses the next non-special
		/// entry.
		/// </summary>
		public void GenerateDailyDeals(GameContext context, DateTime commandTime)
		{
			System.Random random = new System.Random((int)commandTime.EpochMilliseconds());
			List<DailyDealStatic> dailyDealStatic = context.Data.allInAppPurchases.dailyDeals;

			if (dailyDealStatic == null || dailyDealStatic.Count == 0)
			{
				return;
			}

			dailyDeals.dailies.Clear();

			// Random Value to see if our special daily deal caters to this random number.
			int randomNumber = random.Next(0, 100);

			// Get List of Special/NonSpecial Daily Deals
			List<DailyDealStatic> specialDailyDealList = context.Data.allInAppPurchases.dailyDeals.FindAll(x => x.gameData.isSpecial == true).ToList();
			List<DailyDealStatic> nonSpecialDailyDealList = context.Data.allInAppPurchases.dailyDeals.FindAll(x => x.gameData.isSpecial == false).ToList();

			int nonSpecialIndex = 0;
			while (dailyDeals.dailies.Count < GameConstants.NUM_DAILY_DEALS)
			{
				Dictionary<RewardData, RewardAmount> generatedRewards = null;
				int dailyKey = -1;
				int rewardAmount = 1;
				// Drawn on every pass even when unused. Moving or removing this draw would shift
				// every later random value and change the deals produced for a given seed.
				int randomSpecialIndex = random.Next(0, specialDailyDealList.Count);
				if (nonSpecialIndex == 0 && randomNumber < GameConstants.SPECIAL_DAILY_DEAL_CHANCE)
				{
					generatedRewards = GenerateRewards
					(
						context,
						random,
						specialDailyDealList[randomSpecialIndex].gameData.crate,
						UnitName.NONE,
						specialDailyDealList[randomSpecialIndex].gameData.dailyDealKey
					);
				}
				else if (nonSpecialIndex < nonSpecialDailyDealList.Count)
				{
					// The daily key picks which crate data the roll uses. Example, if the special
					// chance were 20: a roll of 57 uses key 1 for every deal, while a roll of 13
					// makes the first deal special and uses key 2 for the rest.
					generatedRewards = GenerateRewards
					(
						context,
						random,
						nonSpecialDailyDealList[nonSpecialIndex].gameData.crate,
						UnitName.NONE,
						randomNumber >= GameConstants.SPECIAL_DAILY_DEAL_CHANCE ? 1 : 2
					);
				}
				foreach (var reward in generatedRewards)
				{
					// A special deal takes its amount from the rolled base amount, while a
					// non-special deal uses the fixed rewardAmount of its static entry.
					if (nonSpecialIndex == 0 && randomNumber < GameConstants.SPECIAL_DAILY_DEAL_CHANCE)
					{
						dailyKey = specialDailyDealList[randomSpecialIndex].gameData.ID;
						rewardAmount = reward.Value.baseAmount;
					}
					else
					{
						dailyKey = nonSpecialDailyDealList[nonSpecialIndex].gameData.ID;
						rewardAmount = nonSpecialDailyDealList[nonSpecialIndex].gameData.rewardAmount;
					}
					DailyDeal deal = new DailyDeal(nonSpecialIndex, dailyKey, reward.Key.ID, rewardAmount, false);
					dailyDeals.dailies.Add(deal);
					nonSpecialIndex++;
				}
			}

			dailyDeals.resetExpiry(commandTime);
		}

		/// <summary>
		/// Seeded from the command time. GenerateAllAchievements runs first and calls
		/// SetActive(permanent) on every achievement. Each non-permanent goal that is inactive
		/// after that, and whose current tier pays DYNORE, ADVANCEMENT_TOKENS or GOLD, joins that
		/// currency's group. Every non-permanent goal is then reset. At most one goal per group is
		/// activated, drawn in the order dynore, advancement tokens, gold.
		/// </summary>
		public void GenerateDailyGoals(GameContext context, DateTime commandTime)
		{
			System.Random random = new System.Random((int)commandTime.EpochMilliseconds());

			GenerateAllAchievements(context);

			//get a list of 3 random tiers of achievements that are not permanent and are not already on cooldown
			List<AchievementDataStatic> goals = context.Data.allAchievements.achievements.Where(x => !x.gameData.permanent).ToList();

			//selecting 1 random achievement for each type of currency rewards
			List<Achievement> goldGoals = new List<Achievement>();
			List<Achievement> advTokensGoals = new List<Achievement>();
			List<Achievement> dynoreGoals = new List<Achievement>();

			foreach (var goal in goals)
			{			
				Achievement goalValue = Achievements.Values.FirstOrDefault(x => x.achievementID == goal.gameData.ID);
				if (goalValue != null)
				{
					if (!goalValue.active) {
						var rewardData = goal.getReward(goalValue.tier);
						if (rewardData.Key != null) {
							if (rewardData.Key.gameData.type == RewardType.DYNORE) {
								dynoreGoals.Add(goalValue);
							} else if (rewardData.Key.gameData.type == RewardType.ADVANCEMENT_TOKENS) {
								advTokensGoals.Add(goalValue);
							}else if (rewardData.Key.gameData.type == RewardType.GOLD) {
								goldGoals.Add(goalValue);
							}
						}
					}
					goalValue.ResetAchievement();
				}
			}

			if (dynoreGoals.Count > 0)
			{
				int dailyDynoreIndex = random.Next(0, dynoreGoals.Count);
				var dynore = dynoreGoals[dailyDynoreIndex];
				dynore.SetActive(true);
			}
			if (advTokensGoals.Count > 0)
			{
				int dailyAdvTokensIndex = random.Next(0, advTokensGoals.Count);
				var advTokens = advTokensGoals[dailyAdvTokensIndex];
				advTokens.SetActive(true);
			}
			if (goldGoals.Count > 0)
			{
				int dailyGoldIndex = random.Next(0, goldGoals.Count);
				var gold = goldGoals[dailyGoldIndex];
				gold.SetActive(true);
			}
		}

		/// <summary>
		/// Recreates the dictionary if deserialization left it null. It then adds or refreshes one
		/// entry per static achievement and sets each one active exactly when its goal is
		/// permanent.
		/// </summary>
		public void GenerateAllAchievements(GameContext context)
		{
			if (Achievements == null)
			{
				Achievements = new Dictionary<int, Achievement>();
			}
			//adding permanent goals the first time if theyre not already there.
			foreach (var goal in context.Data.allAchievements.achievements)
			{
				Achievement ach = AddAchievement(goal.gameData.ID, goal.gameData.TierAmount, (int)goal.gameData.achievementType, (int)goal.gameData.AbilityId);
				ach.SetActive(goal.gameData.permanent);
			}
		}

		/// <summary>
		/// Returns without changes if no daily mission chain exists. Otherwise it clears the
		/// missions, resets that chain's event attempt data, and creates NUM_DAILY_MISSIONS
		/// missions whose levels step up from max(1, level - 2). Example: at level 10 and three
		/// missions, levels 8, 9 and 10.
		/// </summary>
		public void GenerateDailyMissions(GameContext context, DateTime commandTime)
		{
            System.Random random = new System.Random((int)commandTime.EpochMilliseconds());
			var schedule = context.Data.allEventMissionChains.GetMissionChainStatic(MissionChainData.MissionType.DAILY_MISSIONS);
			if (schedule == null)
			{
				return;
			}

			dailyMissions.Clear();

			if (eventMissionInfo.ContainsKey(schedule.gameData.ID))
			{
				eventMissionInfo[schedule.gameData.ID].Reset();
			}

			int randomLevel = Math.Max(1, level - 2);
			for (int i = 0; i < GameConstants.NUM_DAILY_MISSIONS; ++i)
			{
				// Get Mission Chain
				int randomMissionChain = random.Next(1, lastCompletedMissionChain[GameConstants.DifficultySetting.EASY] + 1);
				MissionChainData missionChain = context.Data.allMissionChains.GetMissionChainData(randomMissionChain);

				// Get Random Mission
				bool hasBoss = i == GameConstants.NUM_DAILY_MISSIONS - 1;
				List<MissionStatic> missions = missionChain.missionStatics.Where(x => x.gameData.battleMode != GameState.BattleMode.VIP).ToList();
				int randomMissionIndex = random.Next(0, missions.Count);
				MissionStatic mission = missions[randomMissionIndex];
				// The pick is made among non-VIP missions, and IndexOf turns it back into a
				// position in the unfiltered missionStatics, which is what DailyMission stores.
				randomMissionIndex = missionChain.missionStatics.ToList().IndexOf(mission);

				// Force a boss for the last challenge
				if (hasBoss)
				{
					randomMissionIndex = 0;
					bool hasBossMission = false;
					// For the final mission the random pick is discarded. It takes the first
					// mission with a boss in any opponent wave, and if the chain has none, it
					// draws another chain and scans again until one is found.
					do
					{
						foreach (MissionStatic mis in missionChain.missionStatics)
						{
							hasBossMission = mis.gameData.opponent.waves.Where(x => x.characterLoadouts.Where(y => y.boss == true).Count() > 0).Count() > 0;

							if (hasBossMission)
							{
								break;
							}

							randomMissionIndex++;
						}

						if (!hasBossMission)
						{
							// No Bosses found, try again!
							randomMissionIndex = 0;
							randomMissionChain = random.Next(1, lastCompletedMissionChain[GameConstants.DifficultySetting.EASY] + 1);
							missionChain = context.Data.allMissionChains.GetMissionChainData(randomMissionChain);
						}
					} while (!hasBossMission);
				}

				// Create Daily Mission
				DailyMission dailyMission = new DailyMission(i, randomMissionChain, randomMissionIndex, randomLevel + i);
				dailyMissions.Add(dailyMission);
			}

			// Uses the player's current date rather than commandTime, which GetDailyMissions
			// compares with the schedule's previous start.
			lastCreatedDailyMissions = PlayerTime.Now.Date;
		}

		public bool CanRefillEventAttempts()
		{
			return currencies[Currency.Dynore] >= GameConstants.REFILL_EVENT_ATTEMPTS;
		}

		/// <summary>
		/// Deducts without checking, so callers confirm CanRefillEventAttempts first.
		/// </summary>
		public void RefillEventAttempts(int eventId)
		{
			currencies[Currency.Dynore] = currencies[Currency.Dynore] - GameConstants.REFILL_EVENT_ATTEMPTS;
			eventMissionInfo[eventId].RefillDailyAttempts();
		}

		public ArenaMissionData GetArenaMission(int index)
		{
			return arenaMissions[index];
		}

		public void SetArenaMissionOpponents(int index, List<ArenaOpponentData> opponents)
		{
			arenaMissions[index].opponents = opponents;
		}

		public bool CanRefillArenaCards()
		{
			return currencies[Currency.Dynore] >= GameConstants.REFILL_ARENA_CARDS_COST;
		}

		/// <summary>
		/// Sets cards to the maximum rather than adding to them, so the cost is the same however
		/// many remain.
		/// </summary>
		public void RefillArenaCards()
		{
			currencies[Currency.Dynore] = currencies[Currency.Dynore] - GameConstants.REFILL_ARENA_CARDS_COST;
			currencies[Currency.ArenaCards] = GameConstants.MAX_ARENA_CARDS;
		}

		public bool CanEnterArena()
		{
			return currencies[Currency.ArenaCards] >= GameConstants.ARENA_PLAY_COST;
		}

		public void EnterArena()
		{
			currencies[Currency.ArenaCards] = currencies[Currency.ArenaCards] - GameConstants.ARENA_PLAY_COST;
		}

		#region Character Event Rewards

		public void GenerateCharacterEventRewards(UnitName uid)
		{
			if (Characters.ContainsKey(uid))
			{
			}
		}

		#endregion

		#region GenerateCrateRewards

		public Dictionary<RewardData, RewardAmount> GenerateRewards(GameContext context, DateTime commandTime, CrateStatic crateStatic, UnitName uid = UnitName.NONE, int dailyKey = -1)
		{
			// Seeds a new generator from the command time so the same command reproduces the same
			// crate.
			return GenerateRewards(context, new System.Random((int)commandTime.EpochMilliseconds()), crateStatic, uid, dailyKey);
		}

		/// <summary>
		/// Records the crate type, clears rewards, and chooses crate data by player level, or by
		/// dailyKey when it is 0 or more. Rewards are gathered in per-kind buckets in this order:
		/// guaranteed, locked-crate key, random tech, XP, hard currency, soft currency with
		/// subscription bonus, and character tokens. Crate achievements advance, then the buckets
		/// merge into one result. The order of random draws sets the outcome for a given seed.
		/// </summary>
		public Dictionary<RewardData, RewardAmount> GenerateRewards(GameContext context, System.Random random, CrateStatic crateStatic, UnitName uid = UnitName.NONE, int dailyKey = -1)
		{
			crateType = crateStatic.Type;
			ClearRewards();
			CrateData tiers = dailyKey < 0 ? crateStatic.getGameData(level) : crateStatic.getGameData(dailyKey);
			// Rewards that are valid for the logged in player
			var soft = new Dictionary<RewardData, RewardAmount>();
			var hard = new Dictionary<RewardData, RewardAmount>();
			var keys = new Dictionary<RewardData, RewardAmount>();
			var exp = new Dictionary<RewardData, RewardAmount>();
			var advancement = new Dictionary<RewardData, RewardAmount>();
			var techTokens = new Dictionary<RewardData, RewardAmount>();
			var charTokens = new Dictionary<RewardData, RewardAmount>();
			var generatedRewards = new Dictionary<RewardData, RewardAmount>();

			// techTotal is how many tech tokens remain to roll after the guaranteed ones, and
			// numTechTypes caps how many distinct techs are aimed for.
			int techTotal = tiers.TotalSnapOns;
			int numTechTypes = tiers.TotalSnapOnTypes;
			int charTotal = tiers.TotalPossibleCharacterToken;
			int numTechGiven = 0;
			RewardStatic newCharacterToken = null;

			// Get Guaranteed Rewards
			foreach (var x in tiers.GuaranteedRewards)
			{
				// We should never guarantee a reward that can never be obtained by the player
				switch (x.Key.gameData.type)
				{
					case RewardType.SNAPON_TOKEN:
						// Example: a crate of 10 tech tokens guaranteeing 3 of one tech leaves 7
						// to roll with 1 type already given.
						numTechGiven += 1;
						techTotal -= x.Value;
						techTokens.Add(x.Key.gameData, new RewardAmount{baseAmount=x.Value});
						break;
					case RewardType.DYNORE:
						hard.Add(x.Key.gameData, new RewardAmount{baseAmount=x.Value});
						break;
					case RewardType.XP:
						exp.Add(x.Key.gameData, new RewardAmount{baseAmount=x.Value});
						break;
					case RewardType.GOLD:
						soft.Add(x.Key.gameData, new RewardAmount{baseAmount=x.Value});
						break;
					case RewardType.CHARACTER_TOKEN:
						// A guaranteed character token is granted only while the character still
						// needs tokens. It then becomes the character that
						// GetCharacterTokenRewards keeps feeding, and it reduces the random
						// character token budget.
						if (CharacterTokensNeeded(x.Key.gameData, generatedRewards)) {
							newCharacterToken = x.Key;
							charTotal -= x.Value;
							charTokens.Add(x.Key.gameData, new RewardAmount{baseAmount=x.Value});
						}
						break;
					case RewardType.ADVANCEMENT_TOKENS:
						advancement.Add(x.Key.gameData, new RewardAmount{baseAmount=x.Value});
						break;
				}
			}

			// Get Locked Crate Rewards
			if (tiers.KeyDropRate > 0f)
			{
				// KeyDropRate only gates this step, and no roll is made. One key is added whenever
				// the player holds fewer keys than the current locked crate needs.
				CrateStatic lockedCrateStatic = context.Data.allCrates.Get(GameConstants.lockedCrates[lockedCrateIndex]);
				bool randomLockedCrateReward = KeyCount() < lockedCrateStatic.NumKeysRequired;

				if (randomLockedCrateReward)
				{
					generatedRewards.Add(context.Data.allRewards.rewards.First(x => x.gameData.IsCrateKey()).gameData, new RewardAmount{baseAmount=1});
					UpdateAchievementAmount(context.Data, (int)AchievementData.AchievementId.GOAL_PLAY_DAILY_MISSIONS, 1); // 102
				}
			}

			// Get Random Tech Rewards
			if (techTotal > 0)
			{
				// Create list of all characterIds that current is current character
				List<AbilityId> characterAbilities = new List<AbilityId>();
				// Eligible techs belong to owned, unlocked characters (only uid when it is given)
				// and have positive energy. The reward filter below also requires an existing
				// snap-on under MAX_CARD_LEVEL.
				var found = context.Data.allAbilities.abilities.Where(x => Characters.ContainsKey(x.unitId) && (uid == UnitName.NONE || x.unitId == uid) && Characters[x.unitId].unlocked && x.gameData.energy > 0).ToList();
				foreach (var ability in found)
				{
					characterAbilities.Add(ability.abilityId);
				}
				// Get all Snapon available rewards
				RewardStatic[] snapOnRewards = context.Data.allRewards.rewards.Where(x => x.gameData.IsTech()
					 && snapOns.ContainsKey((int) x.gameData.abilityId)
				     && snapOns[(int) x.gameData.abilityId].level < GameConstants.MAX_CARD_LEVEL && x.gameData.abilityId != AbilityId.NONE && characterAbilities.Contains(x.gameData.abilityId)).ToArray();

				// Collects only techs first introduced by this random pass; guaranteed techs are
				// excluded. Only these can receive a bonus rarity below.
				List<RewardData> bonusRewards = new List<RewardData>();
				if (snapOnRewards.Count() > 0)
				{
					// For all the techTokens we have to generate
					for (int i = 0; i < techTotal; ++i)
					{
						RewardStatic snapon = null;
						// While fewer distinct techs than numTechTypes have been given, a new tech
						// is requested, and after that the rolls reinforce techs already chosen.
						// Example: 2 types with 1 guaranteed means the first roll adds a second
						// tech and the rest repeat those two.
						GetNewSnapOnToken(Rarity.BASIC, random, snapOnRewards, numTechGiven, numTechGiven < numTechTypes, techTokens, out snapon);

						// IF truly null, no more valid snaponables can be returned
						if (snapon != null)
						{
							if (!techTokens.ContainsKey(snapon.gameData))
							{
								bonusRewards.Add(snapon.gameData);
								numTechGiven += 1;
							}

							if (techTokens.ContainsKey(snapon.gameData))
							{
								techTokens[snapon.gameData].baseAmount += 1;
							}
							else
							{
								techTokens.Add(snapon.gameData, new RewardAmount{baseAmount=1});
							}
						}
					}

					foreach (RewardData r in bonusRewards)
					{
						int bonusTechPercent = 0;
						Rarity rarity = Rarity.AWESOME;
						// One draw per bonus tech is checked against the thresholds in order,
						// MEGA_EPIC, then EPIC, then AWESOME, and the first one it falls under
						// wins. Example, with thresholds 0.01, 0.05 and 0.2: 0.03 gives EPIC, and
						// 0.5 gives no bonus.
						double d = random.NextDouble();
						if (d <= GameConstants.BONUS_TECH_MEGA_EPIC_CHANCE)
						{
							bonusTechPercent = GameConstants.BONUS_TECH_MEGA_EPIC_REWARD;
							rarity = Rarity.MEGA_EPIC;
						}
						else if (d <= GameConstants.BONUS_TECH_EPIC_CHANCE)
						{
							bonusTechPercent = GameConstants.BONUS_TECH_EPIC_REWARD;
							rarity = Rarity.EPIC;
						}
						else if (d <= GameConstants.BONUS_TECH_AWESOME_CHANCE)
						{
							bonusTechPercent = GameConstants.BONUS_TECH_AWESOME_REWARD;
							rarity = Rarity.AWESOME;
						}

						if (bonusTechPercent > 0)
						{
							techTokens[r].bonusAmount = bonusTechPercent;
							techTokens[r].bonusRarity = rarity;
						}
					}
				}
			}

			// Next excludes its upper bound, so the +1 makes maxXP itself possible. A range that
			// yields 0 adds no XP reward.
			int experience = random.Next(tiers.minXP, tiers.maxXP + 1);

			// Give XP
			if (experience > 0)
			{
				exp.Add(context.Data.allRewards.rewards.First(x => x.gameData.IsXP()).gameData, new RewardAmount{baseAmount=experience});
			}

			// Give Dyno
			if (tiers.HardCurrency > 0)
			{
				hard.Add(context.Data.allRewards.rewards.First(x => x.gameData.IsDynore()).gameData, new RewardAmount{baseAmount=tiers.HardCurrency});
			}

			// Give Soft Currency
			int baseCurrency = tiers.SoftCurrency;
			int bonusCurrency = 0;

			// Give Subscription Bonus
			if (this.subscription.IsActive() && subscription.rewards.passiveReward.rewardType == RewardType.GOLD)
			{
				// Convert.ToInt32 rounds halves to even. Example: 150 gold at a 0.25 scalar gives
				// 37.5, which rounds to 38, while 50 gives 12.5, which rounds to 12.
				bonusCurrency = (Convert.ToInt32(baseCurrency * subscription.rewards.passiveReward.scalar));
			}

			if (baseCurrency > 0)
			{
				soft.Add(context.Data.allRewards.rewards.First(x => x.gameData.IsCircuit()).gameData, new RewardAmount(baseCurrency, bonusCurrency));
			}

			// Chance to give Character Tokens
			double randomCharTokenChance = random.NextDouble();
			// One roll decides whether any character tokens are given. The draw happens even when
			// charTotal is 0, which keeps later draws at the same positions in the sequence.
			float randomCharTokenRate = tiers.CharacterTokenRate; 
			if (charTotal > 0 && randomCharTokenChance <= randomCharTokenRate)
			{
				float newCharacterTokenRate = tiers.NewCharacterTokenRate;
				charTokens = GetCharacterTokenRewards(context, random, charTotal, newCharacterToken, charTokens, uid, newCharacterTokenRate);
			}
			
			// Update Achievement Milestones
			CrateType id = crateStatic.Type;
			// Only these crate types advance goals. Wooden crates also raise numWoodenCrates, and
			// others such as SUPPLY advance nothing here.
			switch (id)
			{
				case CrateType.WOODEN:
					numWoodenCrates += 1;
					UpdateAchievementAmount(context.Data, (int)AchievementData.AchievementId.GOAL_OPEN_WOODEN_CRATE, 1); // 100
					break;
				case CrateType.BASIC:
					UpdateAchievementAmount(context.Data, (int)AchievementData.AchievementId.OPEN_BASIC_CRATES, 1); // 1002
					break;
				case CrateType.COMMON:
					UpdateAchievementAmount(context.Data, (int)AchievementData.AchievementId.OPEN_COMMON_CRATES, 1); // 1003
					break;
				case CrateType.AWESOME:
					UpdateAchievementAmount(context.Data, (int)AchievementData.AchievementId.OPEN_AWESOME_CRATES, 1); // 1004
					break;
				case CrateType.EPIC:
					UpdateAchievementAmount(context.Data, (int)AchievementData.AchievementId.OPEN_EPIC_CRATES, 1); // 1005
					break;
				case CrateType.MEGA_EPIC:
					UpdateAchievementAmount(context.Data, (int)AchievementData.AchievementId.OPEN_MEGAEPIC_CRATES, 1); // 1006
					break;
			}

			// Combine generated rewards into one dictionary
			foreach (var x in techTokens)
			{
				// Dictionary.Add throws on a repeated key, so a reward must appear in only one
				// bucket and not also as the key reward already in generatedRewards.
				generatedRewards.Add(x.Key, x.Value);
			}
			foreach (var x in exp)
			{
				generatedRewards.Add(x.Key, x.Value);
			}
			foreach (var x in hard)
			{
				generatedRewards.Add(x.Key, x.Value);
			}
			foreach (var x in soft)
			{
				generatedRewards.Add(x.Key, x.Value);
			}
			foreach (var x in charTokens)
			{
				generatedRewards.Add(x.Key, x.Value);
			}
			foreach (var x in advancement)
			{
				generatedRewards.Add(x.Key, x.Value);
			}

			return generatedRewards;
		}

		/// <summary>
		/// A new tech is chosen only when uniqueness is requested and fewer types have been given
		/// than are available. Otherwise the pick is among techs already rewarded. Example: with 3
		/// techs available and 3 given, only repeats are possible. An empty pool yields null.
		/// </summary>
		private void GetNewSnapOnToken(Rarity rarity, System.Random random, RewardStatic[] availableSnapOns, int numSOTypes, bool uniqueSnapOn, Dictionary<RewardData, RewardAmount> generatedRewards, out RewardStatic result)
		{
			// When there  aren't enough types of techTokens we want to give bonus tokens instead
			bool newSnapOn = uniqueSnapOn && (numSOTypes < availableSnapOns.Length);
			RewardStatic[] tokensAvailable = availableSnapOns.Where(x => ((newSnapOn && !generatedRewards.ContainsKey(x.gameData)) || (!newSnapOn && generatedRewards.ContainsKey(x.gameData)))).ToArray();

			if (tokensAvailable.Length > 0)
			{
				result = tokensAvailable[random.Next(0, tokensAvailable.Length)];
			}
			else
			{
				result = null;
			}
		}

		/// <summary>
		/// Rolls maxCharacterTokens tokens one at a time. The current character persists between
		/// rolls, so tokens stack on one character until it no longer needs any. Example: a locked
		/// character needing 10 and holding 8 takes 2 tokens, then the next roll switches to
		/// another needed character.
		/// </summary>
		public Dictionary<RewardData, RewardAmount> GetCharacterTokenRewards(GameContext context, System.Random random, int maxCharacterTokens, RewardStatic characterToken, Dictionary<RewardData, RewardAmount> generatedRewards, UnitName uid = UnitName.NONE, float newCharacterTokenChance = 0)
		{
			double getNewCharTokens = 0;
			// The pool holds every character token reward, limited to uid when one is given.
			RewardStatic[] tokensAvailable = context.Data.allRewards.rewards.Where(x => x.gameData.IsCharacterToken() && (uid == UnitName.NONE || uid == x.gameData.characterId)).ToArray();
			for (int i = 0; i < maxCharacterTokens; ++i)
			{
				getNewCharTokens = random.NextDouble();

				// A brand-new character is tried only when none is being fed yet and the roll is
				// at or under the chance.
				if (characterToken == null && getNewCharTokens <= newCharacterTokenChance)
				{
					// Get Random Character Token Reward
					GetNewCharacterToken(tokensAvailable, random, generatedRewards, out characterToken);
				}

				// if null, then pick an existing valid character token to give
				if (characterToken == null || characterToken != null && !CharacterTokensNeeded(characterToken.gameData, generatedRewards))
				{
					characterToken = null;
					GetAvailableCharacterTokens(tokensAvailable, random, generatedRewards, out characterToken);		
				}

				if(characterToken != null)
				{
					if (generatedRewards.ContainsKey(characterToken.gameData))
					{
						generatedRewards[characterToken.gameData].baseAmount += 1;
					}
					else
					{
						generatedRewards.Add(characterToken.gameData, new RewardAmount{baseAmount=1});
					}
				}
			}
			return generatedRewards;
		}

		private void GetNewCharacterToken(RewardStatic[] characters, System.Random random, Dictionary<RewardData, RewardAmount> generatedRewards, out RewardStatic result)
		{
			// Get a new Character First
			RewardStatic[] tokensAvailable = characters.Where(x => !Characters.ContainsKey(x.gameData.characterId) && !generatedRewards.ContainsKey(x.gameData)).ToArray();
			if (tokensAvailable.Length > 0)
			{
				result = tokensAvailable[random.Next(0, tokensAvailable.Length)];
			}
			else
			{
				result = null;
			}
		}

		public void GetAvailableCharacterTokens(RewardStatic[] characters, System.Random random, Dictionary<RewardData, RewardAmount> generatedRewards, out RewardStatic result)
		{
			// Get All available, Use All Necessary --- First available pass 
			RewardStatic[] tokensAvailable = characters.Where(x => CharacterTokensNeeded(x.gameData, generatedRewards) || IsNewCharacter(x.gameData.characterId, x.gameData, generatedRewards)).ToArray();
			if (tokensAvailable.Length > 0)
			{
				result = tokensAvailable[random.Next(0, tokensAvailable.Length)];
			}
			else
			{
				result = null;
			}
		}

		/// <summary>
		/// Owned unlocked characters count as already having the full requirement, so they never
		/// need tokens. Locked ones count their collected tokens, and unowned ones count 0. Tokens
		/// already generated in this crate are added. Example: requirement 10, holding 6 locked, 3
		/// generated: 9 &lt; 10 is true; with one more it is false.
		/// </summary>
		private bool CharacterTokensNeeded(RewardData data, Dictionary<RewardData, RewardAmount> generatedRewards)
		{
			int charTokensRequired = GameConstants.GetCharacterTokensRequired(data.characterId);
			int tokens = 0;
			int playerTokens = 0;

			Character c = Characters.FirstOrDefault(x => x.Key == data.characterId).Value;
			if (c != null)
			{
				// If we don't have the unit lets us the amount we already have plus the new rewards
				playerTokens = !c.unlocked ? c.tokensCollected : charTokensRequired;
			}

			// FirstOrDefault on the dictionary returns a default pair with a null Key when the
			// reward is absent, which is what this check detects.
			var found = generatedRewards.FirstOrDefault(x => x.Key == data);
			if (found.Key != null)
			{
				tokens = generatedRewards.FirstOrDefault(x => x.Key == data).Value.totalRewards();
			}
			return (playerTokens + tokens) < charTokensRequired;
		}

		private bool IsNewCharacter(UnitName characterId, RewardData data, Dictionary<RewardData, RewardAmount> generatedRewards)
		{
			// If player doesn't have character but the new rewards do
			return !Characters.ContainsKey(characterId) && generatedRewards.ContainsKey(data);
		}
		#endregion

		#region Public Methods

		public void ClearRewards()
		{
			rewards.Clear();
		}

		public bool RewardsExist()
		{
			return (rewards.Count > 0);
		}

		/// <summary>
		/// Caps the wooden crates granted for replayed story missions at MAX_WOODEN_CRATES over the
		/// account's lifetime.
		/// </summary>
		internal bool WoodenCratesAvailable()
		{
			return numWoodenCrates < GameConstants.MAX_WOODEN_CRATES;
		}

		#endregion

		/// <summary>
		/// Grab individual player data stream of local player state for analytics client
		/// </summary>
		/// <param name="context">Game server context</param>
		/// <returns>JObject of player metrics info</returns>
		public JObject GetPlayerMetricsInfo(GameContext context)
		{
			// Maps each currency to a fixed key. Currencies without a case all write "unknown", so
			// only the last one enumerated remains there. XP here is experience within the current
			// level.
			JObject playerMetricsInfo = new JObject();
			foreach (var currency in currencies)
			{
				switch (currency.Key)
				{
					case Currency.AdvancementTokens:
						playerMetricsInfo["tokens"] = currency.Value;
						break;
					case Currency.ArenaCards:
						playerMetricsInfo["arena_cards"] = currency.Value;
						break;
					case Currency.Dynore:
						playerMetricsInfo["dynore"] = currency.Value;
						break;
					case Currency.Gold:
						playerMetricsInfo["gold"] = currency.Value;
						break;
					case Currency.Key:
						playerMetricsInfo["keys"] = currency.Value;
						break;
					default:
						playerMetricsInfo["unknown"] = currency.Value;
						break;
				}
			}

			playerMetricsInfo["level"] = (int)level;
			playerMetricsInfo["xp"] = (int)XP;

			return playerMetricsInfo;
		}
	}
}
