/*
 * Defines a client command that claims an event crate reward. The reward is either the one waiting
 * at the end of an event mission chain or one held in an uncollected mail. Validation accepts the
 * command when either source matches the event and crate IDs. Processing then generates rewards
 * from the crate and adds them to the player. It also marks the matching mail and the chain entry
 * as collected, whichever of them exist.
 */
using System;
using System.Linq;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using RentaLia.Server.Utilities;

using Newtonsoft.Json;

using UnityCommon.Singleton;
using DalleNia.Shared;

using RentaLia.Server.Database;
using RentaLia.Server.JsonUtilities;

namespace DalleNia.Server {
    [RegisterCommand(CommandCode, "collect_event_reward")]
    public partial class CollectCharacterEventReward : IClientAsyncCommand {
        public const int CommandCode = 15;

        //Json Reader construction
        [JsonProperty]
        public int eventId;
        [JsonProperty]
        public int crateId;
        [JsonProperty]
        public UnitName uid;
        
        public CollectCharacterEventReward() {}
  
        /// <summary>
        /// uid defaults to UnitName.NONE. Any other value is passed to reward generation and makes
        /// the rewards count as crate rewards.
        /// </summary>
        public CollectCharacterEventReward(DateTime timestamp, int eventId, int crateId, UnitName uid = UnitName.NONE) {
            CommandTime = timestamp;
            this.eventId = eventId;
            this.crateId = crateId;
            this.uid = uid;
        }

        public void Process(GameContext context) {
            ProcessShared(context);
        }

        public ValidationCode Validate (GameContext context) {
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
    }

    //All shared code
    partial class CollectCharacterEventReward {

        public void ProcessShared(GameContext context) {
            //A mail that holds this reward is collected with it, as the chain's waiting reward is below
            var mail = MailedReward(context);
            if (mail != null) {
                mail.dirty = true;
                mail.Content.Collected = true;
            }

            var eventMissionData = context.Data.allEventMissionChains.GetMissionChainData(eventId);
            CrateStatic crateStatic = context.Data.allCrates.Get(crateId);
            
            var rewards = context.Player.GenerateRewards(context, CommandTime, crateStatic, uid);

            foreach(var r in rewards) {
                // Rewards are added as crate rewards when the crate is locked or a unit was named.
                // For example, an unlocked crate with uid NONE adds them as ordinary rewards.
                context.Player.AddReward(context.Data, r.Key, r.Value, crateReward: (crateStatic.IsLockedCrate() || uid != UnitName.NONE));
            }

            //If the player is on mission, mark the chain as 'collected'
            if (context.Player.eventMissionInfo.ContainsKey(eventId)) {
                context.Player.eventMissionInfo[eventId].Collected();
            }
        }

        public ValidationCode ValidateShared(GameContext context) {            
            EventInfoData info;
            // The chain's reward counts only when rewards are still waiting and the chain's loot
            // set is this exact crate. A different crateId falls back to the mail check.
            bool rewardWaiting = context.Player.eventMissionInfo.TryGetValue(eventId, out info) && info.rewardsToCollect && info.lootSetId == crateId;
            return rewardWaiting || MailedReward(context) != null ? ValidationCodes.SUCCESS : ValidationCodes.EVENT_REWARD_MISMATCH;
        }

        DalleNiaMail MailedReward(GameContext context) {
            // Returns the first uncollected mail whose items include one with the same eventId and
            // crateId, or null if there is none. Mails with null Items are skipped.
            return context.Player.mailbox.mailMessages.FirstOrDefault(m => !m.Content.Collected && m.Content.Items != null && m.Content.Items.Any(i => i.eventId == eventId && i.crateId == crateId));
        }

    }
}
