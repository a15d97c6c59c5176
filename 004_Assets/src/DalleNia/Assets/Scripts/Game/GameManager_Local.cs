/*
 * Runs one local battle from loading to result screen. InitializeMission requests unit prefabs,
 * enemy materials and ability effect prefabs through promises and caches them in dictionaries.
 * GameLoopCo then steps through entrance, round start, round play and round end, and each phase
 * waits for the shared pause flag to clear. Update advances GameStateManager in fixed logic ticks
 * and interpolates each UnitAvatar between LastState and CurrentState. Simulation events reach the
 * avatars through handlers keyed by game unit id in unitAvatars. SetupCo must run before Init,
 * because Init reads the currentLoadout that SetupCo copies and calls StartGame.
 */
using RSG;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FixMath.NET;
using RentaLia.BI;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.Audio;
using DalleNia.State;
using DalleNia.Events;
using DalleNia.Tutorial;
using DalleNia.Shared;
using DalleNia.UI;

namespace DalleNia
{
    public partial class GameManager_Local : MonoBehaviour
    {
		/// <summary>
		/// Assigned in Awake, so it points at the most recently awakened instance;
		/// returnGhostPrefab and IsValidPosition go through it rather than through this.
		/// </summary>
		public static GameManager_Local Instance { get; private set; }
		/// <summary>
		/// Index into playerControllers chosen by getPlayerHudIndexBasedOnTeam: the team equal to
		/// playerTeam maps to PLAYER (0), every other team to OPPONENT (1).
		/// </summary>
		public enum PLAYER_HUD_INDEX
		{
			PLAYER = 0,
			OPPONENT = 1
		}

		/// <summary>
		/// Number of UnitHud objects pre-instantiated and parked inactive by InitializeMission;
		/// GetUnitHud creates more when every pooled one is claimed, so this is a starting size,
		/// not a cap.
		/// </summary>
		public const int UNIT_HUD_POOL_SIZE = 30;
		public InGameHud hud;
		public AudioClip winMusic, lossMusic;
		/// <summary>
		/// Resolves to null whenever no AudioManager exists; OnDestroy checks for that before
		/// clearing its exposed parameters.
		/// </summary>
		public AudioMixer gamePlayAudioMixer {
			get {
                if (AudioManager.Exists)
                {
                    return AudioManager.Instance.gameMixer;
                }
                else
                {
                    return null;
                }
			}
		}

        /// <summary>
        /// Set to -1 by StartGame, meaning no result yet, and filled from GetWinningTeam in
        /// RoundEndingCo; RoundOver tests it against zero, and the end-of-battle menus, music and
        /// scene choice all branch on it.
        /// </summary>
        public int WinningTeam { get; private set; }
		/// <summary>
		/// Only AutoPlayChange writes true or false here; Init resets it to false.
		/// </summary>
		public bool AutoPlay { get; private set; }
		/// <summary>
		/// Indexed by GameConstants.PLAYER_TEAM and ENEMY_TEAM; LoadAbilities casts the enemy slot
		/// to PlayerAI_Local, and AutoPlayChange can replace the player slot with playerAIHolder.
		/// </summary>
		public Player_Local[] playerSlots;
		/// <summary>
		/// Spare controller that AutoPlayChange swaps into slot 0; after a swap this field holds
		/// the displaced original player instead.
		/// </summary>
		public Player_Local playerAIHolder;
		public UnitDataList unitData;
		public LeaderBonusDataList leaderBonusData;
		public AbilityDataList abilityData;
		public GameConstantsData constantsData;
		public VictoryDroneMenu victoryMenu;
		public DroneMenu lossMenu;

		/// <summary>
		/// Team treated as the local side when mapping teams to HUD indexes, checking entrance
		/// animations and sizing the drop zone.
		/// </summary>
		[NonSerialized]
		public int playerTeam;

		/// <summary>
		/// Seeds gameRandom in Awake, but SetupCo overwrites it with a fresh random seed, so an
		/// inspector value only affects anything before SetupCo runs. gameRandom is used here to
		/// vary sound pitch.
		/// </summary>
		public int RandomSeed;
		[NonSerialized]
		public System.Random gameRandom;

		// Test
		public Test.GameStateDebug gameStateDebug;

		/// <summary>
		/// Copied from AccountManager.Current in SetupCo; InitializeMission, Init, LoadAbilities
		/// and OnUnitStateChanged all read it, so it must be set before any of them run.
		/// </summary>
		[NonSerialized, ShowInInspector, HideInEditorMode]
		public Loadout currentLoadout;

        /// <summary>
        /// Init adds the player controller first and the enemy second, so index 0 is the player and
        /// 1 the enemy; RoundStartingCo relies on this when it assigns each controller the team
        /// equal to its index.
        /// </summary>
        [NonSerialized, ShowInInspector, ReadOnly, HideInEditorMode]
        public List<IPlayer> playerControllers = new List<IPlayer>();
		/// <summary>
		/// The deterministic simulation; Update calls Step on it once per logic tick and the view
		/// reads CurrentState and LastState for interpolation.
		/// </summary>
		protected GameStateManager gameStateManager = new GameStateManager();
		/// <summary>
		/// Maps game unit id to its on-screen avatar for units and projectiles alike; entries are
		/// removed in OnUnitDeath, after which later events for that id find nothing and are
		/// ignored.
		/// </summary>
		protected Dictionary<int, UnitAvatar> unitAvatars = new Dictionary<int, UnitAvatar>();
		protected Dictionary<int, UnitProjectileAvatar> unitProjectiles = new Dictionary<int, UnitProjectileAvatar>();
		/// <summary>
		/// Fixed pool of 15 slots for standalone effects; getIndependentParticleFXIndex fills empty
		/// slots first and otherwise replaces the instance furthest through its playback.
		/// </summary>
		protected UnityEngine.GameObject[] independentParticleFX = new UnityEngine.GameObject[15];
		protected List<UnitFXObj> independentUnitFXObj = new List<UnitFXObj>();

		public GameObject dropZone, groundPlane;
		public GameObject unitDeployTimerPrefab;
		public GameObject unitHudPrefab, darkOverlay;
		public Material ghostMaterial;
		public AnimationCurve rotationTween, betweenWaveTween;

        /// <summary>
        /// Handed to gameStateManager in SetupCo before the listeners are attached.
        /// </summary>
        private GameStateLogger Logger = new GameStateLogger();

		/// <summary>
		/// pause gates Update and every wait loop in the game coroutines; pauseForSkill selects the
		/// slowed skill-targeting mode; activatingSuper records whether the super presentation is
		/// currently on, so UpdateUnits reacts only to changes.
		/// </summary>
		private bool pauseForSkill, activatingSuper, pause;
		/// <summary>
		/// Counts down in unscaled seconds from PAUSE_FOR_SKILL_TIME_LIMIT while pauseForSkill is
		/// set; its remaining fraction drives the overlay, time scale and lowpass easing in Update.
		/// </summary>
		float pauseForSkillTimeLimit;
		/// <summary>
		/// activatingSuperFade counts down in scaled seconds for the overlay fade;
		/// stateTimeRemaining is a scratch value for UpdateUnit; slowMoTime counts down in unscaled
		/// seconds while time runs at quarter speed.
		/// </summary>
		float activatingSuperFade, stateTimeRemaining, slowMoTime;

		public GameObject floorDoorFX, onHoloFX;
		public Material holoMats;

		[ShowInInspector]
		public StatusEffectsDict statusFXParticles = new StatusEffectsDict();

		private Light rimLight, topLight;
		/// <summary>
		/// Ensures SuddenDeathStartedEvent is sent at most once per round, even though
		/// RoundPlayingCo re-checks the flag every frame.
		/// </summary>
		bool suddenDeathTriggered;
		/// <summary>
		/// Both become true only at the end of RoundStartingCo; until then Update passes true to
		/// Step and does not push state to the player controllers.
		/// </summary>
		protected bool RoundStarted, WaveStarted;
		/// <summary>
		/// Scaled time, in seconds, not yet consumed by logic ticks; the leftover below one tick
		/// becomes the interpolation fraction.
		/// </summary>
		protected float accumulator;

		//These dicts are used for caching prefabs
		private Dictionary<UnitName, GameObject> unitPrefabs = new Dictionary<UnitName, GameObject>();
		/// <summary>
		/// Per-unit enemy material lists, filled asynchronously by LoadUnitEnemyMaterials and
		/// applied to enemy avatars when they spawn.
		/// </summary>
		private Dictionary<UnitName, List<Material>> enemyMaterials = new Dictionary<UnitName, List<Material>>();
		/// <summary>
		/// Eight FX caches keyed by ability: a default set and an _enemy set for each placement
		/// (hit attach, hit base, ground, source); the addUnitFXObj methods use the enemy entry for
		/// the enemy team when one exists and fall back to the default.
		/// </summary>
		private Dictionary<AbilityId, UnitFXObj> preloadedonHitAttach_UnitFXObjs = new Dictionary<AbilityId, UnitFXObj>();
		private Dictionary<AbilityId, UnitFXObj> preloadedonHitBase_UnitFXObjs = new Dictionary<AbilityId, UnitFXObj>();
		private Dictionary<AbilityId, UnitFXObj> preloadedonGround_UnitFXObjs = new Dictionary<AbilityId, UnitFXObj>();
		private Dictionary<AbilityId, UnitFXObj> preloadedonSource_UnitFXObjs = new Dictionary<AbilityId, UnitFXObj>();
		private Dictionary<AbilityId, UnitFXObj> preloadedonHitAttach_UnitFXObjs_enemy = new Dictionary<AbilityId, UnitFXObj>();
		private Dictionary<AbilityId, UnitFXObj> preloadedonHitBase_UnitFXObjs_enemy = new Dictionary<AbilityId, UnitFXObj>();
		private Dictionary<AbilityId, UnitFXObj> preloadedonGround_UnitFXObjs_enemy = new Dictionary<AbilityId, UnitFXObj>();
		/// <summary>
		/// Ability ids whose FX load has been started. Ids are added before the loads finish, so
		/// membership means requested, not loaded, and it stops the same ability from being queued
		/// twice.
		/// </summary>
		private List<AbilityId> loadedAbilities = new List<AbilityId>();
		private Dictionary<AbilityId, UnitFXObj> preloadedonSource_UnitFXObjs_enemy = new Dictionary<AbilityId, UnitFXObj>();


		public Fix64 CollisionPushAmount { set; get; } = GameConstants.COLLISION_PUSH_AMOUNT;

		/// <summary>
		/// Collects the combined promise for each preload started by InitializeMission: one per
		/// wave loadout, per new enemy-deck ability, per unit those abilities spawn, plus the
		/// captain prefab.
		/// </summary>
		public List<IPromise> preloadPromises = new List<IPromise>();

		//UnitHud Pool
		private Dictionary<UnitHud, int> unitHudPool = new Dictionary<UnitHud, int>();

		/// <summary>
		/// Falls back to GameConstants.LEVEL_WIDTH when no constantsData asset is assigned;
		/// OnDrawGizmos uses it with levelHeight to outline the play area.
		/// </summary>
		public float levelWidth
		{
			get
			{
				return constantsData != null ? constantsData.LEVEL_WIDTH : GameConstants.LEVEL_WIDTH;
			}
		}
		public float levelHeight
		{
			get
			{
				return constantsData != null ? constantsData.LEVEL_HEIGHT : GameConstants.LEVEL_HEIGHT;
			}
		}

		/// <summary>
		/// Half of LEVEL_HEIGHT plus every enemy wave's distanceToSpawn. For example, with a level
		/// height of 50 and waves at 10 and 20, the total is 25 + 10 + 20 = 55.
		/// </summary>
		public Fix64 TotalMissionDistance { set; get; }
		/// <summary>
		/// Starts at 1 and gains one for each enemy wave flagged as a checkpoint.
		/// </summary>
		public int NumCheckPoints { set; get; }
		public bool Paused => pause;

        /// <summary>
        /// The main camera's z, read right after InitializeMission moves this object. It is added
        /// to game-state z when placing effects and deploy timers and subtracted from raycast hits,
        /// converting between the two spaces.
        /// </summary>
        public float CameraOffset { set; get; }

		public bool CheatOverrideTimeScale { set; get; }

        /// <summary>
        /// Counts health-segment losses of the player's essential unit in arena battles; OnExit
        /// passes it, with OpponentDefenseActivated, to SetArenaMissionComplete.
        /// </summary>
        public int UserDefenseActivated { set; get; }

        public int OpponentDefenseActivated { set; get; }

        void Awake()
		{
			Instance = this;

			// Keeps frames and the game loop running while the application is unfocused.
			Application.runInBackground = true;

            gameRandom = new System.Random(RandomSeed);
		}

