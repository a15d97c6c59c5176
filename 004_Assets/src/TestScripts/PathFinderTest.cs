/*
 * Runs a pathfinding search one step per frame so it can be watched. Start loads static data
 * through GameStateTest's helpers, builds a state with two spawned units, gives the second unit
 * the origin as its target and starts the pathfinder on it. The coroutine advances the search and
 * sets a dirty flag, and LateUpdate redraws the state and the search through GameStateDebug at
 * most once per frame.
 */
using DalleNia.State;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DalleNia.Test
{
    public class PathFinderTest : MonoBehaviour
    {
        bool isDirty = true;
        public GameStateDebug gameStateDebug;

        GameState gameState;
        PathFinder pathfinder;

        void Start()
        {
            GameUnitData[] unitDatas = GameStateTest.CreateTestGameUnitData();
            GameUnitData.Load(unitDatas);
            GameAbilityData[] abilityDatas = GameStateTest.CreateTestGameAbilityData();
            GameAbilityData.Load(abilityDatas);

            gameState = GameState.CreateFromLoadout(GameStateTest.CreateTestLoadout());
            gameState.Logger = new GameStateLogger();

            // unit 1
            gameState.SpawnUnit(11, 1, -1, 2, 12, 0, 1, Rarity.BASIC, GameAbilityData.AttackType.CHARACTER_ATTACK );

            // unit 2
            GameUnit unit2 = gameState.SpawnUnit(11, 0, -1, 1, 8, 0, 1, Rarity.BASIC, GameAbilityData.AttackType.CHARACTER_ATTACK);
            unit2.targetPosition = Fix64Vec2.Zero;

            pathfinder = new PathFinder();
            // The pathfinder writes to the same logger as the game state.
            pathfinder.Logger = gameState.Logger;
            pathfinder.Initialize(unit2, gameState);

            StartCoroutine(FindPath());
        }

        IEnumerator FindPath()
        {
            // Step runs once per frame; coroutines resume after Update and before LateUpdate, so
            // each step is drawn in the frame it ran.
            while (!pathfinder.isDone())
            {
                pathfinder.Step();
                isDirty = true;
                yield return null;
            }

            Debug.Log("Pathfinder is done!");
        }

        public void LateUpdate()
        {
            // Unity's bool conversion makes gameStateDebug false when it is null or destroyed, and
            // nothing is redrawn once the search is done and the flag is cleared.
            if (gameStateDebug && gameStateDebug.gameObject.activeInHierarchy && isDirty)
            {
                gameStateDebug.RenderGameState(gameState);
                gameStateDebug.RenderPathFinder(pathfinder);
                isDirty = false;
            }
        }
    }
}
