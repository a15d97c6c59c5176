using System;
using System.Collections.Generic;
using System.Linq;
using DalleNia;
using DalleNia.Shared;
using DalleNia.State;
using DalleNia.UI;
using FixMath.NET;
using Game.Tests.Menus;
using Game.Tests.Startup;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Method = DalleNia.State.GameAbilityData.TargetMethod;
using Pref = DalleNia.State.GameAbilityData.TargetPref;

namespace Game.Tests.Battle
{
    // The battle's rules in the simulation, in matches of the tests' own loadouts played beside the story battle that
    // the fixture entered: its game manager has loaded the shipped static data (SetupCo) and is what the state calls on
    // (the current loadout, which each test sets to its own and gives back).
    [Collection("Game")]
    public class BattleRulesTests : IClassFixture<StoryBattle>, IDisposable
    {
        const int PLAYER = 0, ENEMY = 1;
        readonly Loadout live;
        readonly GameStart game;

        public BattleRulesTests(GameStart game, StoryBattle battle)
        {
            this.game = game;
            Assert.True(battle.entered, game.Log);
            live = GameManager_Local.Instance.currentLoadout;
        }

        public void Dispose() { GameManager_Local.Instance.currentLoadout = live; }

        static CharacterLoadout Unit(UnitName name, bool essential = true, float healthMod = 1f)
        {
            return new CharacterLoadout(name, essential: essential, healthMod: healthMod);
        }

        // A match: the player's units and the enemy's waves, each wave's units spawned where the state places them.
        Loadout Match(GameState.BattleMode mode, CharacterLoadout[] player, params CharacterLoadout[][] waves)
        {
            var loadout = new Loadout { battleMode = mode, EnemyCharacterLevel = 1, AllyCharacterLevel = 1, opponent = new Team(waves.Length) };
            loadout.player.waves[0].characterLoadouts.AddRange(player);
            for (int i = 0; i < waves.Length; i++)
            {
                loadout.opponent.waves[i].characterLoadouts.AddRange(waves[i]);
                loadout.opponent.waves[i].enemyDeck.AddRange(live.opponent.waves[0].enemyDeck);
            }
            GameManager_Local.Instance.currentLoadout = loadout;
            return loadout;
        }

        Loadout Duel(GameState.BattleMode mode = GameState.BattleMode.OVERPOWER, UnitName player = UnitName.DEREK_A1)
        {
            return Match(mode, new[] { Unit(player) }, new[] { Unit(UnitName.TRICERACHOPS_A1) });
        }

        // The state as the round starts: made from the loadout, its units through their entrance.
        static GameState Fielded(Loadout loadout)
        {
            var state = GameState.CreateFromLoadout(loadout);
            while (state.units.Values.Any(u => u.state != GameUnit.State.IDLE)) state.IntroSimulate();
            return state;
        }

        static GameUnit Essential(GameState state, int team)
        {
            return state.units.Values.Single(u => u.team == team && u.Essential);
        }

        static GameAbility Card(int team, int abilityId, Fix64Vec2 at, int time = 0)
        {
            return new GameAbility { team = team, abilityId = abilityId, level = 1, rarity = Rarity.BASIC, targetX = at.x, targetY = at.y, time = time };
        }

        // The game manager's way: the intro stepped until every unit stands, then a step each tick until a team wins.
        static GameStateManager Play(Loadout loadout, params GameAbility[] cards)
        {
            var manager = new GameStateManager();
            manager.Initialize(loadout);
            foreach (var card in cards) manager.AddGameEvent(card);
            while (!manager.IntroDone()) manager.Step(true);
            for (int tick = 0; tick < 6000 && !manager.IsDone(); tick++) manager.Step(false);
            return manager;
        }

        [Fact]
        public void AMatchFromALoadoutRunsToTheSameWinnerEveryTime()
        {
            var loadout = Duel(player: UnitName.DALLENIA_A1);
            var cards = new[] { Card(PLAYER, 12004, new Fix64Vec2(5, -8), 5), Card(ENEMY, 12001, new Fix64Vec2(5, 8), 10) };
            var first = Play(loadout, cards.Select(c => new GameAbility(c)).ToArray());
            var second = Play(loadout, cards.Select(c => new GameAbility(c)).ToArray());
            Assert.NotEqual(-1, first.GetWinningTeam());
            Assert.Equal(first.GetWinningTeam(), second.GetWinningTeam());
            Assert.Equal(first.CurrentState.time, second.CurrentState.time);
            Assert.True(first.CurrentState.Equals(second.CurrentState));
            Assert.Contains(first.CurrentState.units.Values, u => u.unitDataId == (int)UnitName.BOOMER || u.unitDataId == (int)UnitName.DEREK_A1);
        }

