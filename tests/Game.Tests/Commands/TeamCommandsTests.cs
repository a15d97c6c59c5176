using DalleNia;
using DalleNia.Server;
using DalleNia.Shared;
using DalleNia.State;
using Game.Tests.Server;
using RentaLia.Client.Commands;
using Xunit;

namespace Game.Tests.Commands
{
    // The collection and team menus' commands, each built as its menu builds it, after the game's start.
    public class TeamCommandsTests : ServerClient
    {
        const int Card = 12001;
        const UnitName Newcomer = UnitName.TRICERACHOPS_A1;

        public TeamCommandsTests(ServerProcess server) : base(server, true)
        {
        }

        static GameAbilityData Selected(int id) { var snapOn = Player.snapOns[id]; return GameAbilityData.Get(id, snapOn.level, snapOn.rarity); }

        // DetailsPopup.UpgradeCardCo with the selected card.
        static ExecutionResult Upgrade(bool rarity)
        {
            var card = Selected(Card);
            return AccountManager.CommandQueue.Execute(new UpgradeCard(PlayerTime.Now, card, card.level, card.rarity, GameAbilityData.SpawnLeader(card.attackType), rarity));
        }

        [Fact]
        public void UpgradeCardRaisesTheLevelForTheCardsTokensAndGold()
        {
            Grant(p => { p.AddSnapOn(Card, GameConstants.GetCardsRequired(1)); p.currencies[Currency.Gold] = GameConstants.GetLevelUpgradeCurrencyCost(1); });

            Done(Upgrade(false));

            Assert.Equal(2, Same(p => p.snapOns[Card]).level);
            Assert.Equal(0, Same(p => p.currencies[Currency.Gold]));
        }

        [Fact]
        public void UpgradeCardRaisesTheRarityForAdvancementTokens()
        {
            Grant(p => p.currencies[Currency.AdvancementTokens] = GameConstants.GetAdvancementTokensRequired(Rarity.BASIC));

            Done(Upgrade(true));

            Assert.Equal(Rarity.BASIC + 1, Same(p => p.snapOns[Card]).rarity);
            Assert.Equal(0, Same(p => p.currencies[Currency.AdvancementTokens]));
        }

        [Fact]
        public void UpgradeCharacterCardSetsTheLevelForTheTokensAndGoldItNames()
        {
            Grant(p => { p.AddSnapOn(Card, 4); p.currencies[Currency.Gold] = 30; });

            Done(AccountManager.CommandQueue.Execute(new UpgradeCharacterCard(PlayerTime.Now, Card, 3, 4, 30)));

            Assert.Equal(3, Same(p => p.snapOns[Card]).level);
            Assert.Equal(0, Same(p => p.currencies[Currency.Gold]));
        }

        // ModButton.OnClick_Upgrade on a locked character.
        [Fact]
        public void UnlockCharacterUnlocksItForItsTokens()
        {
            Grant(p => p.AddCharacter(DalleNia.StaticData.Instance, Newcomer, GameConstants.GetCharacterTokensRequired(Newcomer)));

            Done(AccountManager.CommandQueue.Execute(new UnlockCharacter(PlayerTime.Now, Newcomer)));

            var character = Same(p => p.Characters[Newcomer]);
            Assert.True(character.unlocked);
            Assert.Equal(0, character.tokensCollected);
        }

        // TeamSelectMenu.SwapCharactersFinished: a card dropped on the first slot of the first team.
        [Fact]
        public void EquipUnitPutsTheCharacterInTheTeamsSlot()
        {
            Grant(p => p.AddCharacter(DalleNia.StaticData.Instance, Newcomer, 0, true));

            Done(AccountManager.CommandQueue.Execute(new EquipUnit(PlayerTime.Now, 0, 0, (int)Newcomer), true, false, false));

            Assert.Equal(Newcomer, Same(p => p.teams[GameConstants.PLAYER_TEAM_LOADOUTS.TEAM_1])[0]);
        }

        // TeamSelectMenu.Close past the arena's level.
        [Fact]
        public void UpdatePlayerTeamValueIsAcceptedByTheServer()
        {
            Done(AccountManager.CommandQueue.Execute(new UpdatePlayerTeamValue(), false, false, false));
        }

        // Rules.

        [Fact]
        public void ACardUpgradeThePlayerCannotAffordIsRefusedAndChargesNothing()
        {
            Grant(p => p.AddSnapOn(Card, GameConstants.GetCardsRequired(1)));

            var result = Upgrade(false);

            Assert.Equal(ValidationCodes.INSUFFICIENT_CURRENCY, result.ValidationCode);
            Rejected(result.Promise);
            Assert.Equal(GameConstants.GetCardsRequired(1), Same(p => p.snapOns[Card]).tokensCollected);
            Assert.Equal(1, Player.snapOns[Card].level);
        }

        [Fact]
        public void ACharacterWithoutEnoughTokensStaysLocked()
        {
            Grant(p => p.AddCharacter(DalleNia.StaticData.Instance, Newcomer, GameConstants.GetCharacterTokensRequired(Newcomer) - 1));

            var result = AccountManager.CommandQueue.Execute(new UnlockCharacter(PlayerTime.Now, Newcomer));

            Assert.Equal(ValidationCodes.INSUFFICIENT_CURRENCY, result.ValidationCode);
            Assert.False(Same(p => p.Characters[Newcomer]).unlocked);
        }

        [Fact]
        public void ACharacterAlreadyInTheTeamIsNotEquippedTwice()
        {
            var result = AccountManager.CommandQueue.Execute(new EquipUnit(PlayerTime.Now, 0, 2, (int)UnitName.DEREK_A1), true, false, false);

            Assert.Equal(ValidationCodes.INSUFFICIENT_CURRENCY, result.ValidationCode);
            Assert.Equal(new[] { UnitName.DEREK_A1, UnitName.DALLENIA_A1, UnitName.DR_DYNAMO_A1 }, Same(p => p.teams[GameConstants.PLAYER_TEAM_LOADOUTS.TEAM_1]));
        }

        [Fact]
        public void TheCheatCommandsAreRefused()
        {
            Assert.Equal(ValidationCodes.CHEAT_FAILURE, AccountManager.CommandQueue.Execute(new CheatSnaponCommand(Card, 50)).ValidationCode);
            Assert.Equal(ValidationCodes.CHEAT_FAILURE, AccountManager.CommandQueue.Execute(new CheatRewardCommand(DalleNia.StaticData.Instance.allRewards.rewards[0].gameData, 50)).ValidationCode);

            Assert.Equal(0, Same(p => p.snapOns[Card]).tokensCollected);
            Assert.Equal(0, Same(p => p.currencies[Currency.Gold]));
        }
    }
}
