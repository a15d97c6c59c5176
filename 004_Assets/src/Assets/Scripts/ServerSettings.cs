using Serialization;
using System;
using System.IO;
using UnityEngine;
using UnityCommon.Singleton;
using RentaLia;

namespace DalleNia
{
    /// <summary>
    /// Static settings. Server addresses come from an optional override file and fall back to
    /// built-in defaults. Retry and static-data values come from ProjectSettings.
    /// </summary>
    public class ServerSettings
    {
        static private string _authOverrideAddress;
        static private string _serverOverrideAddress;
        static private string _environment;
        static private string _metricsOverrideAddress;

        // Static data key constants
        private const string STATIC_DATA_KEY_KEY = "GameSettings.StaticDataKey";
        private const string DEFAULT_STATIC_DATA_KEY = "asdasd";

        // Max retries constants
        private const string MAX_RETRIES_KEY = "GameSettings.MaxRetries";
        private const int DEFAULT_MAX_RETRIES = 3;

        // Seconds between requests constants
        private const string SECONDS_BETWEEN_REQUESTS_KEY = "GameSettings.SecondsBetweenRequests";
        private const int DEFAULT_SECONDS_BETWEEN_REQUESTS = 5;

        /// <summary>
        /// Is the authentication client enabled.
        /// </summary>
        static public bool authEnabled { get { return true; } }
        /// <summary>
        /// Test simulation for auth server being unreachable.
        /// </summary>
        static public bool testAuthUnreachable { get { return false; } }

        /// <summary>
        /// Is the game server enabled.
        /// </summary>
        static public bool serverEnabled { get { return true; } }

        /// <summary>
        /// Reads StreamingAssets/server.txt as key=value lines, with keys server, auth, env and
        /// metrics matched case-insensitively. A missing or unreadable file leaves the overrides
        /// unchanged. Run this before reading the address properties, or they return the defaults.
        /// </summary>
        static public void CheckOverride()
        {
            string filePath = Path.Combine(Application.streamingAssetsPath, "server.txt");
            string txt = string.Empty;
            try
            {
                // A path with a URL scheme, as on Android where StreamingAssets sits inside the
                // package, cannot be read with File, so WWW loads it.
                if (filePath.Contains("://"))
                {
                    // This is for android.
                    WWW www = new WWW(filePath);
                    // Blocks the calling thread until the download finishes.
                    do { } while (!www.isDone);
                    txt = www.text;
                }
                else
                {
                    txt = File.ReadAllText(filePath);
                }
            }
            catch (Exception)
            {

            }

            if (!string.IsNullOrEmpty(txt))
            {
                var reader = new StringReader(txt);
                string line = reader.ReadLine();
                while (line != null)
                {
                    // Splits on every '=', and only the first two parts are used. For example,
                    // "server=a=b" yields the value "a". Lines without '=' are skipped.
                    var parts = line.Split('=');
                    if (parts.Length < 2)
                    {
                        line = reader.ReadLine();
                        continue;
                    }
                    string key = parts[0];
                    string value = parts[1];
                    // Keys and values are not trimmed, so "server = x" does not match. Unknown
                    // keys are ignored, and a repeated key takes the last value.
                    if (key.ToLower().Equals("server"))
                    {
                        _serverOverrideAddress = value;
                    }
                    else if (key.ToLower().Equals("auth"))
                    {
                        _authOverrideAddress = value;
                    }
                    else if (key.ToLower().Equals("env"))
                    {
                        _environment = value;
                    }
                    else if (key.ToLower().Equals("metrics"))
                    {
                        _metricsOverrideAddress = value;
                    }
                    line = reader.ReadLine();
                }
            }
        }

        // The address of the server that hosts the Authentication that is used for login authentication.
        static public string DEFAULT_AUTH_SERVER_ADDRESS { get { return "https://auth.backend.example"; } }
        // The address of the server we are talking to.
        static public string authServerAddress { get { return _authOverrideAddress ?? DEFAULT_AUTH_SERVER_ADDRESS; } }

        // The address of the server that hosts the SOLVEDEXServer that handles transaction functions.
        static public string DEFAULT_GAME_SERVER_ADDRESS { get { return "https://game.backend.example"; } }
        // The address of the server we are talking to.
        static public string gameServerAddress { get { return _serverOverrideAddress ?? DEFAULT_GAME_SERVER_ADDRESS; } }

        /// <summary>
        /// Never null: an empty string when no env override was read.
        /// </summary>
        static public string environment { get { return _environment ?? string.Empty; } }

        // The address metrics events are sent to, when overridden (null: the metrics system's own).
        static public string metricsServerAddress { get { return _metricsOverrideAddress; } }

        // The key being used to fetch static data.
        public static string StaticDataKey
        {
            get
            {
                // A stored setting takes precedence over the built-in default.
                return ProjectSettings.GlobalSettings.getSetting<string>(STATIC_DATA_KEY_KEY, DEFAULT_STATIC_DATA_KEY);
            }
            set
            {
                ProjectSettings.GlobalSettings.setSetting(STATIC_DATA_KEY_KEY, value);
            }
        }

        /// <summary>
        /// Max total retry attempts for any server call before we just fail
        /// </summary>
        public static int MaxRetries
        {
            get
            {
                return ProjectSettings.GlobalSettings.getSetting<int>(MAX_RETRIES_KEY, DEFAULT_MAX_RETRIES);
            }
            set
            {
                ProjectSettings.GlobalSettings.setSetting(MAX_RETRIES_KEY, value);
            }
        }

        /// <summary>
        /// Delay between server requests, in seconds; defaults to 5.
        /// </summary>
        public static int SecondsBetweenRequests
        {
            get
            {
                return ProjectSettings.GlobalSettings.getSetting<int>(SECONDS_BETWEEN_REQUESTS_KEY, DEFAULT_SECONDS_BETWEEN_REQUESTS);
            }
            set
            {
                ProjectSettings.GlobalSettings.setSetting(SECONDS_BETWEEN_REQUESTS_KEY, value);
            }
        }
    }
}
