/*
 * Server notification with code 3 that replaces the player's daily missions with the list it
 * carries. The empty constructor is the one Json.NET uses, and the other constructor builds the
 * notification from a given list.
 */
namespace DalleNia
{
    using RentaLia.Client.Commands;
    using RentaLia.Server.Commands.Shared;
    using Newtonsoft.Json;
    using DalleNia.Shared;
    using System.Collections.Generic;

    [RegisterNotification(NotificationCode)]
    public class DailyMissionsNotification : IClientNotification
    {
        public const int NotificationCode = 3;
        public int Code => NotificationCode;
        [JsonProperty]
        public List<DailyMission> missions { get; private set; }

        public DailyMissionsNotification(){}

        public DailyMissionsNotification(List<DailyMission> missions)
        {
            this.missions = missions;
        }

        public void Process(GameContext context)
        {
            context.Player.dailyMissions = missions;
        }
    }
}
