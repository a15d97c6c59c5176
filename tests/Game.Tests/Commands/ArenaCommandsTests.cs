using System.IO;
using System.Linq;
using DalleNia;
using DalleNia.Server;
using DalleNia.Shared;
using Game.Tests.Server;
using Newtonsoft.Json;
using Xunit;

namespace Game.Tests.Commands
{
    // The arena menus' commands, each executed as its caller executes it, after the game's start and the arena's
    // missions (PlayerLevelUpPopup's GetArenaMissions at the arena's level).
    public class ArenaCommandsTests : ServerClient
    {
        public ArenaCommandsTests(ServerProcess server) : base(server, true)
        {
            Done(AccountManager.CommandQueue.Execute(new GetArenaMissions()));
        }

        // ArenaMenu.SelectOpponent for the first mission, then the opponent the player picks in its opponent menu.
        static EnterArenaBattleResponse Enter()
        {
            var response = Settle(AccountManager.CommandQueue.Execute(new EnterArenaBattle(PlayerTime.Now, 0, LeaderBonusId.NONE, (int)Player.avatarId, Player.selectedAvatarBorder)).Promise);
            Player.SetArenaMissionOpponents(0, response.opponents);
            Player.ArenaMissionIndex = 0;
            return response;
        }

        static ArenaOpponentData Select()
        {
            var opponent = Enter().opponents[0];
            Done(AccountManager.CommandQueue.Execute(new SelectArenaOpponent(PlayerTime.Now, Player.ArenaMissionIndex, opponent.Id)));
            return opponent;
        }

        [Fact]
        public void GetArenaMissionsBringsTheArenasMissionsAndTier()
        {
            var chain = DalleNia.StaticData.Instance.allEventMissionChains.GetMissionChainStatic(MissionChainData.MissionType.ARENA).gameData;

            Assert.Equal(chain.missionStatics.Length, Same(p => p.arenaMissions).Count);
            Assert.Equal(1, Same(p => p.ArenaTier));
        }

        [Fact]
        public void EnterArenaBattlePlaysAnArenaCardForTheServersOpponents()
        {
            var response = Enter();

            Assert.NotEmpty(response.opponents);
            Assert.Equal(GameConstants.MAX_ARENA_CARDS - GameConstants.ARENA_PLAY_COST, Same(p => p.currencies[Currency.ArenaCards]));
            Assert.Equal(response.opponents.Count, Same(p => p.arenaMissions[0].opponents).Count);
        }

        [Fact]
        public void SelectArenaOpponentRecordsThePick()
        {
            var opponent = Select();

            Assert.Equal(opponent.Id, Same(p => p.arenaMissions[0].opponentId));
        }

        // PlayerConfig.SetArenaMissionComplete after a won battle in which neither side's defense went off.
        [Fact]
        public void LastCompletedArenaMissionRecordsTheWinAndItsScore()
        {
            var opponent = Select();

            Sent(() => Player.SetArenaMissionComplete(GameConstants.PLAYER_TEAM, 0, 0));

            var mission = Same(p => p.arenaMissions[0]);
            Assert.Equal(GameConstants.WIN, mission.result);
            Assert.Equal(opponent.TeamValue + GameConstants.POINTS_NO_DEFENSE_ACTIVATED, mission.score);
            Assert.Equal(1, Same(p => p.TotalArenaWins));
        }

        // The arena missions brought again (PlayerLevelUpPopup) after a won mission: the score earned stays, on the server's
        // record too.
        [Fact]
        public void TheArenaScoreEarnedStaysAfterTheNextArenaMissions()
        {
            Select();
            Sent(() => Player.SetArenaMissionComplete(GameConstants.PLAYER_TEAM, 0, 0));
            int score = Player.CurrentArenaScore;
            Assert.True(score > 0);

            Done(AccountManager.CommandQueue.Execute(new GetArenaMissions()));

            Assert.Equal(score, Same(p => p.CurrentArenaScore));
            Assert.Equal(score, Same(p => p.BestArenaScore));
        }