        [Fact]
        public void TheWinnerIsTheSideWhoseEnemyEssentialsAreDeadOrWhoHoldsOutTheClockAsTheModeSays()
        {
            var overpower = Fielded(Duel());
            Assert.Equal(-1, overpower.GetWinningTeam());
            overpower.ChangeUnitState(Essential(overpower, ENEMY), GameUnit.State.DEATH);
            Assert.Equal(PLAYER, overpower.GetWinningTeam());
            var lost = Fielded(Duel());
            lost.ChangeUnitState(Essential(lost, PLAYER), GameUnit.State.DEATH);
            Assert.Equal(ENEMY, lost.GetWinningTeam());

            var defend = Fielded(Duel(GameState.BattleMode.DEFEND));
            defend.ChangeUnitState(Essential(defend, ENEMY), GameUnit.State.DEATH);
            Assert.Equal(-1, defend.GetWinningTeam());
            defend.time = GameConstants.MATCH_TIME * 10;
            Assert.Equal(PLAYER, defend.GetWinningTeam());

            var rush = Fielded(Duel(GameState.BattleMode.RUSH));
            rush.time = GameConstants.MATCH_TIME * 10;
            Assert.Equal(-1, rush.GetWinningTeam());
            rush.time = GameConstants.RUSH_MATCH_TIME * 10;
            Assert.Equal(ENEMY, rush.GetWinningTeam());
        }

        [Fact]
        public void AHitTakesTheAbilitysDamageUnlessArmourTakesItAndAUnitWithNoHealthDiesAndLeaves()
        {
            var state = Fielded(Duel());
            GameUnit derek = Essential(state, PLAYER), trike = Essential(state, ENEMY);
            var hit = derek.CurrentAbility.damage;
            Assert.Equal((Fix64)60, hit);
            state.ProcessAttack(derek, trike);
            Assert.Equal(trike.unitData.health - hit, trike.Health);
            trike.Armour = 2;
            state.ProcessAttack(derek, trike);
            state.ProcessAttack(derek, trike);
            Assert.Equal(trike.unitData.health - hit, trike.Health);
            Assert.Equal(0, trike.Armour);
            state.ProcessAttack(derek, trike);
            Assert.Equal(trike.unitData.health - 2 * hit, trike.Health);

            trike.Health = hit;
            state.ProcessAttack(derek, trike);
            Assert.Equal(Fix64.Zero, trike.Health);
            Assert.Equal(GameUnit.State.DEATH, trike.state);
            state.Simulate();
            Assert.DoesNotContain(trike.id, state.units.Keys);
            Assert.Equal(PLAYER, state.GetWinningTeam());
        }

        [Fact]
        public void AnAttackAimsAtItsPreferredKindFirstThenByItsMethodAmongThem()
        {
            var state = Fielded(Match(GameState.BattleMode.OVERPOWER, new[] { Unit(UnitName.DEREK_A1) },
                new[] { Unit(UnitName.TRICERACHOPS_A1), Unit(UnitName.DR_DYNAMO_A1, false), Unit(UnitName.DALLENIA_A1, false), Unit(UnitName.BOOMER, false) }));
            var enemies = state.GetUnits(ENEMY);
            GameUnit near = enemies[0], mid = enemies[1], far = enemies[2], minion = enemies.Single(u => u.IsMinion());
            near.position = new Fix64Vec2(0, 2);
            mid.position = new Fix64Vec2(0, 4);
            far.position = new Fix64Vec2(0, 6);
            minion.position = new Fix64Vec2(0, 1);
            mid.Health = 100;
            var leaders = new List<GameUnit> { far, near, mid };

            Assert.Equal(new[] { near, mid }, state.SortUnitsInRange(0, 0, 2, leaders, Method.NEAREST));
            Assert.Equal(new[] { far, mid }, state.SortUnitsInRange(0, 0, 2, leaders, Method.FURTHEST));
            Assert.Equal(mid, state.SortUnitsInRange(0, 0, 1, leaders, Method.LOW_HP).Single());
            Assert.Equal(new[] { near }, state.GetUnitsInRange(ENEMY, 0, 0, 0, 10, -1, 360, uint.MaxValue, Pref.LEADER, Pref.MINION, Pref.BUILDING, Method.NEAREST, 1));
            Assert.Equal(new[] { minion }, state.GetUnitsInRange(ENEMY, 0, 0, 0, 10, -1, 360, uint.MaxValue, Pref.MINION, Pref.LEADER, Pref.BUILDING, Method.NEAREST, 1));
            Assert.Equal(new[] { minion, near }, state.GetUnitsInRange(ENEMY, 0, 0, 0, 2.5, -1, 360, uint.MaxValue, Pref.MINION, Pref.LEADER, Pref.BUILDING, Method.NEAREST, -1));
        }