		/// <summary>
		/// True only in VIP and ARENA battle modes; reads the current simulation state, so it needs
		/// gameStateManager initialized.
		/// </summary>
		internal bool EnableLeaderBonus()
		{
			return GetCurrentGameState().battleMode == GameState.BattleMode.VIP || GetCurrentGameState().battleMode == GameState.BattleMode.ARENA;
		}

		/// <summary>
		/// Undoes end-of-battle side effects: the back button lock taken in RoundEndingCo, the
		/// duplicate-audio filter, and the super and skill-pause mixer parameters, which would
		/// otherwise carry into the next scene. It then empties the asset caches.
		/// </summary>
		void OnDestroy()
		{
			if (UIManager.Exists)
			{
				UIManager.BackButtonHelper.Unlock();
			}

            DuplicateAudioFilter.Clear();
			//remove lowpass for battle end
			if(gamePlayAudioMixer != null)
			{
				gamePlayAudioMixer.ClearFloat("SuperGain");
				gamePlayAudioMixer.ClearFloat("SuperGainMusic");
				gamePlayAudioMixer.ClearFloat("SkillPauseLowpass");
			}

			// free up asset cache
			unitPrefabs.Clear();
			enemyMaterials.Clear();
			preloadedonHitAttach_UnitFXObjs.Clear();
			preloadedonHitBase_UnitFXObjs.Clear();
			preloadedonGround_UnitFXObjs.Clear();
			preloadedonSource_UnitFXObjs.Clear();
			preloadedonHitAttach_UnitFXObjs_enemy.Clear();
			preloadedonHitBase_UnitFXObjs_enemy.Clear();
			preloadedonGround_UnitFXObjs_enemy.Clear();
			preloadedonSource_UnitFXObjs_enemy.Clear();
			loadedAbilities.Clear();
		}

		/// <summary>
		/// Called once from SetupCo; each += adds a further subscription, so calling it again would
		/// run every handler twice per event. The RoundPauseEvent handler is the only writer of
		/// pause besides Start and StartGame.
		/// </summary>
		protected void setupGameStateManagerListeners()
		{
			gameStateManager.OnUnitSpawned += OnUnitSpawned;
			gameStateManager.OnProjectileSpawned += OnProjectileSpawned;
			gameStateManager.OnUnitAttacked += OnUnitAttacked;
			gameStateManager.OnUnitSetTarget += OnUnitSetTarget;
			gameStateManager.OnUnitStateChanged += OnUnitStateChanged;
			gameStateManager.OnUnitDeath += OnUnitDeath;
			gameStateManager.OnAbilityChanged += OnAbilityChanged;
			gameStateManager.OnActivateSpecialAttack += OnActivateSpecialAttack;
			gameStateManager.OnUpdateLeaderBonusTimer += OnUpdateLeaderBonusTimer;

			EventManager.Instance.Subscribe<RoundPauseEvent>((e) => {
				pause = e.paused;
			});
		}

		/// <summary>
		/// Picks up the scene lights by tag. LOW performance turns off top-light shadows and
		/// anything below HIGH hides the rim light. pause starts true so Update stays idle until
		/// StartGame clears it.
		/// </summary>
		void Start()
		{
            GameObject topLightObject = GameObject.FindGameObjectWithTag("TopLight");
            if (topLightObject != null)
			{
                topLight = topLightObject.GetComponent<Light>();
			}

			GameObject rimLightObject = GameObject.FindGameObjectWithTag("RimLight");


            if (rimLightObject != null)
			{
				rimLight = rimLightObject.GetComponent<Light>();
			}

			if ((topLight) && (AccountManager.Current.performance == GameConstants.PerformanceSetting.LOW))
			{
				topLight.shadows = LightShadows.None;
			}

			if ((rimLight) && (AccountManager.Current.performance != GameConstants.PerformanceSetting.HIGH))
			{
				rimLight.gameObject.SetActive(false);
			}

			pause = true;
		}

		/// <summary>
		/// Prepares a battle: new random seed, static data tables loaded only if not yet loaded,
		/// and the loadout copied from the account. InitializeMission has a single yield at its
		/// end, so its whole body, including every preload request, runs inside the StartCoroutine
		/// call. One frame later the logger and the simulation listeners are attached.
		/// </summary>
		public IEnumerator SetupCo()
		{
			// Next() returns a non-negative int, so the seed is never negative.
			RandomSeed = new System.Random().Next();
            gameRandom = new System.Random(RandomSeed);
			darkOverlay.gameObject.SetActive(false);

			if (!GameUnitData.loaded())
			{
				GameUnitData.Load(unitData.GetUnitDataList());
			}
			if (!GameLeaderBonusData.loaded() && leaderBonusData != null)
			{
				GameLeaderBonusData.Load(leaderBonusData.GetLeaderBonusDataList());
			}
			if (!GameAbilityData.loaded())
			{
				GameAbilityData.Load(abilityData.GetAbilityDataList());
			}
			if (!GameConstants.loaded())
			{
				GameConstants.Load(constantsData);
			}

			currentLoadout = AccountManager.Current.currentLoadout;
			StartCoroutine(InitializeMission());

			yield return null;


			gameStateManager.Logger = Logger;
			setupGameStateManagerListeners();

          
		}

        /// <summary>
        /// Moves this object along z to the arena camera offset or to the first enemy wave's
        /// distanceToSpawn, then records the camera z, fills the UnitHud pool and queues every
        /// asset the battle needs. Enemy waves also feed the mission distance and checkpoint count.
        /// </summary>
        public IEnumerator InitializeMission()
        {

            if (currentLoadout.battleMode == DalleNia.State.GameState.BattleMode.ARENA)
            {
                transform.position = new Vector3(transform.position.x, transform.position.y, AccountManager.Current.CurrentArenaLevel.arenaCameraOffset);

            }
            else
            {
                transform.position = new Vector3(transform.position.x, transform.position.y, (float)currentLoadout.opponent.waves[0].distanceToSpawn);
            }
            CameraOffset = Camera.main.transform.position.z;
            NumCheckPoints = 1;
            TotalMissionDistance = GameConstants.LEVEL_HEIGHT / 2;
            for (int j = 0; j < UNIT_HUD_POOL_SIZE; j++)
            {
                UnitHud uHud = Instantiate(unitHudPrefab).GetComponent<UnitHud>();
                uHud.gameObject.SetActive(false);

                // A value of -1 marks a pooled HUD as free; GetUnitHud replaces it with the owning
                // unit id.
                unitHudPool.Add(uHud, -1);
            }

            foreach (Wave w in currentLoadout.opponent.waves)
            {
                // The cast to long drops any fractional distance before it is added to the Fix64
                // total.
                TotalMissionDistance += (long)(w.distanceToSpawn);
                if (w.checkPoint)
                {
                    NumCheckPoints += 1;
                }

                foreach (CharacterLoadout loadout in w.characterLoadouts)
                {
                    preloadPromises.Add(LoadCharacterLoadout(loadout, GameConstants.ENEMY_TEAM));
                }

                // For each enemy-deck ability not yet requested, its FX are queued. If its level 1
                // data spawns a unit, that unit is loaded as a spawned unit so its loadout gets
                // the spawned-unit fill-out.
                AbilityId[] enemyDeck = w.enemyDeck.ToArray();
                for (int i = 0; i < enemyDeck.Length; i++)
                {
                    // LoadAbilityFXObj adds the id to loadedAbilities at once, so a repeat of the
                    // same card in any deck skips here, including its spawned-unit load, which was
                    // already queued.
                    if (loadedAbilities.Contains(enemyDeck[i]))
                    {
                        continue;
                    }
                    preloadPromises.Add(LoadAbilityFXObj(enemyDeck[i]));
                    GameAbilityData gameAbilityData = GameAbilityData.Get((int)enemyDeck[i], 1);
                    if (gameAbilityData.spawnUnitId != 0)
                    {
                        preloadPromises.Add(LoadCharacterLoadout(new CharacterLoadout(new Character((UnitName)gameAbilityData.spawnUnitId)), GameConstants.ENEMY_TEAM, true));
                    }
                }
            }

            foreach (Wave w in currentLoadout.player.waves)
            {
                foreach (CharacterLoadout loadout in w.characterLoadouts)
                {
                    preloadPromises.Add(LoadCharacterLoadout(loadout, GameConstants.PLAYER_TEAM));
                }
            }
            // The CAPTAIN prefab is queued for the player team on every run, using the avatar data
            // looked up by the fixed id given here; LoadUnitPrefab does nothing if it is already
            // cached.
            preloadPromises.Add(LoadUnitPrefab(UnitName.CAPTAIN, unitData.GetUnitAvatarData(70000).avatarPrefab, GameConstants.PLAYER_TEAM));

            yield return null;
        }

		/// <summary>
		/// Fills out the loadout with (isSpawnedUnit == false, true) before its equipment is read.
		/// Each equipment id not yet requested gets its FX queued, plus the prefab of any unit its
		/// base data spawns. The character's own prefab follows, and non-spawned loadouts are
		/// filled out again with (true, false) afterwards. Everything is combined into one promise
		/// with Promise.All.
		/// </summary>
		private IPromise LoadCharacterLoadout(CharacterLoadout characterLoadout, int team, bool isSpawnedUnit = false)
		{
			List<IPromise> promises = new List<IPromise>();
			characterLoadout.filloutAbilities(isSpawnedUnit == false, true);
			int abilityID;
			foreach (var equipmentID in characterLoadout.equipmentIDs)
			{
				if (loadedAbilities.Contains(equipmentID))
				{
					continue;
				}
				promises.Add(LoadAbilityFXObj(equipmentID));
				abilityID = GameAbilityData.GetBase((int)equipmentID).spawnUnitId;
				// unitPrefabs gains entries only when a load completes, so a unit still loading
				// can be requested again; AddIfNotPresent in LoadUnitPrefab keeps the first
				// result.
				if(abilityID != 0  && !unitPrefabs.ContainsKey((UnitName)abilityID))
                {
					ViewUnitData viewUnitData = unitData.GetUnitAvatarData(abilityID);
					if (viewUnitData.avatarPrefab && viewUnitData.avatarPrefab.isNotNull())
					{
						promises.Add(LoadUnitPrefab((UnitName)abilityID, viewUnitData.avatarPrefab, team));
					}
                }
			}
			if (!unitPrefabs.ContainsKey(characterLoadout.characterUnitID))
			{
				ViewUnitData viewUnitData = unitData.GetUnitAvatarData((int)characterLoadout.characterUnitID);
				if (viewUnitData.avatarPrefab && viewUnitData.avatarPrefab.isNotNull())
				{
					promises.Add(LoadUnitPrefab(characterLoadout.characterUnitID,
						viewUnitData.avatarPrefab, team));
				}
			}
			if (!isSpawnedUnit)
			{
				characterLoadout.filloutAbilities(true, false);
			}

			return Promise.All(promises);
        }

        /// <summary>
        /// Order matters here. The simulation is initialized first because LoadAbilities for the
        /// enemy reads its battle mode. The player controller is added before the AI so
        /// playerControllers indexes match team numbers. playerAIHolder also subscribes to
        /// UseAbility so an autoplay swap still routes card plays. The battle_start metric sends -2
        /// as mission_mode when there is no mission chain, then the HUD starts and StartGame
        /// launches the loop.
        /// </summary>
        public void Init()
		{
            gameStateManager.Initialize(currentLoadout);

			Player_Local player = playerSlots[GameConstants.PLAYER_TEAM];
			player.SetTeam(GameConstants.PLAYER_TEAM);
			LoadAbilities(GameConstants.PLAYER_TEAM);
			player.OnUseAbility += UseAbility;
			AddPlayerController(player);
			AutoPlay = false;

			Player_Local playerAI = playerSlots[GameConstants.ENEMY_TEAM];
			playerAI.SetTeam(GameConstants.ENEMY_TEAM);
			LoadAbilities(GameConstants.ENEMY_TEAM);
			playerAI.OnUseAbility += UseAbility;
			AddPlayerController(playerAI);

			playerAIHolder.OnUseAbility += UseAbility;

			if (gameStateManager.CurrentState.battleMode == GameState.BattleMode.SWARM
				|| gameStateManager.CurrentState.battleMode == GameState.BattleMode.VIP)
			{
            	// SWARM and VIP clear the camera controller's target.
            	Camera.main.GetComponent<CameraController>().target = null;
			}

			var eventObj = new Newtonsoft.Json.Linq.JObject();
			eventObj["battle_type"] = (int)gameStateManager.CurrentState.battleMode;
            eventObj["mission_mode"] = AccountManager.Current.CurrentMissionChain != null ? (int)AccountManager.Current.CurrentMissionChain.type : -2;
			eventObj["campaign_mission_number"] = AccountManager.Current.CurrentMission.gameData.ID;
			eventObj["max_campaign_mission_number"] = AccountManager.Current.GetLastCompletedStoryMission(AccountManager.Current.CurrentDifficulty);
			eventObj["difficulty"] = (int)AccountManager.Current.CurrentDifficulty;
			eventObj["enemy_player_level"] = AccountManager.Current.currentLoadout.EnemyCharacterLevel;
			eventObj["loadout"] = AccountManager.Current.GetPlayerMetricsLoadoutInfo();
			Metrics.LogEvent("battle_start", eventObj);

			hud.Init();
			StartGame();
		}

