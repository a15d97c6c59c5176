/*
 * Bridges Unity serialization and Json.NET for one mail message. Before Unity saves it, the whole
 * object is written into the serializedData string. After Unity loads it, that string is poured
 * back into the object and cleared.
 */
using RentaLia.Client.Mail;

using Newtonsoft.Json;
using UnityEngine;

using RentaLia.Extensions;

namespace DalleNia
{
    [System.Serializable]
    public class DalleNiaMail : Message<MailContents>, ISerializationCallbackReceiver
    {

        [SerializeField, JsonIgnore]
        string serializedData;
        /// <summary>
        /// Set by MailBox when this mail is collected.
        /// </summary>
        public bool dirty;

        public void OnAfterDeserialize()
        {
            JsonConvert.PopulateObject(serializedData, this);
            serializedData = null;
        }

        public void OnBeforeSerialize()
        {
            serializedData = JsonConvert.SerializeObject(this, Formatting.None);
        }
    }
}
