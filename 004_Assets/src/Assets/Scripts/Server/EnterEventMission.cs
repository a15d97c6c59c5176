/*
 * Spends one daily attempt on an event mission through command code 13. The client sends the event
 * and mission IDs. Validate reads the player's eventMissionInfo entry for that event, and
 * ProcessShared calls UseDailyAttempt on the same entry.
 */
using System;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using RentaLia.Server.Utilities;

using Newtonsoft.Json;

namespace DalleNia.Server {
    [RegisterCommand(CommandCode, "enter_event_mission")]
    public partial class EnterEventMission : IClientAsyncCommand {
        public const int CommandCode = 13;

        public EnterEventMission() {}

        public EnterEventMission(DateTime timestamp, int eventId, int missionId) {
            CommandTime = timestamp;
            this.eventId = eventId;
            this.missionId = missionId;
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

        [JsonProperty]
        public int eventId {
            get; private set;
        } = default(int);

        [JsonProperty]
        public int missionId {
            get; private set;
        } = default(int);

    }

    //All shared code
    partial class EnterEventMission {

        public void ProcessShared(GameContext context) {
            context.Player.eventMissionInfo[eventId].UseDailyAttempt();
        }

        public ValidationCode ValidateShared(GameContext context) {
            // Only the date part of the current player time is compared, so a mission whose
            // endDate falls at midnight of a day counts as expired for that whole day.
            DateTime currentTime = PlayerTime.Now.Date;
            // Attempts left before endDate gives SUCCESS, and on or after endDate gives
            // EVENT_EXPIRED whatever the attempts. Zero attempts before endDate falls through to
            // INSUFFICIENT_CURRENCY.
            if (context.Player.eventMissionInfo[eventId].attemptsRemaining > 0 && currentTime < context.Player.eventMissionInfo[eventId].endDate) {
                return ValidationCodes.SUCCESS;
            }else if(currentTime >= context.Player.eventMissionInfo[eventId].endDate) {
                return ValidationCodes.EVENT_EXPIRED;
            }
            return ValidationCodes.INSUFFICIENT_CURRENCY;
        }

    }
}
