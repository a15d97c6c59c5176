/*
 * Runs a tick-based simulation of a game as two parallel states: CurrentState, which runs one tick
 * ahead with no event handler, and LastState, which trails by one tick and reports spawns,
 * attacks, deaths and other unit changes through this class's handler overrides to the public
 * delegate fields. Each tick first applies the recorded abilities whose time matches that tick and
 * then simulates. Snapshots saved when an ability takes effect let GetGameStateAtTime and the Time
 * setter rebuild a past tick by replaying from the nearest earlier snapshot. Initialize must run
 * before any other member.
 */
using FixMath.NET;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;


namespace DalleNia.State
{
    public class GameStateManager : IGameStateEventHandler
    {
        /// <summary>
        /// Saved copies of the state; the first comes from Initialize and later ones from
        /// GetGameStateAtTime. The search there assumes they are in ascending time order, and
        /// SetTime drops those past its target.
        /// </summary>
        private List<GameState> snapshots = new List<GameState>();
        /// <summary>
        /// Recorded abilities, each tagged with the tick it applies on; within one tick they are
        /// applied in list order, and only if the state accepts them as valid.
        /// </summary>
        public List<GameAbility> gameEvents = new List<GameAbility>();
        public Loadout loadout {get; private set; }

        private int _time;
        /// <summary>
        /// Setting Time rebuilds CurrentState at that tick through SetTime; LastState is left as it
        /// is.
        /// </summary>
        public int Time
        {
            get { return _time; }
            set
            {
                _time = value;
                SetTime(_time);
            }
        }

        private GameState _currentState;
        public GameState CurrentState
        {
            get { return _currentState; }
            private set { _currentState = value; }
        }

        public GameState LastState
        {
            get;
            private set;
        }

        public ILogger Logger;

        public void Initialize(Loadout loadout)
        {
            this.loadout = loadout;
            _currentState = GameState.CreateFromLoadout(loadout, this);
            // CurrentState is kept silent so that only LastState, which replays the same ticks one
            // step later, raises events to this manager.
            _currentState.gameStateEventHandler = null;
            LastState = new GameState(_currentState);
            LastState.gameStateEventHandler = this;
            // Seed snapshot that later lookups can fall back to.
            snapshots.Add(new GameState(_currentState));
        }

        public bool IsDone()
        {
            if (GetWinningTeam() != -1)
            {
                // Once a team has won, Step no longer advances CurrentState, so LastState is
                // brought level here so that the final tick's events still fire.
                if (_time > 0 && _currentState.time != LastState.time)
                {
                    Step(LastState, _time-1, false);
                }
                return true;
            }
            return false;
        }

        /// <returns>-1 if none yet</returns>
        public int GetWinningTeam()
        {
            return CurrentState.GetWinningTeam();
        }

        /// <summary>
        /// With _time at 5, LastState replays tick 4 (when intro is true, or when its time differs
        /// from CurrentState's), both states are checked for equality, and CurrentState then runs
        /// tick 5, leaving _time at 6.
        /// </summary>
        public void Step(bool intro)
        {
            if (_time > 0)
            {
                if(intro || _currentState.time != LastState.time)
                {
                    Step(LastState, _time - 1, intro);
                }
            }

            // After catching up, LastState should equal CurrentState as it stood after the
            // previous call; a mismatch means replaying the same abilities gave a different
            // result.
            if(_time > 0 && !_currentState.Equals(LastState)) 
            {
                throw new Exception("Something went wrong");
            }

            if (GetWinningTeam() == -1)
            {
                // _time++ passes the tick number before incrementing it, so the abilities for the
                // current tick are applied first.
                Step(_currentState, _time++, intro);
            }
        }

        /// <summary>
        /// Applies every valid ability for the given tick to the given state, then simulates it in
        /// intro or normal mode.
        /// </summary>
        private void Step(GameState state, int time, bool intro)
        {
            for (int i = 0; i < gameEvents.Count; i++)
            {
                if (gameEvents[i].time == time)
                {
                    if (state.IsValidEvent(gameEvents[i]))
                        gameEvents[i].Apply(state);
                }
            }
            if (intro) state.IntroSimulate();
            else state.Simulate();
        }

        /// <returns>true if its done for good</returns>
        public bool IntroDone()
        {
            // The intro counts as finished only when every unit in CurrentState is idle.
            foreach (var unit in _currentState.units.Values)
            {
                if (unit.state != GameUnit.State.IDLE) return false;
            }
            // fast forward to current game state
            Step(LastState, _time-1, true);
            // After the intro, tick counting restarts from zero.
            _time = 0;
            return true;
        }

        public GameState GetGameStateAtTime(int time)
        {
            GameState retVal = null;

            // A requested tick at or past CurrentState's time starts from a copy of CurrentState
            // instead of a snapshot.
            if (time >= _currentState.time)
            {
                retVal = new GameState(_currentState);
            }
            else
            {
                GameState retSnapshot = null;
                // Takes the last snapshot whose time is not after the requested tick, stopping at
                // the first later one.
                for (int i = 0; i < snapshots.Count; ++i)
                {
                    if (snapshots[i].time <= time)
                        retSnapshot = snapshots[i];
                    else
                        break;
                }
                retVal = new GameState(retSnapshot);
            }

            // Replays ticks from the chosen start up to the requested time, applying that tick's
            // valid abilities before each simulation.
            for (int i = retVal.time; i < time; ++i)
            {
                bool applied = false;
                for (int j = 0; j < gameEvents.Count; j++)
                {
                    if (gameEvents[j].time == i)
                    {
                        if (retVal.IsValidEvent(gameEvents[j]))
                        {
                            gameEvents[j].Apply(retVal);
                            applied = true;
                        }
                    }
                }
                retVal.Simulate();
                // A snapshot is saved only after ticks where an ability took effect, so later
                // lookups can resume from there.
                if (applied) snapshots.Add(new GameState(retVal));

            }

            return retVal;
        }

