/*
 * Database row in table "dlc" that holds a URL, static data and client versions, platforms, a
 * cohort ID, an outdated flag and a last-updated time. All of these can also be read from JSON.
 */
namespace DalleNia
{
    using RentaLia.Server;
    using Newtonsoft.Json;
    using System;

    [Database.Table("dlc")]
    public class DLCData
    {
        /// <summary>
        /// ALL comes first, so it is the value an unset platforms property holds.
        /// </summary>
        public enum PLATFORMS 
        {
            ALL,
            ANDROID,
            IOS,
            WINDOWS,
            AMAZON,
            SAMSUNG
        }

        /// <summary>
        /// Column names are kept as constants so the Column attributes below reuse the exact
        /// strings.
        /// </summary>
        public const string STATIC_DATA_VERSION_COL = "static_data_version";
        public const string CLIENT_VERSION_COL = "client_version";
        public const string URL_COL = "url";
        public const string COHORT_ID_COL = "cohort_id";
        public const string OUTDATED_COL = "outdated";
        public const string LAST_UPDATED_COL = "last_updated";

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        [JsonProperty]
        [Database.Column(URL_COL)]
        public string url
        {
            get;
            protected set;
        } = string.Empty;

        [JsonProperty]
        [Database.Column(STATIC_DATA_VERSION_COL)]
        public int static_data_version
        {
            get;
            protected set;
        }

        [JsonProperty]
        [Database.Column(CLIENT_VERSION_COL)]
        public int client_version
        {
            get;
            protected set;
        }

        /// <summary>
        /// Has no Database.Column attribute, so unlike the other properties it carries no column
        /// mapping.
        /// </summary>
        [JsonProperty]
        public PLATFORMS platforms
        {
            get;
            protected set;
        }

        [JsonProperty]
        [Database.Column(COHORT_ID_COL)]
        public long cohort_id
        {
            get;
            protected set;
        }

        [JsonProperty]
        [Database.Column(OUTDATED_COL)]
        public bool outdated
        {
            get;
            protected set;
        }

        [JsonProperty]
        [Database.Column(LAST_UPDATED_COL)]
        public DateTime lastUpdated
        {
            get;
            protected set;
        }

        public DLCData()
        {
        }
    }
}