        /// <summary>
        /// Does nothing unless the unit is uncached and the prefab reference is set. Otherwise it
        /// requests the prefab and stores it on completion, and loads enemy materials for the enemy
        /// team or starts an untracked special-attack icon load for the player team. It then loads
        /// the FX and spawned-unit prefabs for the unit's captain, on-death, on-spawn, base and
        /// special abilities, using level 1 unit data.
        /// </summary>
        private IPromise LoadUnitPrefab(UnitName unitId, PrefabRef prefab, int team)
		{
			List<IPromise> promises = new List<IPromise>();

			if (!unitPrefabs.ContainsKey(unitId) &&
				prefab != null &&
				prefab.isNotNull())
			{
                ViewUnitData unitData = this.unitData.GetUnitAvatarData((int)unitId);

                promises.Add(DalleNiaCaching.unitPrefabs.Get(prefab).Then(x => {
                    unitPrefabs.AddIfNotPresent(unitId, x);
                    return Promise.Resolved();
                }));

				if (team == GameConstants.ENEMY_TEAM)
				{
					if (unitData.enemyMaterials != null && unitData.enemyMaterials.Length > 0)
					{
						promises.Add(LoadUnitEnemyMaterials(unitId, unitData.enemyMaterials));
					}
				}

                if (unitData.specialAttackIcon != null &&
                    unitData.specialAttackIcon.isNotNull() &&
                    team == GameConstants.PLAYER_TEAM)
                {
                    DalleNiaCaching.inGameSprites.Get(unitData.specialAttackIcon);
                }

                GameUnitData unit = GameUnitData.Get((int)unitId, 1);
				// leaderBonusId == 0 short-circuits the following test, so the found leader bonus
				// entry is not read in that case.
				LeaderBonusStatic data = SingletonScriptableObjectWithPath<StaticData>.Instance.allLeaderBonuses.leaderBonuses.FirstOrDefault(x => x.gameData.ID == (int)unit.leaderBonusId);
				if ((unit.leaderBonusId != 0 && data.captainAbilityId != 0))
				{
					promises.Add(LoadAbilityFXObj(data.captainAbilityId));
				}
				// LoadAbilityFXObj ignores id 0 by itself, so only the spawn loads below need an
				// explicit zero check.
				promises.Add(LoadAbilityFXObj((unit.onDeathAbilityId)));
				if (unit.onDeathAbilityId != 0)
				{
					promises.Add(LoadAbilitySpawn((int)unit.onDeathAbilityId, team));
				}
				promises.Add(LoadAbilityFXObj((unit.onSpawnAbilityId )));
				if (unit.onSpawnAbilityId != 0)
				{
					promises.Add(LoadAbilitySpawn((int)unit.onSpawnAbilityId, team));
				}
				promises.Add(LoadAbilityFXObj((AbilityId)unit.baseAbilityId));
				if (unit.baseAbilityId != 0)
				{
					promises.Add(LoadAbilitySpawn(unit.baseAbilityId, team));
				}
				promises.Add(LoadAbilityFXObj((AbilityId)unit.specialAbilityId));
				if (unit.specialAbilityId != 0)
				{
					promises.Add(LoadAbilitySpawn(unit.specialAbilityId, team));
				}
			}
			return Promise.All(promises);
		}

		/// <summary>
		/// Uses the ability's base data: when it spawns a unit not already cached and that unit has
		/// an avatar prefab, the prefab is loaded for the given team; otherwise the returned
		/// promise covers nothing.
		/// </summary>
		private IPromise LoadAbilitySpawn(int abilityID, int team)
		{
			List<IPromise> promises = new List<IPromise>();

			GameAbilityData unit = GameAbilityData.GetBase(abilityID);
			if (unit != null && unit.spawnUnitId != 0 && !unitPrefabs.ContainsKey((UnitName)unit.spawnUnitId))
			{
				ViewUnitData unitData = this.unitData.GetUnitAvatarData(unit.spawnUnitId);
				if (unitData != null && unitData.avatarPrefab && unitData.avatarPrefab.isNotNull())
				{
					promises.Add(LoadUnitPrefab((UnitName)unit.spawnUnitId, unitData.avatarPrefab, team));
				}
			}
			return Promise.All(promises);
			
		}

		/// <summary>
		/// Builds a frozen placement preview from a cached prefab and returns null if the unit is
		/// not cached. Animators are stopped and disabled, avatars set to IDLE and particle objects
		/// hidden. Every renderer gets ghostMaterial appended and all materials set to render queue
		/// 3000, and renderers and canvases get sorting order 100. A renderer with 2 materials ends
		/// with 3, the ghost at index 2.
		/// </summary>
		public GameObject returnGhostPrefab(UnitName unitName)
		{
			GameObject ghost = null;
			if (Instance.unitPrefabs.ContainsKey(unitName))
			{
				ghost = Instantiate(unitPrefabs[unitName]);
				Animator[] animators = ghost.GetComponentsInChildren<Animator>();
				foreach (Animator a in animators)
				{
					a.speed = 0f;
					a.StopPlayback();
					a.enabled = false;
				}
				UnitAvatar[] unitAvatars = ghost.GetComponentsInChildren<UnitAvatar>();
				foreach (UnitAvatar ua in unitAvatars)
				{
					ua.SetState(GameUnit.State.IDLE);
				}
				ParticleSystem[] particleSystems = ghost.GetComponentsInChildren<ParticleSystem>();
				foreach (ParticleSystem ps in particleSystems)
				{
					ps.gameObject.SetActive(false);
				}
				Renderer[] renderers = ghost.GetComponentsInChildren<Renderer>();
				foreach (Renderer r in renderers)
				{
					r.sortingOrder = 100;
					Material[] newMats = new Material[r.materials.Length + 1];
					for (int i = 0; i < r.materials.Length; i++)
					{
						newMats[i] = r.materials[i];
						newMats[i].renderQueue = 3000;
					}
					newMats[r.materials.Length] = ghostMaterial;
					newMats[r.materials.Length].renderQueue = 3000;
					r.materials = newMats;
				}
				Canvas[] canvases = ghost.GetComponentsInChildren<Canvas>();
				foreach (Canvas c in canvases)
				{
					c.sortingOrder = 100;
				}
			}
			return ghost;
		}

		/// <summary>
		/// All completions share one list object, and the first completion registers it, so the
		/// dictionary entry grows as later loads finish. Materials end up in completion order, not
		/// matRefs order, and null or empty references are skipped.
		/// </summary>
		private IPromise LoadUnitEnemyMaterials(UnitName unitID, MaterialRef[] matRefs)
		{
			List<IPromise> promises = new List<IPromise>();

			if (!enemyMaterials.ContainsKey(unitID) && matRefs != null && matRefs.Length > 0)
			{
				List<Material> matHolder = new List<Material>();
				for (int i = 0; i < matRefs.Length; i++)
				{
					if (matRefs[i] != null && matRefs[i].isNotNull())
					{
                        promises.Add(DalleNiaCaching.materials.Get(matRefs[i]).Then(x => {
                            matHolder.Add(x);
                            enemyMaterials.AddIfNotPresent(unitID, matHolder);
                            return Promise.Resolved();
                        }));
                    }
				}
			}

			return Promise.All(promises);
		}

		/// <summary>
		/// Resolves at once when sound effects are disabled; otherwise it resolves after the clip
		/// fetch completes, discarding the clip itself.
		/// </summary>
		private IPromise LoadAudioClip(AudioClipRef audioClipRef)
		{
            if (!AudioManager.Instance.SFXEnabled)
            {
                return Promise.Resolved();
            }
			return DalleNiaCaching
				.fxAudioClips
				.Get(audioClipRef)
				.Then(x =>
				{
					return Promise.Resolved();
				});
		}

		/// <summary>
		/// Fetches the prefab and stores its UnitFXObj component under the ability id; a prefab
		/// without that component is not stored, but the promise still resolves.
		/// </summary>
		private IPromise LoadFXObj(Dictionary<AbilityId, UnitFXObj> dict, PrefabRef pref, AbilityId abilityId)
		{
			List<IPromise> promises = new List<IPromise>();
			if (!dict.ContainsKey(abilityId) &&
				pref != null &&
				pref.isNotNull())
			{
				promises.Add(DalleNiaCaching.unitFX.Get(pref).Then(x =>
				{
					UnitFXObj fx = x.GetComponent<UnitFXObj>();
					if (fx != null)
					{
						dict.AddIfNotPresent(abilityId, fx);
					}
					return Promise.Resolved();
				}));
			}
			return Promise.All(promises);
		}

		/// <summary>
		/// Id 0 and already-requested ids produce an empty promise list. Otherwise the id is marked
		/// requested before any load starts, all eight FX variants are requested, and the card
		/// sprite load is started without being tracked by the returned promise.
		/// </summary>
		private IPromise LoadAbilityFXObj(AbilityId abilityId)
		{
			List<IPromise> promises = new List<IPromise>();
			if (abilityId != 0 && !loadedAbilities.Contains(abilityId))
			{
				loadedAbilities.Add(abilityId);
				ViewAbilityData ability = abilityData.Get((int)abilityId).viewData;
				if (ability != null)
				{
					promises.Add(LoadFXObj(preloadedonHitAttach_UnitFXObjs, ability.onHitAttachUnitFXObj, abilityId));
					promises.Add(LoadFXObj(preloadedonHitBase_UnitFXObjs, ability.onHitBaseUnitFXObj, abilityId));
					promises.Add(LoadFXObj(preloadedonGround_UnitFXObjs, ability.onGroundUnitFXObj, abilityId));
					promises.Add(LoadFXObj(preloadedonSource_UnitFXObjs, ability.onSourceFXObj, abilityId));
					promises.Add(LoadFXObj(preloadedonHitAttach_UnitFXObjs_enemy, ability.onHitAttachUnitFXObj_enemy, abilityId));
					promises.Add(LoadFXObj(preloadedonHitBase_UnitFXObjs_enemy, ability.onHitBaseUnitFXObj_enemy, abilityId));
					promises.Add(LoadFXObj(preloadedonGround_UnitFXObjs_enemy, ability.onGroundUnitFXObj_enemy, abilityId));
					promises.Add(LoadFXObj(preloadedonSource_UnitFXObjs_enemy, ability.onSourceFXObj_enemy, abilityId));

					if (ability.sprite != null &&
						ability.sprite.isNotNull())
					{
                        // async loading of card sprites
                        DalleNiaCaching.cardTextures.Get(ability.sprite);
					}
				}
			}
			return Promise.All(promises);
		}

		/// <summary>
		/// A playerIndex of 0 takes the player branch and any other value the enemy branch. The
		/// player slot gets the chosen wave's character loadouts and forced cards, and the autoplay
		/// holder gets the same outside tutorials. The enemy slot gets that wave's deck, clear-deck
		/// flag, arena flag and forced cards, then resets its AI calculations; the cast there
		/// requires a PlayerAI_Local in the slot.
		/// </summary>
		public void LoadAbilities(int playerIndex, int currentCharacterWave = 0)
		{
            if (playerIndex == 0)
            {
                playerSlots[GameConstants.PLAYER_TEAM].LoadAbilities(currentLoadout.player.waves[currentCharacterWave].characterLoadouts.ToArray(), currentLoadout.player.forcedInitialCards);

                if (!TutorialManager.Instance.TutorialActive())
                {
                    playerAIHolder.LoadAbilities(currentLoadout.player.waves[currentCharacterWave].characterLoadouts.ToArray(), currentLoadout.player.forcedInitialCards);
                }
            }
            else
            {
                playerSlots[GameConstants.ENEMY_TEAM].LoadAbilities(currentLoadout.opponent.waves[currentCharacterWave].enemyDeck.ToArray(), 
				                                                    currentLoadout.opponent.waves[currentCharacterWave].clearDeck,
				                                                    GetCurrentGameState().ArenaMode(),
				                                                    currentLoadout.opponent.forcedInitialCards);
				((PlayerAI_Local)playerSlots[GameConstants.ENEMY_TEAM]).ResetCalculations();
            }
		}

		/// <summary>
		/// Clears pause, resets WinningTeam to the no-result value and starts the phase coroutine;
		/// Init calls it last, after the HUD is initialized.
		/// </summary>
		public void StartGame()
		{
			pause = false;
            WinningTeam = -1;

			StartCoroutine(GameLoopCo());
		}

