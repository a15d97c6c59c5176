/*
 * Settles an arena round: code 42 moves the player to a new arena tier based on the round result
 * and grants that tier's rewards. Validate checks that the tier sent by the client equals the
 * player's current ArenaTier. ProcessShared finds the result band containing ArenaResult in the
 * current tier's table and computes newTier from it. It then grants the new tier's Circuits,
 * Dynore, optional avatar border and generated crate contents, recording newTier and crateType on
 * the command. ArenaResult is reset to 0 at the end.
 */
using System;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using RentaLia.Server.Utilities;

using Newtonsoft.Json;

using UnityCommon.Singleton;
using DalleNia.Shared;
using DalleNia.UI;
      
namespace DalleNia.Server {
    [RegisterCommand(CommandCode, "collect_arena_rewards")]
    public partial class CollectArenaRewards : IClientAsyncCommand {
        public const int CommandCode = 42;

        public CollectArenaRewards() {}

        public CollectArenaRewards(int tier) {
            this.tier = tier;
        }
        
        public void Process(GameContext context) {
            ProcessShared(context);
        }

        public ValidationCode Validate(GameContext context) {
            return ValidateShared(context);
        }

        public int Code {
            get {
                return CommandCode;
            }
        }

        public DateTime CommandTime {
            get;
            private set;
        } = default(DateTime);

        [JsonProperty]
        public int tier {
            get;
            private set;
        } = default(int);

        [JsonProperty]
        public int newTier {
            get;
            private set;
        } = default(int);

        /// <summary>
        /// Not serialized; it is set in ProcessShared from the crate reward of the tier the player
        /// moves to.
        /// </summary>
        public CrateType crateType {
            get; private set;
        }
    }

    //All shared code
    partial class CollectArenaRewards {

        public void ProcessShared(GameContext context) {
            var tierRewardGD = context.Data.allTierRewards.Get(context.Player.ArenaTier);
            foreach(var i in tierRewardGD.gameData.tierData) {
                // Bands are inclusive at both ends, and the first match in enumeration order wins
                // because of the break below. Example: ArenaTier 3, ArenaResult 7 and a band keyed
                // +1 with min 5 and max 9 give newTier 4, so every reward then comes from tier 4's
                // data.
                if (context.Player.ArenaResult >= i.Value.min && context.Player.ArenaResult <= i.Value.max) {
                    newTier = context.Player.ArenaTier + (int)i.Key;
                    var tierRewardGDAfterTierMove = context.Data.allTierRewards.Get(newTier);
                    crateType = tierRewardGDAfterTierMove.gameData.crateReward.Type;

                    context.Player.AddReward(context.Data, tierRewardGDAfterTierMove.gameData.circuits.gameData, new RewardAmount(tierRewardGDAfterTierMove.gameData.circuitAmount,0), crateReward:false);
                    context.Player.AddReward(context.Data, tierRewardGDAfterTierMove.gameData.dynore.gameData, new RewardAmount(tierRewardGDAfterTierMove.gameData.dynoreAmount,0), crateReward:false);
                    if (tierRewardGDAfterTierMove.gameData.profileReward != null) {
                        context.Player.AddAvatarBorder(tierRewardGDAfterTierMove.gameData.profileReward.gameData.ID);
                    }
                    var crate = tierRewardGDAfterTierMove.gameData.crateReward;
                    // Crate contents are generated for CommandTime and count as crate rewards only
                    // when the crate is locked.
                    var rewards = context.Player.GenerateRewards(context, CommandTime, crate);

                    foreach(var r in rewards) {
                        context.Player.AddReward(context.Data, r.Key, r.Value, crateReward: crate.IsLockedCrate());
                    }
                    break;
                }
            }

            // Runs whether or not a band matched, so a result outside every band grants nothing
            // but still clears the result.
            context.Player.ArenaResult = 0;
        }

        public ValidationCode ValidateShared(GameContext context) {
            // A mismatch between the client's tier and the player's tier is reported as
            // CHEAT_FAILURE.
            if (tier == context.Player.ArenaTier) {
                return ValidationCodes.SUCCESS;
            }
            return ValidationCodes.CHEAT_FAILURE;
        }

    }
}
