using System.Collections.Generic;

namespace ProjectSettings
{
    public static class GlobalSettings
    {
        static private Dictionary<string, object> _settings = new Dictionary<string, object>();

        public static T getSetting<T>(string key, T defaultValue)
        {
            object value;
            return _settings.TryGetValue(key, out value) ? (T)value : defaultValue;
        }

        public static void setSetting<T>(string key, T value)
        {
            _settings[key] = value;
        }
    }
}
