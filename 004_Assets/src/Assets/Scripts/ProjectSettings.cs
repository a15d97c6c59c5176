using System.Collections.Generic;

namespace DalleNia
{
    // The game's settings by key; a setting that was never set reads as the caller's default.
    public class ProjectSettings
    {
        public static readonly ProjectSettings GlobalSettings = new ProjectSettings();

        private readonly Dictionary<string, object> settings = new Dictionary<string, object>();

        public T getSetting<T>(string key, T defaultValue)
        {
            lock (settings)
            {
                object value;
                return settings.TryGetValue(key, out value) ? (T)value : defaultValue;
            }
        }

        public void setSetting<T>(string key, T value)
        {
            lock (settings)
            {
                settings[key] = value;
            }
        }
    }
}