		/// <summary>
		/// Two-level lookup by effect then element; returns a fresh instance, or null when either
		/// key is absent.
		/// </summary>
		public GameObject getFX(GameAbilityData.StatusEffect effect, GameAbilityData.AbilityElement element)
		{
            if (statusFXParticles.ContainsKey(effect) && statusFXParticles[effect].ContainsKey(element))
            {
                return Instantiate(statusFXParticles[effect][element]);
            }
            return null;
		}

		public GameObject getHoloFX()
		{
			return Instantiate(onHoloFX);
		}

		public GameObject GetFloorDoorFX()
		{
			return Instantiate(floorDoorFX);
		}

		public Material getHoloMats()
		{
			return holoMats;
		}

		/// <summary>
		/// Reads the wait time from slot 1, the enemy slot, and returns 0 when that slot is absent.
		/// </summary>
		public float getAIReactionTime()
		{
			if (playerSlots.Length > 1 &&
				playerSlots[1] != null)
			{
				return playerSlots[1].applyAIActionWaitTime;
			}
			return 0;
		}

		public void setAIReactionTime(float newReactionTime)
		{
			for (int i = 0; i < playerSlots.Length; i++)
			{
				Player_Local p = playerSlots[i];
				p.applyAIActionWaitTime = newReactionTime;
			}
		}

		/// <summary>
		/// Exchanges slot 0 and playerAIHolder on every call, whatever the argument, so a second
		/// call swaps them back. The argument only sets AutoPlay and the HUD toggle. The displaced
		/// controller is deactivated and kept in playerAIHolder.
		/// </summary>
		public void AutoPlayChange(bool autoplaychange)
		{
			AutoPlay = autoplaychange;
			hud.playerUI.ToggleAutoPlay(AutoPlay);
			Player_Local temp = playerSlots[0]; //Original player
			playerSlots[0].gameObject.SetActive(false); //Original player inactive
			playerAIHolder.gameObject.SetActive(true); // AI Player active
			playerSlots[0] = playerAIHolder; //slot now holds AI Player
			playerControllers[0] = playerAIHolder;
			playerAIHolder = temp; //Stores original player
		}

		public void setDragAICard(bool draggable)
		{
			playerSlots[1].dragAICardsEnabled = draggable;
		}

		/// <summary>
		/// Runs the battle phases in order. Each phase waits at least one frame and then until
		/// pause is false before starting, and each phase sends its event only after its coroutine
		/// finishes. Before the first phase it waits in 0.1 scaled-second steps while the UI is
		/// transitioning.
		/// </summary>
		protected virtual IEnumerator GameLoopCo()
		{
            EventManager.Instance.Send(new GameLoopStartedEvent(AccountManager.Current.CurrentMission));

            while (UIManager.Instance.Transitioning)
            {
                yield return new WaitForSeconds(0.1f);
            }

			yield return null;

			// Text isn't being Displayed for Tut Battle
			if(!TutorialManager.Instance.TutorialActive()){
				hud.PlayText(LocalizedString.LEVEL_START);
			}
			do
			{
				yield return null;

			} while (pause);

            yield return StartCoroutine(PlayerEntranceCo());
            EventManager.Instance.Send(new PlayerEntranceEvent());

			do
			{
				yield return null;

			} while (pause);

			yield return StartCoroutine(RoundStartingCo());
            EventManager.Instance.Send(new RoundStartingEvent(AccountManager.Current.CurrentMission));

			do
			{
				yield return null;

			} while (pause);

			yield return StartCoroutine(RoundPlayingCo());

			do
			{
				yield return null;

			} while (pause);

			yield return StartCoroutine(RoundEndingCo());
            EventManager.Instance.Send(new RoundEndingEvent());
		}

		protected virtual IEnumerator PlayerEntranceCo()
		{
			while (PlayingEntrance())
			{
				yield return null;
			}
		}

		/// <summary>
		/// True while any of the local team's units is still in ENTER_BATTLE or VICTORY_POSE;
		/// PlayerEntranceCo polls it every frame.
		/// </summary>
		bool PlayingEntrance()
		{
			bool isPlaying = false;

			List<GameUnit> playerUnits = GetUnits(playerTeam);
			foreach (GameUnit unit in playerUnits)
			{
				if (unit.state == GameUnit.State.ENTER_BATTLE || unit.state == GameUnit.State.VICTORY_POSE)
				{
					isPlaying = true;
					break;
				}
			}

			return isPlaying;
		}

		/// <summary>
		/// After the intro delay (scaled seconds) each controller's team is set to its index. Once
		/// the simulation reports its intro done, players and units get one update before the
		/// controllers hear RoundStarted. The autoplay holder is notified too and then hidden.
		/// Setting the flags last switches Update to wave stepping and player updates.
		/// </summary>
		protected virtual IEnumerator RoundStartingCo()
		{
			Camera.main.GetComponent<CameraController>().SetState(CameraController.CameraPositions.DEFAULT_GAMEPLAY);

			yield return new WaitForSeconds(GameConstants.LEVEL_INTRO_TIME);

            for (int i = 0; i < playerControllers.Count; i++)
            {
                playerControllers[i].SetTeam(i);
            }

			while(!gameStateManager.IntroDone())
			{
				yield return null;
			}


			//Checker for tutorial
			if(!TutorialManager.Instance.TutorialActive ()){
				hud.HideText();
			}

        
			hud.playerUI.gameObject.SetActive(true);

			UpdatePlayers();
			UpdateUnits(0f);

            for (int i = 0; i < playerControllers.Count; i++)
            {
                playerControllers[i].RoundStarted();
            }

			playerAIHolder.RoundStarted();
			playerAIHolder.gameObject.SetActive(false);
			RoundStarted = true;
			WaveStarted = true;
		}

		/// <summary>
		/// Polls the simulation every frame until it reports done, sending the sudden-death event
		/// on the first frame the state shows it.
		/// </summary>
		protected IEnumerator RoundPlayingCo()
		{
			while (!gameStateManager.IsDone())
			{
				if (!suddenDeathTriggered && gameStateManager.CurrentState.suddenDeath)
				{
					suddenDeathTriggered = true;
					EventManager.Instance.Send(new SuddenDeathStartedEvent());
                }
                
				yield return null;
			}
		}
		/// <summary>
		/// Returns early when the requested state equals the current one, so repeated calls are
		/// harmless. Entering starts the timer, shows a half-transparent overlay, drops time to 0.1
		/// unless CheatOverrideTimeScale is set, and pulls a living target forward. Leaving
		/// restores the lowpass, time scale and overlay and pushes every living avatar back.
		/// </summary>
		public void PauseforSkill(bool pause, UnitAvatar targetUnit = null)
		{
			if (pauseForSkill == pause)
			{
				return;
			}
			pauseForSkill = pause;
			if (pauseForSkill)
			{
				pauseForSkillTimeLimit = GameConstants.PAUSE_FOR_SKILL_TIME_LIMIT;
				darkOverlay.gameObject.SetActive(true);
				darkOverlay.GetComponent<SpriteRenderer>().color = new UnityEngine.Color(1f, 1f, 1f, .5f);
				if (!CheatOverrideTimeScale)
				{
					Time.timeScale = .1f;
				}
				if (targetUnit != null && !targetUnit.IsDead())
				{
					targetUnit.PullForward(true, true);
				}
			}
			else
			{
				pauseForSkillTimeLimit = 0;
				darkOverlay.gameObject.SetActive(false);

				gamePlayAudioMixer.SetFloat("SkillPauseLowpass", GameConstants.LOWPASS_DEFAULT_FREQUENCY);

				if (!CheatOverrideTimeScale)
				{
					Time.timeScale = 1f;
				}
				foreach (UnitAvatar unitAvatar in unitAvatars.Values)
				{
					if (unitAvatar != null && !unitAvatar.IsDead())
					{
						unitAvatar.PullForward(false, true);
					}
				}
			}
		}

		/// <summary>
		/// Does nothing while paused or until both player slots report ready. It chooses one timing
		/// mode per frame: slow motion, normal with the super overlay fade, or the skill-pause
		/// easing. It then runs the fixed-step simulation and interpolates the view.
		/// </summary>
		public void Update()
		{
            if (pause || !playerSlots[GameConstants.ENEMY_TEAM].IsReady || !playerSlots[GameConstants.PLAYER_TEAM].IsReady)
            {
                return;
            }

			if (slowMoTime > 0)
			{
				if (!CheatOverrideTimeScale)
				{
					Time.timeScale = 1f / 4f;
				}
				// Counted in unscaled time, so a slowMoTime of 0.75 lasts 0.75 real seconds while
				// the game runs at quarter speed.
				slowMoTime = Mathf.Max(slowMoTime - Time.unscaledDeltaTime, 0);
			}
			else if (!pauseForSkill)
			{
				if (activatingSuperFade > 0)
				{
					// val falls from 0.75 to 0 as the fade counts down. With a super active the
					// alpha 0.75 - val rises to 0.75; otherwise the alpha val falls, and the
					// overlay hides once the timer runs out. Halfway through, val is 0.375 and the
					// alpha is 0.375 either way.
					float val = 0.75f * (activatingSuperFade / GameConstants.SUPER_FADE_IN);
					activatingSuperFade -= Time.deltaTime;
					if (activatingSuper)
					{
						darkOverlay.GetComponent<SpriteRenderer>().color = new UnityEngine.Color(1f, 1f, 1f, 0.75f - val);
					}
					else
					{
						darkOverlay.GetComponent<SpriteRenderer>().color = new UnityEngine.Color(1f, 1f, 1f, val);
						if (activatingSuperFade <= 0f)
						{
							darkOverlay.gameObject.SetActive(false);
						}
					}
				}
				if (!CheatOverrideTimeScale)
				{
					Time.timeScale = 1f;
				}
			}
			else
			{
				// val is the fraction of the skill pause left, from 1 to 0. In the first half the
				// lowpass eases toward the skill-pause frequency over LOWPASS_EASE_IN_TIME. In the
				// second half the overlay, time scale and lowpass return toward normal together.
				pauseForSkillTimeLimit = Mathf.Max(pauseForSkillTimeLimit - Time.unscaledDeltaTime, 0);
				float val = pauseForSkillTimeLimit / GameConstants.PAUSE_FOR_SKILL_TIME_LIMIT;
				float lowpassFrequency = GameConstants.LOWPASS_DEFAULT_FREQUENCY;
				// The fractional change from the default to the skill-pause frequency, so default
				// * (1 + remainingFreqPercent) is exactly LOWPASS_SKILLPAUSE_FREQUENCY, and a
				// factor of 0 gives the default.
				float remainingFreqPercent = ((float)((GameConstants.LOWPASS_SKILLPAUSE_FREQUENCY - GameConstants.LOWPASS_DEFAULT_FREQUENCY) / GameConstants.LOWPASS_DEFAULT_FREQUENCY));

				if (val < 0.5f)
				{
					darkOverlay.GetComponent<SpriteRenderer>().color = new UnityEngine.Color(1f, 1f, 1f, .5f * (val * 2f));
					if (!CheatOverrideTimeScale)
					{
						// Just under val 0.5 this gives 0.1, matching PauseforSkill; at 0 it
						// reaches 1. At val 0.25 the time scale is 0.55 and the overlay alpha
						// 0.25.
						Time.timeScale = 1f - (0.9f * (val * 2f));
                    }
                    
					lowpassFrequency = 1 + (remainingFreqPercent * val);
				}
				else
				{
					// Elapsed pause time over the ease-in time, capped at 1 so the lowpass holds
					// at the skill-pause frequency after the ease-in.
					float durationEaseIn = Mathf.Min(((GameConstants.PAUSE_FOR_SKILL_TIME_LIMIT - pauseForSkillTimeLimit) / GameConstants.LOWPASS_EASE_IN_TIME), 1);
					lowpassFrequency = 1 + (remainingFreqPercent * (durationEaseIn));
				}
				lowpassFrequency *= GameConstants.LOWPASS_DEFAULT_FREQUENCY;
				gamePlayAudioMixer.SetFloat("SkillPauseLowpass", lowpassFrequency);
			}

			if (!gameStateManager.IsDone())
			{
				// Adds this frame's Time.deltaTime multiplied by Time.timeScale. The delta is
				// capped at 0.25 seconds, so a long stall cannot queue an unbounded burst of
				// ticks.
				accumulator += Math.Min(Time.deltaTime, 0.25f) * Time.timeScale;

				float delay = GameConstants.LOGIC_TICK_DELAY_SECONDS;

				// Runs one Step per whole tick delay owed; Step gets true until WaveStarted is
				// set. If the delay were 0.1 and the accumulator 0.25, two steps run and 0.05
				// stays, giving an interpolation alpha of 0.5.
				while (accumulator >= delay)
				{
					gameStateManager.Step(!WaveStarted);

					if (gameStateDebug != null)
					{
						gameStateDebug.isDirty = true;
					}

					accumulator -= delay;
				}

				if (WaveStarted)
				{
					UpdatePlayers();
				}

				// The leftover fraction of a tick places each avatar between LastState and
				// CurrentState.
				UpdateUnits(accumulator / delay);
			}
		}

