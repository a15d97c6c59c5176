/*
 * Holds one mail message with generic content, mapped to snake_case JSON keys for Newtonsoft
 * serialization. Most properties have private setters, which Json.NET can still fill because each
 * carries JsonProperty. Opened is the only public setter, so callers can mark a message read. The
 * two shorter constructors forward to the full one with an empty sender username, the current
 * player time as creation time, and an expiry seven days after that.
 */
using System;

using RentaLia;

using Localization;

using Newtonsoft.Json;

using DalleNia;



namespace RentaLia.Client.Mail
{
    public class Message<T>
    {
        /// <summary>
        /// Lifetime the shorter constructors add to the current player time. For example, a message
        /// made now expires seven days from now.
        /// </summary>
        public static readonly TimeSpan DefaultMessageExpiryLength = TimeSpan.FromDays(7);

        [JsonProperty("id")]
        public ulong ID { get; private set; }

        [JsonProperty("type")]
        public int Type { get; private set; }

        [JsonProperty("auto_open")]
        public bool AutoOpen { get; private set; }

        [JsonProperty("to_player_id")]
        public string ToPlayerID { get; private set; }

        [JsonProperty("from_player_id")]
        public string FromPlayerID { get; private set; }

        [JsonProperty("from_player_username")]
        public string FromUsername { get; private set; }

        [JsonProperty("title")]
        public string Title { get; private set; }

        [JsonProperty("opened")]
        public bool Opened { get; set; }

        [JsonProperty("expires_at")]
        public DateTime ExpiresAt { get; private set; }

        [JsonProperty("time_created")]
        public DateTime TimeCreated { get; private set; }

        [JsonProperty("content")]
        public T Content { get; private set; }

        /// <summary>
        /// Recomputed on every read, so a message becomes expired without any field changing.
        /// JsonIgnore keeps it out of the JSON payload.
        /// </summary>
        [JsonIgnore]
        public bool Expired { get { return ExpiresAt < PlayerTime.Now; } }

        /// <summary>
        /// Leaves every property at its default, so ID is 0 and Content is default(T) until a
        /// deserializer fills them.
        /// </summary>
        public Message() { }

        public Message(string fromPlayerID, string toPlayerID, string title, T content, int type = 0) :
            this(fromPlayerID, string.Empty, toPlayerID, title, content, type, false, PlayerTime.Now + DefaultMessageExpiryLength, PlayerTime.Now)
        {

        }

        public Message(string fromPlayerID, string toPlayerID, string title, T content, int type, bool autoOpen) :
            this(fromPlayerID, string.Empty, toPlayerID, title, content, type, autoOpen, PlayerTime.Now + DefaultMessageExpiryLength, PlayerTime.Now)
        {

        }

        /// <summary>
        /// ID is not a parameter, so a message built through any constructor keeps ID 0. Opened
        /// always starts false.
        /// </summary>
        public Message(string fromPlayerID, string fromUsername, string toPlayerID, string title, T content,
            int type, bool autoOpen, DateTime expiresAt, DateTime timeCreated)
        {
            Type = type;
            ToPlayerID = toPlayerID;
            FromPlayerID = fromPlayerID;
            FromUsername = fromUsername;
            Title = title;
            Content = content;
            Opened = false;
            ExpiresAt = expiresAt;
            TimeCreated = timeCreated;
            AutoOpen = autoOpen;
        }
    }
}