        // A unit hit while the target it aimed at has already left the field turns on the one that hit it.
        [Fact]
        public void AUnitHitAfterItsTargetHasLeftTurnsOnTheOneThatHitIt()
        {
            var state = Fielded(Match(GameState.BattleMode.OVERPOWER, new[] { Unit(UnitName.DEREK_A1) }, new[] { Unit(UnitName.TRICERACHOPS_A1), Unit(UnitName.BOOMER, false) }));
            GameUnit derek = Essential(state, PLAYER), trike = Essential(state, ENEMY), boomer = state.GetUnits(ENEMY).Single(u => u.IsMinion());
            state.ChangeUnitState(boomer, GameUnit.State.DEATH);
            state.Simulate();
            Assert.DoesNotContain(boomer.id, state.units.Keys);
            derek.SetTarget(boomer.id);
            trike.position = derek.position + new Fix64Vec2(0, 1);

            state.ProcessAttack(trike, derek);
            Assert.Equal(trike.id, derek.targetId);
        }

        [Fact]
        public void APlayedCardPaysItsEnergyAndASummonDeploysItsUnitsWhereItIsPlayed()
        {
            var state = Fielded(Duel());
            float energy = state.players[PLAYER].energy;
            var at = new Fix64Vec2(5, -10);
            var before = state.units.Keys.ToList();
            Card(PLAYER, 12004, at).Apply(state);
            Assert.Equal(energy - 2, state.players[PLAYER].energy);

            var boomers = state.units.Values.Where(u => !before.Contains(u.id)).ToList();
            Assert.Equal(3, boomers.Count);
            Assert.All(boomers, u =>
            {
                Assert.Equal(UnitName.BOOMER, (UnitName)u.unitDataId);
                Assert.Equal(PLAYER, u.team);
                Assert.Equal(GameUnit.State.SPAWN_INTRO_DELAY, u.state);
                Assert.True((u.position - at).length() < 3 * u.unitData.bodyRadius);
            });
            for (int tick = 0; tick < 13; tick++) state.Simulate();
            Assert.All(boomers, u => Assert.True(u.Deploying()));
            for (int tick = 0; tick < 10; tick++) state.Simulate();
            Assert.All(boomers, u => Assert.False(u.Deploying()));
        }

        [Fact]
        public void ARangedAttackFiresABoltThatHitsWhenItReachesItsTargetAndThenGoes()
        {
            var state = Fielded(Duel(player: UnitName.DALLENIA_A1));
            GameUnit dallenia = Essential(state, PLAYER), trike = Essential(state, ENEMY);
            GameUnitProjectile bolt = null;
            for (int tick = 0; tick < 300 && bolt == null; tick++)
            {
                state.Simulate();
                bolt = state.units.Values.OfType<GameUnitProjectile>().FirstOrDefault();
            }
            Assert.NotNull(bolt);
            Assert.Equal(dallenia.id, bolt.attackerId);
            Assert.Equal(trike.id, bolt.defenderId);
            Assert.Equal(PLAYER, bolt.team);

            var health = trike.Health;
            int flight = 0;
            for (; trike.Health == health && flight < 50; flight++)
            {
                Assert.True(bolt.Fired());
                state.Simulate();
            }
            Assert.True(flight > 1);
            Assert.Equal(trike.position, bolt.position);
            Assert.Equal(health - bolt.CurrentAbility.damage, trike.Health);
            for (int tick = 0; tick < 15; tick++) state.Simulate();
            Assert.DoesNotContain(bolt.id, state.units.Keys);
        }

