/*
 * Starts an arena battle as an immediate command, code 10, that receives an
 * EnterArenaBattleResponse along with the context. The constructor records the mission ID, leader
 * bonus, avatar and avatar border chosen by the client. Validate looks up the schedule of the
 * arena mission chain and allows entry only when that schedule is active and the player can enter.
 * ProcessShared then calls Player.EnterArena.
 */
using System;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using RentaLia.Server.Utilities;

using Newtonsoft.Json;
using DalleNia.Shared;

namespace DalleNia.Server {
    [RegisterCommand(CommandCode, "enter_arena_battle")]
    partial class EnterArenaBattle : IClientImmediateCommand<EnterArenaBattleResponse> {
        public const int CommandCode = 10;

        public EnterArenaBattle(DateTime timestamp, int mid, LeaderBonusId lbId, int avatarId, int avatarBorderId) {
            this.mid = mid;
            CommandTime = timestamp;
            this.lbId = lbId;
            this.avatarId = avatarId;
            this.avatarBorderId = avatarBorderId;
        }

        public EnterArenaBattle() { }

        public void Process(EnterArenaBattleResponse response, GameContext context) {
            ProcessShared(response, context);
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
        public int mid {
            get;
            private set;
        } = default(int);

        [JsonProperty]
        public LeaderBonusId lbId {
            get;
            private set;
        } = default(LeaderBonusId);

        [JsonProperty]
        public int avatarId {
            get;
            private set;
        } = default(int);

        [JsonProperty]
        public int avatarBorderId {
            get;
            private set;
        } = default(int);
    }

    //All shared code
    partial class EnterArenaBattle {

        public void ProcessShared(EnterArenaBattleResponse response, GameContext context) {            
            context.Player.EnterArena();
        }

        public ValidationCode ValidateShared(GameContext context) {
            // The arena chain's static data supplies the ID used to fetch its schedule from the
            // Schedules singleton.
            var arenaMissionChainType = context.Data.allEventMissionChains.GetMissionChainStatic(MissionChainData.MissionType.ARENA);
            var arenaSchedule = Schedules.Instance.getSchedule(arenaMissionChainType.gameData.ID);
            // The checks run in order, so an inactive schedule returns EVENT_EXPIRED even when the
            // player also cannot enter. INSUFFICIENT_CURRENCY is returned only when the schedule
            // is active and CanEnterArena is false.
            if(context.Player.CanEnterArena() && arenaSchedule.isActive()) {
                return ValidationCodes.SUCCESS;
            } else if(!arenaSchedule.isActive()) {
                return ValidationCodes.EVENT_EXPIRED;
            }
            return ValidationCodes.INSUFFICIENT_CURRENCY;
        }
    }
}