        /// <summary>
        /// Renders the debug view at most once per frame, however many logic steps set isDirty
        /// during Update.
        /// </summary>
        public void LateUpdate()
        {
            // This update happens only once per frame
            if (gameStateDebug != null &&
                gameStateDebug.gameObject.activeInHierarchy &&
                gameStateDebug.isDirty)
            {
                gameStateDebug.isDirty = false;
                gameStateDebug.RenderGameState(gameStateManager.CurrentState);
            }
        }

		/// <summary>
		/// Locks the back button and notifies the controllers, then waits. It records the winner
		/// and poses the survivors, plays win or loss music and shows a drone menu. It then marks
		/// story missions complete and logs battle_end. Every wait also holds while pause is set.
		/// </summary>
		protected virtual IEnumerator RoundEndingCo()
		{
            // Prevent change scenes until fully setup
            UIManager.BackButtonHelper.Lock();
            hud.pauseButton.gameObject.SetActive(false);
			darkOverlay.gameObject.SetActive(false);

            for (int i = 0; i < playerControllers.Count; i++)
            {
                playerControllers[i].RoundEnded();
            }

			yield return new WaitForSeconds(0.5f);

			do
			{
				yield return null;

			} while (pause);

            WinningTeam = gameStateManager.GetWinningTeam();

			// Among living, enabled avatars, winners take VICTORY_POSE and losers DEATH; in arena
			// mode a draw poses everyone. Non-targetable avatars are hidden instead.
			foreach (UnitAvatar unitAvatar in unitAvatars.Values)
			{
				if (unitAvatar != null && unitAvatar.isActiveAndEnabled && !unitAvatar.IsDead())
				{
					if (unitAvatar.m_UnitData.Targetable())
					{
						if (GetCurrentGameState().ArenaMode() && WinningTeam == GameConstants.DRAW)
						{
							unitAvatar.SetState(GameUnit.State.VICTORY_POSE);
						}
						else if (unitAvatar.team == WinningTeam)
						{
							unitAvatar.SetState(GameUnit.State.VICTORY_POSE);
						}
						else
						{
							unitAvatar.SetState(GameUnit.State.DEATH);
						}
					}
					else
					{
						//Need to stop Shield FX during victory or else it will not stop as we are removing them from logic updates
						unitAvatar.gameObject.SetActive(false);
					}
				}
			}

			yield return new WaitForSeconds(0.25f);

			do
			{
				yield return null;

			} while (pause);

			hud.playerUI.ToggleShow(false);

            // Loss music plays only when the enemy wins, so a draw plays the win music; fadeTime 0
            // starts it at once.
            MusicManager.MusicClip musicClip = new MusicManager.MusicClip(WinningTeam == GameConstants.ENEMY_TEAM ? lossMusic : winMusic, false);
            musicClip.fadeTime = 0;
			MusicManager.Instance.Play(musicClip);

			yield return new WaitForSeconds(2.0f);

			do
			{
				yield return null;

			} while (pause);

			hud.gameObject.SetActive(false);
            DroneMenu activeDrone = null;
            // Any result other than an enemy win, including a draw, uses the victory menu, which
            // is switched to its DRAW state for a draw.
            if (WinningTeam != GameConstants.ENEMY_TEAM)
			{
                activeDrone = victoryMenu;

                if (WinningTeam == GameConstants.DRAW)
                {
                    victoryMenu.SetState(VictoryDroneMenu.State.DRAW);
                }
			}
            else
            {
                activeDrone = lossMenu;
            }

            if (activeDrone != null)
			{
                activeDrone.gameObject.SetActive(true);
                // Animator parameter isArena is 2 for arena battles or event missions, 1
                // otherwise.
                int isArena = 1;
                if (GetCurrentGameState().ArenaMode() || AccountManager.Current.CurrentMissionChain.EventMission())
                {
                    isArena = 2;
                }
                Animator anim = activeDrone.GetComponent<Animator>();
                if (anim != null)
                {
                    anim.SetInteger("isArena", isArena );
                }
                activeDrone.OnExit += GameManager_Local_OnExit;
                activeDrone.OnRetry += GameManager_Local_OnRetry;
			}

			// Mission completion is recorded only for a player win outside arena mode; arena
			// results are recorded in GameManager_Local_OnExit.
			if (WinningTeam == GameConstants.PLAYER_TEAM && !GetCurrentGameState().ArenaMode())
			{
				AccountManager.Current.MissionCompleted();
			}

			var eventObj = new Newtonsoft.Json.Linq.JObject();
			eventObj["battle_type"] = (int)gameStateManager.CurrentState.battleMode;
			eventObj["mission_mode"] = AccountManager.Current.CurrentMissionChain != null ? (int)AccountManager.Current.CurrentMissionChain.type : -2;
			eventObj["campaign_mission_number"] = AccountManager.Current.CurrentMission.gameData.ID;
			eventObj["max_campaign_mission_number"] = AccountManager.Current.GetLastCompletedStoryMission(AccountManager.Current.CurrentDifficulty);
			eventObj["difficulty"] = (int)AccountManager.Current.CurrentDifficulty;
			// victory is 1 only for a player win, so draws and losses both report 0.
			eventObj["victory"] = (WinningTeam == GameConstants.PLAYER_TEAM ? 1 : 0);
			eventObj["enemy_player_level"] = AccountManager.Current.currentLoadout.EnemyCharacterLevel;
			eventObj["loadout"] = AccountManager.Current.GetPlayerMetricsLoadoutInfo();
            Metrics.LogEvent("battle_end", eventObj);
		}

        /// <summary>
        /// Picks the same menu RoundEndingCo showed, using the same WinningTeam test, removes both
        /// handlers from it so they cannot fire again, and reloads the current mission's level
        /// scene.
        /// </summary>
        void GameManager_Local_OnRetry()
        {
			DroneMenu temp = null;
            if (WinningTeam != GameConstants.ENEMY_TEAM)
            {
                temp = victoryMenu;
            }
            else
            {
                temp = lossMenu;
            }

			if (temp != null)
			{
                temp.OnExit -= GameManager_Local_OnExit;
                temp.OnRetry -= GameManager_Local_OnRetry;
                UIManager.Instance.LoadScene(AccountManager.Current.CurrentMission.viewData.level.scene.sceneName);
			}
        }

		/// <summary>
		/// Unsubscribes from the shown menu. Arena battles record the result with both defense
		/// counts, clear the arena level and load "Empty". A player win loads the loot scene when
		/// rewards exist; every other case loads "Empty".
		/// </summary>
		void GameManager_Local_OnExit()
		{
			DroneMenu temp = null;
			if (WinningTeam != GameConstants.ENEMY_TEAM)
			{
				temp = victoryMenu;
			}
			else
			{
				temp = lossMenu;
			}

			if (temp != null)
			{
				temp.OnExit -= GameManager_Local_OnExit;
				temp.OnRetry -= GameManager_Local_OnRetry;
                if (GetCurrentGameState().ArenaMode())
                {
					AccountManager.Current.SetArenaMissionComplete(WinningTeam, UserDefenseActivated, OpponentDefenseActivated);
					AccountManager.Current.CurrentArenaLevel = null;
					UIManager.Instance.LoadScene("Empty");
                }
				else if (WinningTeam == GameConstants.PLAYER_TEAM)
				{
					if (AccountManager.Current.RewardsExist())
                    {
    					UIManager.Instance.LoadScene("AwesomeLootScene");
                    }
                    else
                    {
	                    UIManager.Instance.LoadScene("Empty");
                    }
				}
				else
				{
					UIManager.Instance.LoadScene("Empty");
				}
			}
		}

		/// <summary>
		/// For each player in the current state, the controller is chosen by team relative to
		/// playerTeam and receives the state and that player's energy.
		/// </summary>
		protected void UpdatePlayers()
		{
			GameState currentState = gameStateManager.CurrentState;

			for (int i = 0; i < currentState.players.Length; ++i)
			{
				playerControllers[(int)getPlayerHudIndexBasedOnTeam(currentState.players[i].team)].OnUpdatedGamestate(gameStateManager.CurrentState, currentState.players[i].energy);
			}
		}

		/// <summary>
		/// Decides whether a player super is active: either a player super unit past ENTER_BATTLE,
		/// or a living player super projectile. Those units and their targets are pulled forward.
		/// Non-projectile units present in both states are interpolated, and the super overlay,
		/// mixer gain and button layering change only when the flag differs from activatingSuper.
		/// </summary>
		protected void UpdateUnits(float alpha)
		{
			GameState currentState = gameStateManager.CurrentState;
			GameState lastState = gameStateManager.LastState;

			bool isPlayerUsingSuper = false;

			foreach (GameUnit unit in currentState.units.Values)
			{
				if (unitAvatars.ContainsKey(unit.id) && unit.SuperAbility() && unit.team == GameConstants.PLAYER_TEAM)
				{
					// Assigned rather than combined, so with several such units the last one
					// enumerated decides, and the projectile pass below can only set it to true.
					isPlayerUsingSuper = unit.state != GameUnit.State.ENTER_BATTLE;

					unitAvatars[unit.id].PullForward(true, false);

					foreach (GameUnit.AttackData attackData in unit.attacks)
					{
						if (unitAvatars.ContainsKey(attackData.defenderId))
						{
							unitAvatars[attackData.defenderId].PullForward(true, false);
						}
					}
				}
			}

			// Units present only in CurrentState, such as ones spawned this tick, are skipped
			// here; OnUnitSpawned places them.
			foreach (GameUnit last in lastState.units.Values)
			{
				if (last.unitData.unitType != GameUnitData.UnitType.PROJECTILE)
				{
					foreach (GameUnit curr in currentState.units.Values)
					{
						if (unitAvatars.ContainsKey(last.id) && last.id == curr.id)
						{
							UpdateUnit(last, curr, alpha);
							break;
						}
					}
				}
				else if (unitAvatars.ContainsKey(last.id) &&
						 last.SuperAbility() &&
						 last.team == GameConstants.PLAYER_TEAM &&
						 last.state != GameUnit.State.DEATH)
				{
					isPlayerUsingSuper = true;
					unitAvatars[last.id].PullForward(true, false);

					if (unitAvatars.ContainsKey(last.targetId))
					{
						unitAvatars[last.targetId].PullForward(true, false);
					}
				}
			}

			if (isPlayerUsingSuper && !activatingSuper)
			{
				darkOverlay.gameObject.SetActive(true);
				activatingSuper = true;

				gamePlayAudioMixer.SetFloat("SuperGain", GameConstants.SUPER_MAKEUP_GAIN);
				gamePlayAudioMixer.SetFloat("SuperGainMusic", GameConstants.SUPER_MAKEUP_GAIN_MUSIC);

				activatingSuperFade = GameConstants.SUPER_FADE_IN;
				foreach (UnitAvatar unitAvatar in unitAvatars.Values)
				{
					unitAvatar.PullSpecialButtonForward(true);
				}
			}
			else if (!isPlayerUsingSuper && activatingSuper)
			{
				activatingSuperFade = GameConstants.SUPER_FADE_OUT;
				activatingSuper = false;

				gamePlayAudioMixer.SetFloat("SuperGain", 0f);
				gamePlayAudioMixer.SetFloat("SuperGainMusic", 0f);

				foreach (UnitAvatar unitAvatar in unitAvatars.Values)
				{
					unitAvatar.PullForward(false, true);
				}
			}
		}


		/// <summary>
		/// During ENTER_BATTLE and the spawn-intro states, and only while the state is unchanged,
		/// the position is tweened between the previous position and startPosition by
		/// betweenWaveTween over elapsed state time. Otherwise position and facing interpolate
		/// linearly by alpha. For example, stateTimeTotal 2 and an interpolated remaining time of
		/// 0.5 evaluate the curve at 0.75.
		/// </summary>
		protected void UpdateUnit(GameUnit last, GameUnit curr, float alpha)
		{
			if (!unitAvatars.ContainsKey(last.id))
			{
				return;
			}

			UnitAvatar ua = unitAvatars[last.id];

			UnityEngine.Vector3 lastWorldPos;
			ConvertGameStateToWorldPosition(last.position, out lastWorldPos);

			UnityEngine.Vector3 currWorldPos;
			ConvertGameStateToWorldPosition(curr.position, out currWorldPos);

			if ((last.state == GameUnit.State.ENTER_BATTLE) ||
				(last.state == GameUnit.State.SPAWN_INTRO) ||
				(last.state == GameUnit.State.SPAWN_INTRO_DELAY))
			{
				if (last.state == curr.state)
				{
					UnityEngine.Vector3 lastStartPos;
					ConvertGameStateToWorldPosition(last.startPosition, out lastStartPos);

					UnityEngine.Vector3 lastDesiredPos;
					ConvertGameStateToWorldPosition(last.desiredPosition, out lastDesiredPos);

					stateTimeRemaining = Mathf.Lerp(last.stateTimeRemaining, curr.stateTimeRemaining, alpha);
					float val = 0f;

					if (last.stateTimeTotal > 0)
					{
						val = betweenWaveTween.Evaluate(1f - (stateTimeRemaining / last.stateTimeTotal));
					}

					ua.UpdatePosition(lastWorldPos, lastStartPos, val);
					ua.UpdateRotation(last.facingAngle, last.facingAngle, val);
				}
			}
			else
			{
				ua.UpdatePosition(lastWorldPos, currWorldPos, alpha);
				ua.UpdateRotation(last.facingAngle, curr.facingAngle, alpha);
			}
		}

