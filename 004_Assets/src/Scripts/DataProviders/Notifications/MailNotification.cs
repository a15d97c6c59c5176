/*
 * Server notification with code 1 that carries a list of mail items. Processing hands the list to
 * the player's mailbox through AddMail, and the empty constructor lets Json.NET build the
 * notification from the payload.
 */
namespace DalleNia
{
    using RentaLia.Client.Commands;
    using RentaLia.Server.Commands.Shared;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using UnityCommon.Singleton;
    using DalleNia.Events;
    using RentaLia.Server.Shared;

    [RegisterNotification(NotificationCode)]
    public class NewMailNotification : IClientNotification
    {
        public const int NotificationCode = 1;
        public int Code => NotificationCode;
        [JsonProperty]
        public List<DalleNiaMail> mail { get; private set; }

        public NewMailNotification(){}

        public void Process(GameContext context)
        {
            context.Player.mailbox.AddMail(mail);
        }
    }
}