        [Fact]
        public void WhenAWaveIsDeadTheNextOneComesAndThePlayerAdvancesToIt()
        {
            var loadout = Duel();
            loadout.opponent = new Team(2);
            loadout.opponent.waves[0].characterLoadouts.Add(Unit(UnitName.BOOMER, false));
            loadout.opponent.waves[0].timeToSpawn = 60;
            loadout.opponent.waves[1].characterLoadouts.Add(Unit(UnitName.TRICERACHOPS_A1));
            loadout.opponent.waves[1].distanceToSpawn = 10;
            foreach (var wave in loadout.opponent.waves) wave.enemyDeck.AddRange(live.opponent.waves[0].enemyDeck);
            var state = Fielded(loadout);
            var derek = Essential(state, PLAYER);
            var start = derek.startPosition.y;
            Assert.Equal(-1, state.GetWinningTeam());

            for (int tick = 0; tick < 10; tick++) state.Simulate();
            Assert.Equal(0, state.currentCharacterWave);
            state.ChangeUnitState(state.GetUnits(ENEMY).Single(), GameUnit.State.DEATH);
            for (int tick = 0; tick < 3; tick++) state.Simulate();
            Assert.Equal(1, state.currentCharacterWave);
            Assert.True(state.movingToNextWave);
            Assert.Equal(UnitName.TRICERACHOPS_A1, (UnitName)Essential(state, ENEMY).unitDataId);
            Assert.Equal(start + 10, derek.startPosition.y);

            for (int tick = 0; tick < 100 && state.movingToNextWave; tick++) state.Simulate();
            Assert.False(state.movingToNextWave);
            Assert.Equal(start + 10, derek.position.y);
            Assert.Equal(-1, state.GetWinningTeam());
        }

        [Fact]
        public void AFullChargeMeterFiresTheEnemyLeadersChargeAttackAtOnceAndThePlayersWhenThePlayerUsesIt()
        {
            var state = Fielded(Match(GameState.BattleMode.OVERPOWER, new[] { Unit(UnitName.DEREK_A1) }, new[] { Unit(UnitName.DEREK_A1) }));
            GameUnit mine = Essential(state, PLAYER), theirs = Essential(state, ENEMY);
            for (int tick = 0; tick < 300 && !theirs.SuperAbility(); tick++) state.Simulate();
            Assert.True(theirs.SuperAbility());
            Assert.Equal(0, theirs.specialAttackCooldown);
            Assert.Equal((double)GameConstants.SUPER_ATTACK_COOLDOWN, mine.specialAttackCooldown);
            Assert.False(mine.SuperAbility());

            var charge = GameAbilityData.Get(theirs.SuperAbilityId(), theirs.level, theirs.rarity);
            var health = mine.Health;
            state.Simulate();
            Assert.Equal(health - charge.damage - charge.aoeDamage, mine.Health);
            for (int tick = 0; tick < 30 && theirs.SuperAbility(); tick++) state.Simulate();
            Assert.True(theirs.BaseAbility());

            Card(PLAYER, mine.SuperAbilityId(), theirs.position, state.time).Apply(state);
            Assert.True(mine.SuperAbility());
            Assert.Equal(0, mine.specialAttackCooldown);
        }

        // A unit above the first level has its level's health once: the first level's scaled for each level after it, and
        // no heal takes it above that.
        [Fact]
        public void AUnitsHealthAtItsLevelIsScaledOnce()
        {
            var loadout = Duel();
            loadout.EnemyCharacterLevel = 5;
            var trike = Essential(Fielded(loadout), ENEMY);
            Fix64 health = (int)GameUnitData.Get((int)UnitName.TRICERACHOPS_A1).Health(5, Rarity.BASIC);
            Assert.Equal(health, trike.Health);
            trike.Health += 100;
            Assert.Equal(health, trike.Health);
        }