        /// <summary>
        /// Returns abilities scheduled strictly after the given tick, in list order; an ability at
        /// exactly that tick is left out.
        /// </summary>
        public List<GameAbility> GetGameAbilitesSinceTime(int time)
        {
            var retVal = new List<GameAbility>();
            for (int j = 0; j < gameEvents.Count; j++)
            {
                if (gameEvents[j].time > time)
                {
                    retVal.Add(gameEvents[j]);
                }
            }
            return retVal;
        }

        private void SetTime(int time)
        {
            // Snapshots later than the target are removed before CurrentState is rebuilt from the
            // remaining ones.
            while(snapshots[snapshots.Count - 1].time > time)
            {
                snapshots.RemoveAt(snapshots.Count - 1);
            }

            CurrentState = GetGameStateAtTime(time);
        }

        public void FastForwardTimeTo(int time)
        {
            // Steps one tick at a time until _time reaches the target or a team has won.
            while (time > _time && GetWinningTeam() == -1)
            {
                Step(false);
            }
        }

        /// <summary>
        /// Validity is checked against CurrentState, which is one tick ahead of LastState.
        /// </summary>
        public bool IsValidGameEvent(GameAbility gameEvent)
        {
            return _currentState.IsValidEvent(gameEvent);
        }

        public void AddGameEvent(GameAbility gameEvent)
        {
            gameEvents.Add(gameEvent);
        }

        public delegate void UnitSpawnedDelegate(GameUnit unit, bool fromSuper);
        /// <summary>
        /// Each event delegate starts as an empty method, so the handler overrides can invoke it
        /// without assigning a listener first.
        /// </summary>
        public UnitSpawnedDelegate OnUnitSpawned = delegate (GameUnit a, bool b) { };
        public override void UnitSpawned(GameUnit unit, bool fromSuper)
        {
            OnUnitSpawned(unit, fromSuper);
        }

        public delegate void UnitDeathDelegate(GameUnit unit);
        public UnitDeathDelegate OnUnitDeath = delegate (GameUnit a) { };

        public delegate void ProjectileSpawnedDelegate(GameUnitProjectile projectile);
        public ProjectileSpawnedDelegate OnProjectileSpawned = delegate (GameUnitProjectile a) { };
        public override void ProjectileSpawned(GameUnitProjectile projectile)
        {
            OnProjectileSpawned(projectile);
        }

        public delegate void UnitSetTargetDelegate(GameUnit attacker, GameUnit defender);
        public UnitSetTargetDelegate OnUnitSetTarget = delegate (GameUnit a, GameUnit b) { };
        public override void UnitSetTarget(GameUnit attacker, GameUnit defender)
        {
            OnUnitSetTarget(attacker, defender);
        }

        public delegate void UnitAttackedDelegate(int unitId, List<GameUnit.AttackData> attacks);
        public UnitAttackedDelegate OnUnitAttacked = delegate (int a, List<GameUnit.AttackData> b) { };
        public override void UnitAttacked(int unitId, List<GameUnit.AttackData> attacks)
        {
            OnUnitAttacked(unitId, attacks);
        }

        public delegate void UnitStateChangedDelegate(GameUnit unit, GameUnit.State oldstate, GameUnit.State newstate, Fix64 stateTime);
        public UnitStateChangedDelegate OnUnitStateChanged = delegate (GameUnit a, GameUnit.State b, GameUnit.State c, Fix64 d) { };
        public override void UnitStateChanged(GameUnit unit, GameUnit.State oldstate, GameUnit.State newstate, Fix64 stateTime)
        {
            OnUnitStateChanged(unit, oldstate, newstate, stateTime);
        }

        public override void UnitDeath(GameUnit unit)
        {
            OnUnitDeath(unit);
        }

        public delegate void UnitStateAbilityChange(GameUnit unit, GameAbilityData newAbility);
        public UnitStateAbilityChange OnAbilityChanged = delegate (GameUnit a, GameAbilityData b) { };
        public override void UnitAbilityChanged(GameUnit unit, GameAbilityData newAbility)
        {
            OnAbilityChanged(unit, newAbility);
        }

        public delegate void UnitActivateSpecialAttackDelegate(GameUnit unit, float pct);
        public UnitActivateSpecialAttackDelegate OnActivateSpecialAttack = delegate (GameUnit a, float b) { };
        public override void UnitActivateSpecialAttack(GameUnit unit, float pct)
        {
            OnActivateSpecialAttack(unit, pct);
        }

        public delegate void UnitUpdateLeaderBonusTimerDelegate(GameUnit unit, float pct);
        public UnitUpdateLeaderBonusTimerDelegate OnUpdateLeaderBonusTimer = delegate (GameUnit a, float b) { };
        public override void UnitUpdateLeaderBonusTimer(GameUnitCaptain unit, float pct)
        {
            OnUpdateLeaderBonusTimer(unit, pct);
        }

        // For use in syncing logic with server
        public void SyncGameStates()
        {
            // CurrentState becomes a copy of LastState, one tick back. _time is set directly,
            // which skips the Time setter, so snapshots are not trimmed.
            CurrentState = new GameState(LastState);
            _time = CurrentState.time;
        }
    }
}
