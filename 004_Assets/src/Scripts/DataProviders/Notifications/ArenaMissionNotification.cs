/*
 * Server notification with code 2. It overwrites the player's arena state with the received
 * missions, scores, tier, percentile and win count, and it raises an arena results event when the
 * percentile is non-zero.
 */
namespace DalleNia
{
	using RentaLia.Client.Commands;
	using RentaLia.Server.Commands.Shared;
	using Newtonsoft.Json;
	using System.Collections.Generic;

    [RegisterNotification(NotificationCode)]
    public class ArenaMissionsNotification : IClientNotification
    {
        public const int NotificationCode = 2;
        public int Code => NotificationCode;

        /// <summary>
        /// Stays at 1 when the payload omits the tier.
        /// </summary>
        [JsonProperty]
        public int currentTier = 1;
        [JsonProperty]
        public int bestScore;
        [JsonProperty]
        public int currentScore;
        [JsonProperty]
        public float percentile;
        [JsonProperty]
        public int totalWins;
        [JsonProperty]
        public List<ArenaMissionData> missions { get; private set; }

        public ArenaMissionsNotification() { }

        public void Process(GameContext context)
        {
            // The received list is assigned as is, so a payload without missions leaves the
            // player's arena missions null.
            context.Player.arenaMissions = missions;
            context.Player.BestArenaScore = bestScore;
            context.Player.CurrentArenaScore = currentScore;
            // The same score and best score also become the last-seen values, so both pairs match
            // after this runs.
            context.Player.LastArenaScore = currentScore;
            context.Player.LastBestArenaScore = bestScore;
            context.Player.ArenaTier = currentTier;
            context.Player.ArenaResult = percentile;
            context.Player.TotalArenaWins = totalWins;
            if (percentile != 0)
            {
                UnityCommon.Singleton.SingletonBehaviour<EventManager>.Instance.Send(
				new Events.ArenaResultsEvent(true));

            }
        }
    }
}
