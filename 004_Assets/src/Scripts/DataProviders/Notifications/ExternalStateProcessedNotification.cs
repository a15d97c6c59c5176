/*
 * Server notification with code -2 that names one external state by its code and 64-bit ID.
 * Processing removes that state from the context's external state store.
 */
namespace RentaLia.Client.Commands
{
    using RentaLia.Server.Commands.Shared;
    using Newtonsoft.Json;

    [RegisterNotification(NotificationCode)]
    public class ExternalStateProcessedNotification : IClientNotification
    {
        public const int NotificationCode = -2;
        public int Code => NotificationCode;
        [JsonProperty]
        public int externalStateCode { get; private set; }
        [JsonProperty]
        public ulong externalStateID { get; private set; }

        public ExternalStateProcessedNotification()
        {
        }

        public void Process(GameContext context)
        {
            context.ExternalState.RemoveState(externalStateCode, externalStateID);
        }
    }
}