        // A card of the story battle's hand held over the field: the drop zone shows, sized for the card, and the hand's
        // other cards lock; let go, the zone hides and they unlock; nothing is printed as an error on the way.
        [Fact]
        public void AHeldCardShowsTheDropZoneAndLocksTheOtherCardsUntilLetGo()
        {
            var gm = GameManager_Local.Instance;
            gm.currentLoadout = live;
            var player = gm.playerSlots[PLAYER];
            int mark = game.printed.Count;
            Func<List<Card>> dealt = () => gm.hud.playerUI.m_Panel.m_Slots.Select(s => s.m_Card).ToList();
            Card card = null;
            Assert.True(StoryBattle.Run(() => (card = dealt().FirstOrDefault(c => c.GetComponent<UIDraggable>().isActiveAndEnabled && c.Energy <= player.Energy)) != null, 30f)); // a card to play
            var hand = dealt();
            var pointer = new PointerEventData(EventSystem.current) { position = Camera.main.WorldToScreenPoint(new Vector3(5f, 0f, (float)gm.GetCurrentGameState().players[PLAYER].maxSpawnY - 5f + gm.CameraOffset)) };
            ExecuteEvents.Execute(card.gameObject, pointer, ExecuteEvents.beginDragHandler);
            ExecuteEvents.Execute(card.gameObject, pointer, ExecuteEvents.dragHandler);
            Input.SetMouseButton(0, true);
            StoryBattle.Run(() => false, 0.2f);
            Assert.True(gm.dropZone.activeSelf);
            Assert.NotEqual(Vector2.zero, gm.dropZone.GetComponent<SpriteRenderer>().size);
            Assert.All(hand, c => Assert.Equal(c != card, c.Get<bool>("locked")));

            ExecuteEvents.Execute(card.gameObject, pointer, ExecuteEvents.endDragHandler);
            Input.SetMouseButton(0, false);
            StoryBattle.Run(() => false, 0.2f);
            Assert.False(gm.dropZone.activeSelf);
            Assert.All(gm.hud.playerUI.m_Panel.m_Slots.Where(s => s.m_Card != null), s => Assert.False(s.m_Card.Get<bool>("locked")));
            Assert.Empty(Ui.Errors(game, mark));
        }

        // The player's hand in the story battle: a card dragged onto the field and let go is played when the energy
        // pays for it (the state spends the cost a tick later); a card costing more than what is left is refused.
        [Fact]
        public void ThePlayersCardIsPlayedWhenItsEnergyIsThereAndRefusedWithoutIt()
        {
            var gm = GameManager_Local.Instance;
            gm.currentLoadout = live;
            var player = gm.playerSlots[PLAYER];
            Assert.True(StoryBattle.Run(() => player.Energy >= GameConstants.STARTING_ENERGY, 30f));
            Func<List<Card>> hand = () => gm.hud.playerUI.m_Panel.m_Slots.Select(s => s.m_Card).ToList();
            var card = hand().OrderByDescending(c => c.Energy).First(c => c.Energy <= player.Energy);
            float energy = gm.GetCurrentGameState().players[PLAYER].energy;

            Drag(card);
            StoryBattle.Run(() => gm.GetCurrentGameState().players[PLAYER].energy < energy, 1f);
            Assert.InRange(gm.GetCurrentGameState().players[PLAYER].energy, energy - card.Energy, energy - card.Energy + 0.5f);

            // The hand is dealt at random: play on until a card costs more than the energy the drag's time can bring.
            Card dear;
            for (int i = 0; (dear = hand().Where(c => c.Energy > player.Energy + 1).OrderBy(c => c.Energy).FirstOrDefault()) == null && i < 10; i++)
            {
                var cheaper = hand().Where(c => c.Energy <= player.Energy).OrderByDescending(c => c.Energy).FirstOrDefault();
                if (cheaper != null) Drag(cheaper); else StoryBattle.Run(() => false, 0.5f);
            }
            energy = gm.GetCurrentGameState().players[PLAYER].energy;
            Drag(dear);
            StoryBattle.Run(() => false, 0.5f);
            Assert.True(gm.GetCurrentGameState().players[PLAYER].energy > energy);
        }

        // A drag as the player makes it: picked up, moved over the player's side of the field, let go.
        static void Drag(Card card)
        {
            var gm = GameManager_Local.Instance;
            var at = Camera.main.WorldToScreenPoint(new Vector3(5f, 0f, (float)gm.GetCurrentGameState().players[PLAYER].maxSpawnY - 5f + gm.CameraOffset));
            var pointer = new PointerEventData(EventSystem.current) { position = at };
            ExecuteEvents.Execute(card.gameObject, pointer, ExecuteEvents.beginDragHandler);
            ExecuteEvents.Execute(card.gameObject, pointer, ExecuteEvents.dragHandler);
            Input.SetMouseButton(0, true);
            StoryBattle.Run(() => false, 0.2f);
            ExecuteEvents.Execute(card.gameObject, pointer, ExecuteEvents.endDragHandler);
            Input.SetMouseButton(0, false);
            StoryBattle.Run(() => false, 0.2f);
        }
    }
}