		#region IGameCore
		public void AddPlayerController(IPlayer player)
		{
			playerControllers.Add(player);
		}

		public void RemovePlayerController(IPlayer player)
		{
			playerControllers.Remove(player);
		}

		public virtual void AddGameEvent(GameAbility ga)
		{
			gameStateManager.AddGameEvent(ga);
		}

		/// <summary>
		/// Converts the world drop point to fixed-point state space and stamps the ability with the
		/// current simulation time. Only when the simulation accepts it is the event queued and the
		/// ground FX spawned at the target's x and z.
		/// </summary>
		public void UseAbility(int team, GameAbilityData ability, UnityEngine.Vector3 worldPos)
		{
			Fix64Vec2 gamestatePos;
			ConvertWorldToGameStatePosition(worldPos, out gamestatePos);
			GameAbility gameEvent = new GameAbility()
			{
				team = team,
				abilityId = ability.ID,
				level = ability.level,
				targetX = gamestatePos.x,
				targetY = gamestatePos.y,
				time = gameStateManager.Time,
				rarity = ability.rarity
			};
			if (gameStateManager.IsValidGameEvent(gameEvent))
			{
				AddGameEvent(gameEvent);
				addUnitFXObj_Ground((AbilityId)gameEvent.abilityId, new Vector3((float)gamestatePos.x , 0, (float)gamestatePos.y ), team);
			}
		}

		/// <summary>
		/// World x and z become state x and y; world height is dropped, and
		/// ConvertGameStateToWorldPosition puts it back as 0.
		/// </summary>
		public void ConvertWorldToGameStatePosition(Vector3 world, out Fix64Vec2 gamestate)
		{
			gamestate = new Fix64Vec2((Fix64)world.x, (Fix64)world.z);
		}

		public void ConvertGameStateToWorldPosition(Fix64Vec2 gamestate, out Vector3 world)
		{
			world = new Vector3((float)gamestate.x, 0, (float)gamestate.y);
		}

		public List<GameUnit> GetUnits(int team)
		{
			return gameStateManager.CurrentState.GetUnits(team);
		}

		public GameUnit GetClosestUnit(int team, Fix64 posX, Fix64 posY, GameAbilityData ability, bool boss)
		{
			return gameStateManager.CurrentState.GetClosestUnit(team, posX, posY, ability, boss);
		}

		public List<GameUnit> GetUnitsInRange(int team, Fix64Vec2 pos, Fix64 facingAngle, GameAbilityData ability)
		{
			return gameStateManager.CurrentState.AOEGetUnitsInRange(team, pos, facingAngle, ability);
		}
		

		public void SetToBossMusic()
		{
			EventManager.Instance.Send(new FinalWaveStartedEvent());
		}
        public void changeAudioSnapshot(bool inCombat)
        {
            if (inCombat)
            {
                UIManager.Instance.battleFightingSnapShot.TransitionTo(1);
            }
            else
            {
                UIManager.Instance.battleMovementSnapshot.TransitionTo(1);
            }
        }
		/// <summary>
		/// Uses the snapshot of the SnapShotCheckPoint nearest the main camera, combat or
		/// transition, with a one-second transition; with no checkpoints nothing changes.
		/// </summary>
		public void SetToClosestSnapshot(bool inCombat)
		{
            Vector3 camerPos = Camera.main.transform.position;
            float closest = float.MaxValue;
            AudioMixerSnapshot snapShot = null;
            foreach (SnapShotCheckPoint checkpoint in GameObject.FindObjectsOfType<SnapShotCheckPoint>())
            {
                float tempDist = Vector3.Distance(checkpoint.transform.position, camerPos);
                if (tempDist < closest)
                {
                    closest = tempDist;
                    if (inCombat)
                    {
                        snapShot = checkpoint.combatSnapShot;
                    }
                    else
                    {
                        snapShot = checkpoint.transitionSnapshot;
                    }
                }
			}
			if (snapShot != null)
			{
				//can set time here if want.
				snapShot.TransitionTo(1);
			}
		}
        public List<GameUnit> GetUnitsofType(int team, int type)
		{
			return gameStateManager.CurrentState.GetUnitsOfType(team, type);
		}

		public GameUnit GetUnitWithID(int Id)
		{
			return gameStateManager.CurrentState.GetUnitWithID(Id);
		}

		public GameState GetGameStateAtTime(int time)
		{
			return gameStateManager.GetGameStateAtTime(time);
		}

		public GameState GetCurrentGameState()
		{
			return gameStateManager.CurrentState;
		}

		public GameState GetLastGameState()
		{
			return gameStateManager.LastState;
		}

		/// <summary>
		/// Searches the avatars by their own Id rather than by dictionary key, so the cost grows
		/// with the number of avatars.
		/// </summary>
		public UnitAvatar GetUnitAvatar(int gameUnitId)
		{
			foreach (UnitAvatar ua in unitAvatars.Values)
			{
				if (ua.Id == gameUnitId)
				{
					return ua;
				}
			}
			return null;
		}

		public UnitAvatar GetUnitAvatarWithUnitDataID(int unitDataId, int team)
		{
			foreach (UnitAvatar ua in unitAvatars.Values)
			{
				if (ua.m_UnitData.ID == unitDataId && ua.Team == team)
				{
					return ua;
				}
			}
			return null;
		}
        public void HideDefenderReticles(int team)
        {
            List<GameUnit> defenders = GetUnits(team);
            foreach (var defender in defenders)
            {
                if(unitAvatars.ContainsKey(defender.id) && unitAvatars[defender.id].m_UnitReticle != null)
                {
                    unitAvatars[defender.id].m_UnitReticle.gameObject.SetActive(false);
                }
            }
        }
        /// <summary>
        /// Hides the other team's reticles, then collects the units the ability would hit. An area
        /// ability passes friendlyteam to AOEGetUnitsInRange, while a single-target ability looks
        /// in team friendlyteam ^ 1, the other of teams 0 and 1. Targeted avatars are pulled
        /// forward and the rest pushed back.
        /// </summary>
        public void ShowTargetUnit(int friendlyteam, Vector3 pos, GameAbilityData abilityData)
        {
            Fix64Vec2 newPos;
            ConvertWorldToGameStatePosition(pos, out newPos);
            List<int> targets = new List<int>();
            HideDefenderReticles(friendlyteam ^ 1);
            if (abilityData.aoeRadius > 0)
            {
                var temp = GetCurrentGameState().AOEGetUnitsInRange(friendlyteam, newPos, -1, abilityData);
                for (int i = 0; i < temp.Count; i++)
                {
                    targets.Add(temp[i].id);
                }
            }
            else
            {
                GameUnit targetUnit = GetCurrentGameState().SingleTargetGetUnitInRange(friendlyteam ^ 1, newPos, -1, abilityData);
                if (targetUnit != null)
                {
                    targets.Add(targetUnit.id);
                }
            }
            foreach (var unit in unitAvatars.Values)
            {
                unit.PullForward(targets.Contains(unit.Id), true);
            }
        }

		public GamePlayer GetPlayer(int team)
		{
			return GetCurrentGameState().players[team];
		}

		public void PlayScreenShake(float duration, float intensity = .7f, float delay = 0f)
		{
			Camera.main.GetComponent<CameraController>().StartScreenShake(duration, intensity, delay);
		}

		/// <summary>
		/// Skipped when the reference is empty or sound effects are off. Once the clip arrives,
		/// DuplicateAudioFilter decides whether it may play and the source is disabled if not.
		/// Pitch is a random integer from 100 - V up to but not including 100 + V, divided by 100;
		/// with a variance of 10 that is 0.90 to 1.09.
		/// </summary>
		public void PlaySoundFX(AudioSource source, AudioClipRef soundFX, AudioMixerGroup audioMixerGroup)
		{
			if (soundFX == null || soundFX.isNull() ||
                !AudioManager.Instance.SFXEnabled)
			{
				return;
			}

            DalleNiaCaching
			.fxAudioClips
			.Get(soundFX)
			.Then(sfx =>
			{
                if (!DuplicateAudioFilter.TryPlayClip(sfx, source))
                {
                    source.enabled = false;
                    return;
                }
                source.enabled = true;
    			source.clip = sfx;
    			if (source.clip != null)
    			{
    				source.outputAudioMixerGroup = audioMixerGroup;

    				source.pitch = (float)gameRandom.Next(100 - GameConstants.SOUND_PITCH_VARIANCE,
    				                                      100 + GameConstants.SOUND_PITCH_VARIANCE) / 100f;
    				source.Play();
    			}
			});
		}

		/// <summary>
		/// A spell card makes the zone half the level tall at the player's maxSpawnY, lowered by
		/// 12.5 in SWARM. Any other card gets a 12.5-tall zone lowered by 12.5 and pushes every
		/// avatar back. The ground plane follows the zone, and renderer ordering is set only when
		/// visibility actually changes.
		/// </summary>
		public void ShowDropZone(bool show)
		{
			GamePlayer player = GetPlayer(playerTeam);
			float bound = player.maxSpawnY;
            //Resize Drop zone based on type
            if (playerSlots[playerTeam].CurrentCard != null && GameAbilityData.CastSpell(playerSlots[playerTeam].CurrentCard.GameData.attackType))
            {
                SpriteRenderer dropZoneSprite = dropZone.GetComponent<SpriteRenderer>();
                dropZoneSprite.size = new Vector2(dropZoneSprite.size.x, GameConstants.LEVEL_HEIGHT / 2);
                if(GetCurrentGameState().battleMode == GameState.BattleMode.SWARM)
                {
                    bound += -12.5f;
                }
            }
            else
            {
                bound += -12.5f;
                SpriteRenderer dropZoneSprite = dropZone.GetComponent<SpriteRenderer>();
                dropZoneSprite.size = new Vector2(dropZoneSprite.size.x, 12.5f);
                foreach (UnitAvatar unitAvatar in unitAvatars.Values)
                {
                    unitAvatar.PullForward(false, true);
                }
            }
			dropZone.gameObject.transform.localPosition = new Vector3(dropZone.gameObject.transform.localPosition.x, dropZone.gameObject.transform.localPosition.y, bound);
			groundPlane.gameObject.transform.localPosition = dropZone.gameObject.transform.localPosition;
			if (dropZone.activeSelf != show)
			{
				Renderer[] renderers = dropZone.GetComponentsInChildren<Renderer>();
				foreach(Renderer r in renderers)
				{
					r.sortingOrder = 100;
					r.material.renderQueue = 2999;
				}
				dropZone.SetActive(show);
			}
		}
		/// <summary>
		/// Shown only when the deploy time exceeds the spawn intro time. It sits at the cached unit
		/// prefab's HUD height and is destroyed after deploytime seconds. The unit's prefab must
		/// already be cached, since the dictionary indexer throws for a missing key.
		/// </summary>
		public void ShowDeployTimer(Fix64 deploytime, Fix64 deployPosX, Fix64 deployPosY, int spawnUnitId)
		{
			if (deploytime > GameConstants.SPAWN_INTRO_TIME)
			{
				GameObject deployTimer = Instantiate(unitDeployTimerPrefab);
				deployTimer.transform.position = new Vector3((float)deployPosX, unitPrefabs[(UnitName)spawnUnitId].GetComponent<UnitAvatar>().unitHudPosition.position.y, (float)deployPosY + CameraOffset);
				deployTimer.GetComponent<UnitDeployTimer>().Init((float)deploytime);
				Destroy(deployTimer, (float)deploytime);
			}
		}
		/// <summary>
		/// Raycasts up to 1000 units against the Level layer only, then shifts z into state space.
		/// On a miss the hit stays default, so the result is (0, 0, -CameraOffset).
		/// </summary>
		public Vector3 GetHitPoint(UnityEngine.Vector2 pos)
		{
			RaycastHit hit;
			Ray ray = Camera.main.ScreenPointToRay(pos);
			Physics.Raycast(ray, out hit, 1000, 1 << LayerMask.NameToLayer("Level"));
			return new Vector3(hit.point.x, hit.point.y, hit.point.z - CameraOffset);
		}

