/*
 * Server notification with code -1 that carries external states as one serialized string. The
 * string is passed unparsed to ReceiveStates on the context's external state store.
 */
namespace RentaLia.Client.Commands
{
    using RentaLia.Server.Commands.Shared;
    using Newtonsoft.Json;

    [RegisterNotification(NotificationCode)]
    public class ExternalStateReceivedNotification : IClientNotification
    {
        public const int NotificationCode = -1;
        public int Code => NotificationCode;
        [JsonProperty]
        public string serializedExternalStates { get; private set; }

        public ExternalStateReceivedNotification()
        {
        }

        public void Process(GameContext context)
        {
            context.ExternalState.ReceiveStates(serializedExternalStates);
        }
    }
}
