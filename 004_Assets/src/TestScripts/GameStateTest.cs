/*
 * Compares two game states run from the same loadout over the same ticks. Start loads unit and
 * ability data from a JSON file, creates the live state and a copy, and at once simulates the copy
 * for targetTestTime ticks with the scripted abilities. RunSimulation then advances the live state
 * one tick every quarter second, applying the same abilities and drawing it through
 * GameStateDebug. At tick 20 it logs whether both states are equal.
 */
using FixMath.NET;
using Newtonsoft.Json.Linq;
using DalleNia.Shared;
using DalleNia.State;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TaggedLogger;

namespace DalleNia.Test
{
    public class GameStateTest : MonoBehaviour
    {
        private enum UNIT_ID
        {
            DINO = 1,
            BOY = 2,
            GIRL = 3,
        }

        /// <summary>
        /// These values are cast to int for GameAbility.abilityId, so they must match ability IDs
        /// in the loaded data.
        /// </summary>
        private enum ACTION_ID
        {
            DINO_ATTACK = 1,
            BOY_ATTACK = 2,
            GIRL_ATTACK = 3,
        }

        GameState gameState;
        GameState copyTest;

        public GameStateDebug gameStateDebug;
        public Text tickLabel;

        /// <summary>
        /// When non-null, CreateTestLoadout returns this instead of building a new loadout.
        /// </summary>
        public static Loadout currentLoadout;

        /// <summary>
        /// Scripted abilities keyed to ticks by their time field; GetEventAtTime applies only the
        /// first one for each tick.
        /// </summary>
        public List<GameAbility> gameEvents = new List<GameAbility>();

        /// <summary>
        /// The number of ticks simulated ahead on the copy, and the tick at which the two states
        /// are compared.
        /// </summary>
        int targetTestTime = 20;

        // Start is called before the first frame update
        void Start()
        {
            // Each loader opens and parses the JSON file on its own, so the file is read twice.
            GameUnitData.Load(CreateTestGameUnitData());
            GameAbilityData.Load(CreateTestGameAbilityData());
            gameState = GameState.CreateFromLoadout(CreateTestLoadout());

            // what if we do this, make a separate gamestate
            // and confirm they are equal    
            copyTest = new GameState(gameState);
            // Ticks 5, 7 and 10 fall inside the 20-tick pre-run, while the tick-45 ability only
            // ever reaches the live state.
            gameEvents.Add(new GameAbility
            {
                time = 5,
                team = 0,
                abilityId = (int)ACTION_ID.DINO_ATTACK,
                targetX = 100,
                targetY = 100,
            });
            gameEvents.Add(new GameAbility
            {
                time = 7,
                team = 1,
                abilityId = (int)ACTION_ID.BOY_ATTACK,
                targetX = 100,
                targetY = 100,

            });
            gameEvents.Add(new GameAbility
            {
                time = 10,
                team = 1,
                abilityId = (int)ACTION_ID.DINO_ATTACK,
                targetX = 100,
                targetY = 100,

            });
            gameEvents.Add(new GameAbility
            {
                time = 45,
                team = 1,
                abilityId = (int)ACTION_ID.DINO_ATTACK,
                targetX = 100,
                targetY = 100,

            });
            // Both loops apply a tick's ability before simulating that tick, which keeps the two
            // runs comparable.
            for (int i = 0; i < targetTestTime; i++)
            {
                var currentEvent = GetEventAtTime(i);
                if (currentEvent != null)
                {
                    currentEvent.Apply( copyTest );
                }
                copyTest.Simulate();
            }

            StartCoroutine(RunSimulation());
        }

        /// <summary>
        /// Linear scan that returns the first ability whose time equals the tick, or null when none
        /// does; a second ability on the same tick is never returned.
        /// </summary>
        GameAbility GetEventAtTime(int time)
        {
            for (int j = 0; j < gameEvents.Count; j++)
            {
                if (gameEvents[j].time == time)
                {
                    GameAbility gameEvent = gameEvents[j];
                    return gameEvent;
                }
            }
            return null;
        }