		/// <summary>
		/// Both out flags are filled even on failure, so callers can see which axis left the
		/// bounds; the result is true only when both pass.
		/// </summary>
		public bool IsValidPosition(UnityEngine.Vector2 pos, Fix64 bodyRadius, out bool validX, out bool validY, out Vector3 hitPoint, int team = 0)
		{
			hitPoint = GetHitPoint(pos);

			GameState gamestate = Instance.GetCurrentGameState();
			validX = gamestate.IsWithinLevelBoundsX((Fix64)hitPoint.x, bodyRadius, team);
			validY = gamestate.IsWithinLevelBoundsY((Fix64)hitPoint.z, bodyRadius, team);

			if (validX && validY)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Spells reach further than units. In SWARM the limit becomes half the level height for
		/// either team; elsewhere the player's limit grows by half the level height. With a level
		/// height of 50, a maxSpawnY of 10 becomes 35.
		/// </summary>
		public Fix64 GetMaxSpawnY(int team, bool spell = false)
		{
			Fix64 y = GetPlayer(team).maxSpawnY;

			if (spell)
			{
				if (GetCurrentGameState().battleMode == GameState.BattleMode.SWARM)
				{
					y = GameConstants.LEVEL_HEIGHT * (Fix64).50f;
                }
                else if (team == GameConstants.PLAYER_TEAM)
				{
					y += GameConstants.LEVEL_HEIGHT * (Fix64).50f;
				}
			}
			return y;
		}

		/// <summary>
		/// By operator precedence the test is (player and SWARM) or enemy, so an enemy spell always
		/// extends half a level height down and a player spell does only in SWARM.
		/// </summary>
		public Fix64 GetMinSpawnY(int team, bool spell = false)
		{
			Fix64 y = GetPlayer(team).minSpawnY;

			if (spell)
			{
				if (team == GameConstants.PLAYER_TEAM && GetCurrentGameState().battleMode == GameState.BattleMode.SWARM || team == GameConstants.ENEMY_TEAM)
				{
					y += (-GameConstants.LEVEL_HEIGHT * (Fix64).50f);
				}
			}
			return y;
		}

		public void FireProjectile(GameUnitProjectile projectile)
		{
			if (unitAvatars.ContainsKey(projectile.id))
			{
				((unitAvatars[projectile.id] as UnitProjectileAvatar)).FireProjectile();
			}
		}

		/// <summary>
		/// Only drops the id mapping; the avatar object itself is not destroyed here.
		/// </summary>
		public void RemoveUnitAvatar(int unitId)
		{
			unitAvatars.Remove(unitId);
		}

		/// <summary>
		/// Detaches and hides the HUD and marks it free; the indexer adds a HUD not yet in the pool
		/// as a free entry.
		/// </summary>
		public void CleanupUnitHudPool(UnitHud hud)
		{
			hud.gameObject.transform.SetParent(null);
			hud.gameObject.SetActive(false);
			unitHudPool[hud] = -1;
		}

		/// <summary>
		/// Positions the pooled instance, adding CameraOffset to z unless ignoreOffset is set,
		/// plays all its systems and destroys it after the longest duration, at least one second. A
		/// destroyed instance compares equal to null in Unity, so the slot reads as empty on later
		/// searches.
		/// </summary>
		public GameObject addIndependentParticleFX(GameObject particleSysGrouping, UnityEngine.Vector3 particleSysLocation, bool ignoreOffset = false)
		{
			int index = getIndependentParticleFXIndex(particleSysGrouping);
			if (index > -1)
			{
				independentParticleFX[index].gameObject.transform.position = new UnityEngine.Vector3(particleSysLocation.x, particleSysLocation.y, particleSysLocation.z + (ignoreOffset ? 0 : CameraOffset));
				independentParticleFX[index].gameObject.SetActive(true);
				float length = 1;
				ParticleSystem[] particleSystems = independentParticleFX[index].GetComponentsInChildren<ParticleSystem>();
				foreach (ParticleSystem ps in particleSystems)
				{
					ps.Play();
					var main = ps.main;
					if (main.duration > length)
					{
						length = ps.main.duration;
					}
				}
				Destroy(independentParticleFX[index].gameObject, length);
				return independentParticleFX[index];
			}
			return null;
		}

		/// <summary>
		/// For the enemy team the enemy ground variant is used when cached, otherwise the default
		/// one; with neither cached it returns null and spawns nothing. The instance is destroyed
		/// after its longest particle duration, at least one second.
		/// </summary>
		public UnitFXObj addUnitFXObj_Ground(AbilityId abilityId, UnityEngine.Vector3 particleSysLocation, int team, bool ignoreOffset = false)
		{
			UnitFXObj temp = null;
			if (team == GameConstants.ENEMY_TEAM && preloadedonGround_UnitFXObjs_enemy.ContainsKey(abilityId))
			{
				temp = Instantiate(preloadedonGround_UnitFXObjs_enemy[abilityId]);
			}

			if (temp == null)
			{
				if (preloadedonGround_UnitFXObjs.ContainsKey(abilityId))
				{
					temp = Instantiate(preloadedonGround_UnitFXObjs[abilityId]);
				}
			}

			if (temp != null)
			{
				temp.gameObject.transform.position = new UnityEngine.Vector3(particleSysLocation.x, particleSysLocation.y, particleSysLocation.z + (ignoreOffset ? 0 : CameraOffset));
				temp.gameObject.SetActive(true);
				float length = 1;
				ParticleSystem[] particleSystems = temp.GetComponentsInChildren<ParticleSystem>();
				foreach (ParticleSystem ps in particleSystems)
				{
					ps.Play();
					var main = ps.main;
					if (main.duration > length)
					{
						length = ps.main.duration;
					}
				}
				Destroy(temp.gameObject, length);
				return temp;
			}
			return null;
		}

		/// <summary>
		/// Same variant choice as the ground FX, but placed at and parented to the target's
		/// projectile target point, with its yaw set to the target's, so it follows the target
		/// until destroyed.
		/// </summary>
		public void addUnitFXObj_OnHitAttach(AbilityId abilityId, UnitAvatar hitTargetAvatar, int team)
		{ 
			UnitFXObj temp = null;
			if (team == GameConstants.ENEMY_TEAM && preloadedonHitAttach_UnitFXObjs_enemy.ContainsKey(abilityId))
			{
				temp = Instantiate(preloadedonHitAttach_UnitFXObjs_enemy[abilityId]);
			}

			if (temp == null)
			{
				if (preloadedonHitAttach_UnitFXObjs.ContainsKey(abilityId))
				{
					temp = Instantiate(preloadedonHitAttach_UnitFXObjs[abilityId]);
				}
			}

			if (temp != null)
			{
				temp.gameObject.transform.position = hitTargetAvatar.projectileTargetPosition.position;

				temp.gameObject.transform.localEulerAngles = new Vector3(temp.gameObject.transform.localEulerAngles.x, hitTargetAvatar.gameObject.transform.localEulerAngles.y, temp.gameObject.transform.localEulerAngles.z);

				temp.gameObject.transform.SetParent(hitTargetAvatar.projectileTargetPosition);
				temp.gameObject.SetActive(true);
				float length = 1;
				ParticleSystem[] particleSystems = temp.GetComponentsInChildren<ParticleSystem>();
				foreach (ParticleSystem ps in particleSystems)
				{
					ps.Play();
					var main = ps.main;
					if (main.duration > length)
					{
						length = ps.main.duration;
					}
				}
				Destroy(temp.gameObject, length);
			}
		}

		/// <summary>
		/// Placed at and parented to the target avatar's root, so it follows the unit; lifetime is
		/// the longest particle duration, at least one second.
		/// </summary>
		public void addUnitFXObj_OnHitBase(AbilityId abilityId, UnitAvatar hitTargetAvatar, int team)
		{ 
			UnitFXObj temp = null;
			if (team == GameConstants.ENEMY_TEAM && preloadedonHitBase_UnitFXObjs_enemy.ContainsKey(abilityId))
			{
				temp = Instantiate(preloadedonHitBase_UnitFXObjs_enemy[abilityId]);
			}

			if (temp == null)
			{
				if (preloadedonHitBase_UnitFXObjs.ContainsKey(abilityId))
				{
					temp = Instantiate(preloadedonHitBase_UnitFXObjs[abilityId]);
				}
			}

			if (temp != null)
			{
				temp.gameObject.transform.position = hitTargetAvatar.gameObject.transform.position;

				temp.gameObject.transform.SetParent(hitTargetAvatar.gameObject.transform);
				temp.gameObject.SetActive(true);
				float length = 1;
				ParticleSystem[] particleSystems = temp.GetComponentsInChildren<ParticleSystem>();
				foreach (ParticleSystem ps in particleSystems)
				{
		        	ps.Play();
					var main = ps.main;
		        	if (main.duration > length)
		        	{
		            	length = ps.main.duration;
		        	}
				}
				Destroy(temp.gameObject, length);
			}
		}

		/// <summary>
		/// Spawned at the source avatar with its yaw but not parented, so it stays where it
		/// started; the instance is returned, or null when no variant is cached.
		/// </summary>
		public UnitFXObj addUnitFXObj_OnSource(AbilityId abilityId, UnitAvatar sourceAvatar, int team)
		{ 
			UnitFXObj temp = null;
			if (team == GameConstants.ENEMY_TEAM && preloadedonSource_UnitFXObjs_enemy.ContainsKey(abilityId))
			{
				temp = Instantiate(preloadedonSource_UnitFXObjs_enemy[abilityId]);
			}

			if (temp == null)
			{
				if (preloadedonSource_UnitFXObjs.ContainsKey(abilityId))
				{
					temp = Instantiate(preloadedonSource_UnitFXObjs[abilityId]);
				}
			}
			if (temp != null)
			{
				temp.gameObject.transform.position = sourceAvatar.gameObject.transform.position;
				temp.gameObject.transform.localEulerAngles = new Vector3(temp.gameObject.transform.localEulerAngles.x, sourceAvatar.gameObject.transform.localEulerAngles.y, temp.gameObject.transform.localEulerAngles.z);
				temp.gameObject.SetActive(true);
				float length = 1;
				ParticleSystem[] particleSystems = temp.GetComponentsInChildren<ParticleSystem>();
				foreach (ParticleSystem ps in particleSystems)
				{
					ps.Play();
					var main = ps.main;
					if (main.duration > length)
					{
						length = ps.main.duration;
					}
				}
				Destroy(temp.gameObject, length);
			}
			return temp;
		}

		/// <summary>
		/// Returns -1 for a null prefab, and otherwise the first empty slot, filled with a new
		/// instance. While scanning, occupied slots holding no particle systems are destroyed and
		/// emptied. With no empty slot it replaces one: each slot scores the lowest playback
		/// fraction among its systems, and the highest score up to 1 wins. A zero-duration system
		/// marks its slot with priority 1, and slot 0 is the default.
		/// </summary>
		public int getIndependentParticleFXIndex(GameObject ps)
		{
			if (ps == null)
			{
				return -1;
			}

			for (int i = 0; i < independentParticleFX.Length; i++)
			{
				if (independentParticleFX[i] == null)
				{
					independentParticleFX[i] = Instantiate(ps);
					return i;
				}
				else
				{
					ParticleSystem[] particleSystems = independentParticleFX[i].GetComponentsInChildren<ParticleSystem>();
					if (particleSystems.Length == 0)
					{
						Destroy(independentParticleFX[i].gameObject);
						independentParticleFX[i] = null;
					}
				}
			}

			int indexToJamInto = 0;
			float maxPercentToBeReplaced = 0f;

			for (int i = 0; i < independentParticleFX.Length; i++)
			{
				ParticleSystem[] particleSystems = independentParticleFX[i].GetComponentsInChildren<ParticleSystem>();
				// 2 means no timed system; such a slot fails the <= 1 test and is never chosen by
				// score. With systems at 0.9 and 0.4 a slot scores 0.4, so a slot at 0.7 is
				// replaced first.
				float totalPlayingPercent = 2f;

				for (int x = 0; x < particleSystems.Length; x++)
				{
					float totalTime = particleSystems[x].main.duration;
					if (totalTime > 0)
					{
						float particlePlaytimePercent = particleSystems[x].time / totalTime;
						if (particlePlaytimePercent < totalPlayingPercent)
						{
							totalPlayingPercent = particlePlaytimePercent;
						}
					}
					else
					{
						indexToJamInto = i;
						maxPercentToBeReplaced = 1f;
					}
				}

				if (totalPlayingPercent <= 1f)
				{
					if (totalPlayingPercent > maxPercentToBeReplaced)
					{
						indexToJamInto = i;
						maxPercentToBeReplaced = totalPlayingPercent;
					}
				}
			}

			Destroy(independentParticleFX[indexToJamInto].gameObject);
			independentParticleFX[indexToJamInto] = Instantiate(ps);
			return indexToJamInto;
		}

		public PLAYER_HUD_INDEX getPlayerHudIndexBasedOnTeam(int team)
		{
			return team == playerTeam ? PLAYER_HUD_INDEX.PLAYER : PLAYER_HUD_INDEX.OPPONENT;
		}

		/// <summary>
		/// Finds the view data by a linear search on game data ID; a unit without view data gets no
		/// avatar. An uncached prefab is logged and then the dictionary indexer throws. Hidden
		/// units get no avatar, so UpdateUnit returns early for them. Visible units get enemy
		/// materials, scale, health, holographic effect and state, then UpdateUnit(unit, unit, 1)
		/// snaps them into place.
		/// </summary>
		protected void OnUnitSpawned(GameUnit unit, bool fromSuper)
		{
			ViewUnitData viewUnitData = null;
			for (int i = 0; i < unitData.units.Length; i++)
			{
				if (unit.unitData.ID == unitData.units[i].gameData.ID)
				{
					viewUnitData = unitData.units[i].viewData;
					break;
				}
			}

			if (viewUnitData != null)
			{
				bool needsCheck = !unitPrefabs.ContainsKey((UnitName)unit.unitDataId);
				if (needsCheck)
				{
					Debug.LogError(string.Format("Cannont Find Unit: {0}",(UnitName) unit.unitDataId));
				}
				GameObject avatarPrefab = unitPrefabs[(UnitName)unit.unitDataId];
				if (unit.StartHidden == false)
				{
					UnitAvatar temp = Instantiate(avatarPrefab.GetComponent<UnitAvatar>(), transform);
					unitAvatars.Add(unit.id, temp);
					unitAvatars[unit.id].Init(unit);
					if (fromSuper)
					{
						unitAvatars[unit.id].PullForward(true, true);
					}
					if (unit.team == GameConstants.ENEMY_TEAM)
					{
						if (enemyMaterials.ContainsKey((UnitName)unit.unitData.ID))
                        {
							temp.setupMaterials(enemyMaterials[(UnitName)unit.unitData.ID].ToArray());
                        }
					}
					temp.SizeModifier = (float)(viewUnitData.visualScale);
					temp.totalHealth = unit.Health;
					temp.Health = unit.Health;
					if (unit.holographic)
					{
						temp.AddHolographicEffect();
					}
					temp.SetState(unit.state);
				}
				UpdateUnit(unit, unit, 1f);
			}
		}

		/// <summary>
		/// Needs a positive attackerId whose avatar is on screen; otherwise no avatar is made. The
		/// projectile spawns at the attacker's first spawn point as a child of this object, and any
		/// instantiation failure is rethrown with the unit name. It is initialised with the
		/// defender, if shown, and the attacker's current placement position, then registered with
		/// the attacker and under its own id.
		/// </summary>
		protected void OnProjectileSpawned(GameUnitProjectile projectile)
		{
			UnitProjectileAvatar avatar = null;

			UnitAvatar attacker = null;
			UnitAvatar defender = null;

			if (projectile.attackerId > 0)
			{
				if (!unitAvatars.ContainsKey(projectile.attackerId))
				{
					// no crash, if attacker is not on screen
					return;
				}
				attacker = unitAvatars[projectile.attackerId];
				if (projectile.defenderId >= 0 && unitAvatars.ContainsKey(projectile.defenderId))
				{
					defender = unitAvatars[projectile.defenderId];
				}

				UnitStatic data = unitData.GetUnitStatic(projectile.unitDataId);
				GameObject projectilePrefab;
                try
                {
					projectilePrefab = unitPrefabs[(UnitName)projectile.unitDataId];
					avatar = Instantiate(projectilePrefab.GetComponent<UnitProjectileAvatar>(),
					                     attacker.projectileSpawnPts[0].position,
					                     attacker.projectileSpawnPts[0].localRotation,
					                     transform);
				}
				catch (Exception e)
				{
					throw new Exception(e.Message + " : Instantiate for " + data.gameData.name);
				}

				
				GameUnit attackerData = GetUnitWithID(projectile.attackerId);
				//Check to set laser line renderer correctly
				LineRenderer lineRenderer = avatar.gameObject.GetComponent<LineRenderer>();
				if (lineRenderer != null && attacker != null)
				{
					// A line renderer on the projectile gets its two ends set to the projectile
					// and the attacker's spawn point.
					lineRenderer.SetPosition(0,avatar.transform.position);
					lineRenderer.SetPosition(1, attacker.projectileSpawnPts[0].position);
				}
				avatar.Init(projectile, defender, attackerData.currentAbility.PlacementPosX, attackerData.currentAbility.PlacementPosY, attacker);
				unitAvatars[attacker.Id].currentProjectiles.Add(projectile);
			}

			if (avatar != null)
			{
				unitAvatars.Add(projectile.id, avatar);
			}
		}

		/// <summary>
		/// Attacking a shown defender resets AttackIndex to 0 only when the avatar had no target
		/// before, then stores defender.Clone(). A null or unshown defender clears the target.
		/// </summary>
		protected void OnUnitSetTarget(GameUnit attacker, GameUnit defender)
		{
			if (unitAvatars.ContainsKey(attacker.id))
			{
				if (defender != null && unitAvatars.ContainsKey(defender.id) && unitAvatars.ContainsKey(attacker.id))
                {
					if (unitAvatars[attacker.id].currentTarget == null)
					{
						unitAvatars[attacker.id].AttackIndex = 0;
					}
					unitAvatars[attacker.id].currentTarget = defender.Clone() as GameUnit;
				}
				else
				{
					unitAvatars[attacker.id].currentTarget = null;
				}
			}
		}

		/// <summary>
		/// For each hit on a shown defender, FX are chosen for team avatar.team ^ 1, the attacking
		/// side for teams 0 and 1. Damage lowers the avatar's health. In arena battles an essential
		/// unit also updates the health bar, and each segment loss counts toward that side's
		/// defense total. Status effects follow.
		/// </summary>
		protected void OnUnitAttacked(int unitId, List<GameUnit.AttackData> attacks)
		{
			foreach (GameUnit.AttackData attackData in attacks)
			{
				if (unitAvatars.ContainsKey(attackData.defenderId))
				{
					UnitAvatar avatar = unitAvatars[attackData.defenderId];

					addUnitFXObj_OnHitAttach((AbilityId)attackData.abilityDataId, avatar, avatar.team ^ 1);
					addUnitFXObj_OnHitBase((AbilityId)attackData.abilityDataId, avatar, avatar.team ^ 1);

					if (attackData.unitDamage > 0)
					{
						avatar.Health -= attackData.unitDamage;
                        if (GetCurrentGameState().ArenaMode() && avatar.unit.Essential)
                        {
                            hud.playerUI.SetHealthDisplay(avatar.Team, (float)avatar.Health / (float)avatar.totalHealth);
                            if (avatar.LostSegmentHealth)
                            {
                                if (avatar.Team == GameConstants.PLAYER_TEAM)
                                {
                                    UserDefenseActivated += 1;
                                    hud.playerUI.RemoveHealthSegment(avatar.Team);
                                }
                                else
                                {
                                    OpponentDefenseActivated += 1;
                                    AccountManager.Current.OpponentDefenseActivated(avatar.SegmentsLost);
									hud.playerUI.RemoveHealthSegment(avatar.Team);
                                }
                            }
                        }
					}

					if (attackData.statusEffects != null)
					{
						for (int i = 0; i < attackData.statusEffects.Count; i++)
						{
							avatar.AddStatusEffect(
								attackData.statusEffects[i].effect,
								attackData.statusEffects[i].element,
								attackData.statusEffects[i].duration,
								attackData.statusEffects[i].modifier,
								attackData.abilityElements
							);
						}
					}
				}
			}
		}

		/// <summary>
		/// A special-attack bonus sets AttackIndex to -1 on entering ATTACKING. An essential unit's
		/// death starts 0.75 s of slow motion for team 0, or on the last enemy wave. DEATH is
		/// forwarded here only for AOE and projectile units; other units get it through
		/// OnUnitDeath.
		/// </summary>
		protected void OnUnitStateChanged(GameUnit unit, GameUnit.State oldstate, GameUnit.State newstate, Fix64 stateTime)
		{
			if (unitAvatars.ContainsKey(unit.id))
			{
				UnitAvatar ua = unitAvatars[unit.id];

				if (newstate == GameUnit.State.ATTACKING && unit.UseSpecialAttackBonus)
				{
					ua.AttackIndex = -1;
				}

				if (newstate == GameUnit.State.DEATH && unit.Essential)
				{
					if (unit.team == 0 || gameStateManager.CurrentState.currentCharacterWave == currentLoadout.opponent.waves.Length - 1)
					{
						slowMoTime = .75f;//user time BC IOS has issues with Delta time and the slow time.	
                        unitAvatars[unit.id].UpdateLayerMask("Units");
					}
				}

				//AOE DEATH also handles when to "despawn" the unit
				if (newstate != GameUnit.State.DEATH ||
					(newstate == GameUnit.State.DEATH && (unit.unitData.unitType == GameUnitData.UnitType.AOE || unit.unitData.unitType == GameUnitData.UnitType.PROJECTILE  )))
				{
					ua.SetState(newstate);
				}
			}
		}

		/// <summary>
		/// After DEATH is set the mapping is dropped, so every later event for this id is ignored.
		/// </summary>
		protected void OnUnitDeath(GameUnit unit)
		{
			if (unitAvatars.ContainsKey(unit.id))
			{
				unitAvatars[unit.id].SetState(GameUnit.State.DEATH);
				RemoveUnitAvatar(unit.id);
			}
		}
		protected void OnAbilityChanged(GameUnit unit, GameAbilityData newAbility)
		{
			if (unitAvatars.ContainsKey(unit.id))
			{
				unitAvatars[unit.id].ApplyAbilty(newAbility);
			}
		}

		protected void OnActivateSpecialAttack(GameUnit unit, float pct)
		{
			if (unitAvatars.ContainsKey(unit.id))
			{
				unitAvatars[unit.id].ActivateSpecialAttack(pct);
			}
		}

		/// <summary>
		/// Only player-team units drive the leader bonus timer on the HUD.
		/// </summary>
		protected void OnUpdateLeaderBonusTimer(GameUnit unit, float pct)
		{
			if (unit.team == GameConstants.PLAYER_TEAM)
			{
				hud.playerUI.leaderBonusHud.UpdateTimer(pct);
			}
		}
		#endregion

		/// <summary>
		/// True once RoundEndingCo has stored a non-negative winning team; StartGame resets it to
		/// -1.
		/// </summary>
		public bool RoundOver()
		{
			return WinningTeam >= 0;
		}

		/// <summary>
		/// Editor view: outlines the level at this object's position, then draws a small cube two
		/// units above each unit, blue for LastState and cyan for CurrentState.
		/// </summary>
		public void OnDrawGizmos()
		{
			Gizmos.DrawWireCube(transform.position, new UnityEngine.Vector3(levelWidth, 0.1f, levelHeight));

			if (gameStateManager != null)
			{
				// draw last state in blue
				Gizmos.color = UnityEngine.Color.blue;

				if (gameStateManager.LastState != null)
				{
					foreach (GameUnit unit in gameStateManager.LastState.units.Values)
					{
						if (unit != null)
						{
							UnityEngine.Vector3 unitPos;
							ConvertGameStateToWorldPosition(unit.position, out unitPos);

							Gizmos.DrawCube(unitPos + (UnityEngine.Vector3.up * 2.0f), UnityEngine.Vector3.one * 0.2f);
						}
					}
				}

				// draw current state in cyan
				Gizmos.color = UnityEngine.Color.cyan;

				if (gameStateManager.CurrentState != null)
				{
					foreach (GameUnit unit in gameStateManager.CurrentState.units.Values)
					{
						if (unit != null)
						{
							UnityEngine.Vector3 unitPos;
							ConvertGameStateToWorldPosition(unit.position, out unitPos);

							Gizmos.DrawCube(unitPos + (UnityEngine.Vector3.up * 2.0f), UnityEngine.Vector3.one * 0.2f);
						}
					}
				}
			}
		}

		public void ScaleHud(float adjustedScale)
		{
			hud.playerUI.ScaleHud(adjustedScale);
		}

		/// <summary>
		/// Claims the first free pooled HUD for uid. When none is free, a new one is instantiated
		/// and added as already owned, so the pool grows beyond UNIT_HUD_POOL_SIZE instead of
		/// failing.
		/// </summary>
		public UnitHud GetUnitHud(int uid)
		{
			UnitHud unitHud = null;
			foreach (KeyValuePair<UnitHud, int> entry in unitHudPool)
			{
				if (entry.Value == -1)
				{
					unitHudPool[entry.Key] = uid;
					unitHud = entry.Key;
					break;
				}
			}
			if (unitHud == null)
			{
				UnitHud uh = Instantiate(unitHudPrefab).GetComponent<UnitHud>();
				unitHudPool.Add(uh, uid);
				unitHud = uh;
			}
			return unitHud;
		}
	}
}