        // The opponents are other players (or, with nobody else, the player) with the first team of their records, each
        // leader with the cards of its unit at the levels and rarities that the record holds.
        [Fact]
        public void EnterArenaBattleBringsTheOpponentsTeamWithTheCardsOfItsRecord()
        {
            const int sidekicks = 12004; // Derek's
            foreach (var file in Directory.GetFiles(Path.Combine(server.Data, "players")))
            {
                var other = PlayerConfig.create(File.ReadAllText(file));
                other.snapOns[sidekicks].UpgradeLevel(3, 0); // what each player earned elsewhere
                other.snapOns[sidekicks].UpgradeRarity(Rarity.EPIC);
                File.WriteAllText(file, JsonConvert.SerializeObject(other));
            }

            var opponent = Enter().opponents[0];

            var record = PlayerConfig.create(File.ReadAllText(Path.Combine(server.Data, "players", opponent.playerID + ".json")));
            Assert.Equal(record.teams[GameConstants.PLAYER_TEAM_LOADOUTS.TEAM_1].Select(u => (int)u), opponent.team.Select(l => l.LeaderId));
            foreach (var leader in opponent.team)
            {
                var cards = DalleNia.StaticData.Instance.allAbilities.abilities.Where(a => a.gameData.unitId == leader.LeaderId && a.gameData.energy != 0)
                    .Select(a => (a.abilityId, record.snapOns[(int)a.abilityId].level, record.snapOns[(int)a.abilityId].rarity));
                Assert.NotEmpty(cards);
                Assert.Equal(cards, leader.Cards.Select(c => (c.Id, c.Level, c.Rarity)));
            }
            Assert.Contains(opponent.team.SelectMany(l => l.Cards), c => (int)c.Id == sidekicks && c.Level == 3 && c.Rarity == Rarity.EPIC);
        }

        // ArenaMenu.PromptRefillArenaCards, confirmed.
        [Fact]
        public void RefillArenaCardsRefillsForDynore()
        {
            Enter();
            Grant(p => p.currencies[Currency.Dynore] = GameConstants.REFILL_ARENA_CARDS_COST);

            Done(AccountManager.CommandQueue.Execute(new RefillArenaCards(PlayerTime.Now)));

            Assert.Equal(GameConstants.MAX_ARENA_CARDS, Same(p => p.currencies[Currency.ArenaCards]));
            Assert.Equal(0, Same(p => p.currencies[Currency.Dynore]));
        }

        // ArenaMissionListingMenu.StartNewStreak.
        [Fact]
        public void RestartArenaResetsTheStreak()
        {
            Select();
            Sent(() => Player.SetArenaMissionComplete(GameConstants.PLAYER_TEAM, 0, 0));

            Done(AccountManager.CommandQueue.Execute(new RestartArena()));

            var mission = Same(p => p.arenaMissions[0]);
            Assert.Equal(-1, mission.result);
            Assert.Null(mission.opponents);
            Assert.Equal(0, Player.CurrentArenaScore);
        }

        // ArenaResultsPopup.Collect after the tournament: a result in the tier's lowest band.
        [Fact]
        public void CollectArenaRewardsGivesTheRewardsOfTheResultsTier()
        {
            var tier = DalleNia.StaticData.Instance.allTierRewards.Get(Player.ArenaTier - 1).gameData;

            Done(AccountManager.CommandQueue.Execute(new CollectArenaRewards(Player.ArenaTier)));

            Assert.True(Same(p => p.currencies[Currency.Gold]) >= tier.circuitAmount);
            Assert.True(Same(p => p.currencies[Currency.Dynore]) >= tier.dynoreAmount);
            Same(p => p.currencies);
        }

        // Rules.

        [Fact]
        public void AnArenaBattleWithoutArenaCardsIsRefused()
        {
            Grant(p => p.currencies[Currency.ArenaCards] = 0);

            var result = AccountManager.CommandQueue.Execute(new EnterArenaBattle(PlayerTime.Now, 0, LeaderBonusId.NONE, (int)Player.avatarId, Player.selectedAvatarBorder));

            Assert.Equal(ValidationCodes.INSUFFICIENT_CURRENCY, result.ValidationCode);
            Rejected(result.Promise);
            Assert.Equal(0, Same(p => p.currencies[Currency.ArenaCards]));
        }

        [Fact]
        public void TheRewardsOfAnotherTierAreRefused()
        {
            var result = AccountManager.CommandQueue.Execute(new CollectArenaRewards(Player.ArenaTier + 1));

            Assert.Equal(ValidationCodes.CHEAT_FAILURE, result.ValidationCode);
            Assert.Equal(0, Same(p => p.currencies[Currency.Gold]));
        }

        [Fact]
        public void TheArenaScoreShownIsTheScoreTheMissionRecords()
        {
            Select();

            Sent(() => Player.SetArenaMissionComplete(GameConstants.PLAYER_TEAM, 2, 0));

            Assert.Equal(Same(p => p.arenaMissions[0]).score, Player.CurrentArenaScore);
        }
    }
}