        System.Collections.IEnumerator RunSimulation()
        {
            float waitTime = 0.25f;
            // 180 ticks at 0.25 seconds each take about 45 seconds of real time.
            for (int time = 0; time < 3 * 60; time++)
            {
                // Checked before this tick's Simulate, so by now the live state has run ticks 0 to
                // 19, the same 20 ticks as the copy.
                if (time == targetTestTime)
                {
                    Debug.LogFormat("Gamestates at time {0} are equal? {1}", targetTestTime, gameState.Equals(copyTest));
                }
                // The wait comes first, so the label and the first Simulate appear after a quarter
                // second.
                yield return new WaitForSeconds(waitTime);
                tickLabel.text = time.ToString();
                GameAbility gameEvent = GetEventAtTime(time);
                if (gameEvent != null)
                {
                    Debug.LogFormat("Applying Action at time = {0}", time);
                    gameEvent.Apply(gameState);
                }
                gameState.Simulate();
                // Redraws every tick; GameStateDebug uploads the pixels the next time the object
                // renders.
                gameStateDebug.RenderGameState(gameState);
                
            }
        }

        /// <summary>
        /// Otherwise builds a loadout whose player and opponent are two separate Team objects made
        /// with the same arguments.
        /// </summary>
        public static Loadout CreateTestLoadout()
        {
            if (currentLoadout != null)
                return currentLoadout;

            Loadout loadout = new Loadout();
            Team testTeam = new Team(1, 0, AbilityId.NONE);
            loadout.player = testTeam;

            Team opponent = new Team(1, 0, AbilityId.NONE);
            loadout.opponent = opponent;
            return loadout;
        }

        public static GameUnitData[] CreateTestGameUnitData()
        {
            string testString = null;
            
            // The relative path resolves against the process working directory, and FileMode.Open
            // throws if the file is absent.
            using (FileStream fileStream = new FileStream("../../server/data/static_data.json", FileMode.Open))
            {
                StreamReader streamReader = new StreamReader(fileStream);
                testString = streamReader.ReadToEnd();
                streamReader.Close();
            }

            var jsonObject = JObject.Parse(testString);
            // The as cast gives null if the units key is missing or is not an object, and the next
            // line then throws.
            var unitObject = jsonObject["units"] as JObject;
            // The keys are parsed as ints and then dropped; only the values are returned.
            var unitDictionary = unitObject.ToObject<Dictionary<int, GameUnitData>>();
            return unitDictionary.Values.ToArray();
        }

        public static GameAbilityData[] CreateTestGameAbilityData()
        {
            string testString = null;

            using (FileStream fileStream = new FileStream("../../server/data/static_data.json", FileMode.Open))
            {
                StreamReader streamReader = new StreamReader(fileStream);
                testString = streamReader.ReadToEnd();
                streamReader.Close();
            }

            var jsonObject = JObject.Parse(testString);
            // Same parsing as CreateTestGameUnitData, but from the abilities key.
            var unitObject = jsonObject["abilities"] as JObject;
            var unitDictionary = unitObject.ToObject<Dictionary<int, GameAbilityData>>();
            return unitDictionary.Values.ToArray();
        }

        /// <summary>
        /// Spawns a 10 × 10 grid of 100 units of one type into the given state.
        /// </summary>
        public static void SpawnTest(GameState gs, UnitName unitName = UnitName.DEREK_A1)
        {
            int size = 10;
            for (int x = 0; x < size; x++)
            {
                for (int z = 0; z < size; z++)
                {
                    // Columns step by LEVEL_WIDTH / size from the left edge, so x = 0 gives
                    // -LEVEL_WIDTH / 2.
                    Fix64 xpos = -GameConstants.LEVEL_WIDTH / 2 + GameConstants.LEVEL_WIDTH / size * x;
                    // Rows run from -8 up to 1.9 in steps of 1.1; for example, z = 9 gives -8 +
                    // 9.9.
                    Fix64 zpos = -8 + z * 1.1;
                    GameUnit box = gs.SpawnUnit((int)unitName, 0, 0, xpos, zpos, 0, 1, Rarity.BASIC, GameAbilityData.AttackType.CHARACTER_ATTACK );
                }
            }
        }
    }
}
