/*
 * Loads localized values from source assets into tables keyed by value type and configuration
 * name, and answers key lookups for one chosen language. OnEnable creates the adder cache and
 * loads the startup sources under "start". Load closes the private addConfiguration over each
 * source's SourceType through reflection. That method asks each source for the current language's
 * entries only and appends them as one dictionary to readyValues[type][name]. The first load after
 * OnEnable fixes the current language, and lookups read readyValues only in play mode, searching
 * each list from newest to oldest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Localization.Sources;
using UnityEngine;
// ReSharper disable MemberCanBePrivate.Global

#pragma warning disable 649

namespace Localization
{
    [CreateAssetMenu]
    public class MTFLocalizationManager : ScriptableObject
    {
        /// <summary>
        /// Matches the private array overload of addConfiguration, so Load can call a generic
        /// method closed over a runtime Type without knowing the type argument at compile time.
        /// </summary>
        private delegate void AddConfigurationFunction(string name, MTFSourceBase[] untypedSources, bool replace);

        // ReSharper disable once AccessToStaticMemberViaDerivedType
        // ReSharper disable once NotAccessedField.Global
        [Sirenix.OdinInspector.HideInPlayMode]
        [Sirenix.OdinInspector.ValidateInput("CheckDuplicateSources", "Do not include duplicate MTF Sources", Sirenix.OdinInspector.InfoMessageType.Error)]
        [Sirenix.OdinInspector.AssetsOnly]
        public List<MTFSourceBase> startupSources = new List<MTFSourceBase>();

        /// <summary>
        /// Maps each supported Unity language to a short code. The three Chinese variants share
        /// "zh", so converting back from that code yields only one of them.
        /// </summary>
        private static Dictionary<SystemLanguage, string> LanguageMap = new Dictionary<SystemLanguage, string>(SystemLanguageComparer.Instance)
        {
            { SystemLanguage.Afrikaans, "af" },
            { SystemLanguage.Arabic, "ar" },
            { SystemLanguage.Basque, "eu" },
            { SystemLanguage.Belarusian, "be" },
            { SystemLanguage.Bulgarian, "bg" },
            { SystemLanguage.Catalan, "ca" },
            { SystemLanguage.Chinese, "zh" },
            { SystemLanguage.ChineseSimplified, "zh" },
            { SystemLanguage.ChineseTraditional, "zh" },
            { SystemLanguage.Czech, "cs" },
            { SystemLanguage.Danish, "da" },
            { SystemLanguage.Dutch, "nl" },
            { SystemLanguage.English, "en" },
            { SystemLanguage.Estonian, "et" },
            { SystemLanguage.Faroese, "fo" },
            { SystemLanguage.Finnish, "fi" },
            { SystemLanguage.French, "fr" },
            { SystemLanguage.German, "de" },
            { SystemLanguage.Greek, "el" },
            { SystemLanguage.Hebrew, "he" },
            { SystemLanguage.Hungarian, "hu" },
            { SystemLanguage.Icelandic, "is" },
            { SystemLanguage.Indonesian, "id" },
            { SystemLanguage.Italian, "it" },
            { SystemLanguage.Japanese, "ja" },
            { SystemLanguage.Korean, "ko" },
            { SystemLanguage.Latvian, "lv" },
            { SystemLanguage.Lithuanian, "lt" },
            { SystemLanguage.Norwegian, "nb" },
            { SystemLanguage.Polish, "pl" },
            { SystemLanguage.Portuguese, "pt" },
            { SystemLanguage.Romanian, "ro" },
            { SystemLanguage.Russian, "ru" },
            { SystemLanguage.SerboCroatian, "hr" },
            { SystemLanguage.Slovak, "sk" },
            { SystemLanguage.Slovenian, "sl" },
            { SystemLanguage.Spanish, "es" },
            { SystemLanguage.Swedish, "sv" },
            { SystemLanguage.Thai, "th" },
            { SystemLanguage.Turkish, "tr" },
            { SystemLanguage.Ukrainian, "uk" },
            { SystemLanguage.Vietnamese, "vi" },
            { SystemLanguage.Unknown, "UNKNOWN" } // Used to define source languages unsupported on this platform.
        };

        /// <summary>
        /// Filled by the static constructor from LanguageMap. Where several languages share a code,
        /// this map keeps whichever pair was enumerated last.
        /// </summary>
        private static Dictionary<string, SystemLanguage> LanguageMapReverse = new Dictionary<string, SystemLanguage>();
        
        /// <summary>
        /// Created in OnEnable, and Load reads it unconditionally, so Load must not run before
        /// OnEnable.
        /// </summary>
        private Dictionary<Type, AddConfigurationFunction> configurationTypeAdders;
        /// <summary>
        /// Found once by reflection in Load and reused on later calls.
        /// </summary>
        private MethodInfo addConfigurationGenericInfo;

        /// <summary>
        /// Compares languages by value and hashes them to their underlying integer.
        /// </summary>
        private class SystemLanguageComparer : IEqualityComparer<SystemLanguage>
        {
            public static readonly SystemLanguageComparer Instance = new SystemLanguageComparer();

            public bool Equals(SystemLanguage s1, SystemLanguage s2)
            {
                return s1 == s2;
            }

            public int GetHashCode(SystemLanguage obj)
            {
                return (int) obj;
            }
        }

        /// <summary>
        /// Static field initializers run before this body, so LanguageMap is already filled when it
        /// is inverted here.
        /// </summary>
        static MTFLocalizationManager()
        {
            foreach (var kv in LanguageMap)
            {
                LanguageMapReverse[kv.Value] = kv.Key;
            }
        }

        /// <summary>
        /// Unknown codes fall back to English, for example "pt" gives Portuguese but "xx" gives
        /// English.
        /// </summary>
        public static SystemLanguage GetLanguage(string l)
        {
            if (!LanguageMapReverse.TryGetValue(l,out var result))
            {
                result = SystemLanguage.English;
            }

            return result;
        }

        /// <summary>
        /// Languages not in the map fall back to "en". Unknown maps to "UNKNOWN", so it does not
        /// take the fallback.
        /// </summary>
        public static string GetLanguage(SystemLanguage l)
        {
            if (!LanguageMap.TryGetValue(l, out var result))
            {
                result = "en";
            }

            return result;
        }

        public List<SystemLanguage> SupportedLanguages
        {
            get
            {
                // Outside the editor OnEnable nulls startupSources after caching this result. A
                // copy is returned so callers cannot change the cache.
                if (startupSources == null)
                {
                    return new List<SystemLanguage>(cachedSupportedLanguages ?? new List<SystemLanguage>());
                }

                // Takes the union of the non-null startup sources' languages, without repeats,
                // sorted by enum value.
                return startupSources.Where(x => x != null).SelectMany(x => x.Languages).Distinct().OrderBy(x => x).ToList();
            }
        }

        // ReSharper disable once UnusedMember.Local
        private static bool CheckDuplicateSources(List<MTFSourceBase> sources)
        {
            // Pairwise check over every pair once, in O(n²) time. Two null entries count as
            // duplicates because null == null is true. The inspector attribute on startupSources
            // calls this by name.
            for (int i = 0; i < sources.Count; ++i)
            {
                for (int j = i + 1; j < sources.Count; ++j)
                {
                    if (sources[i] == sources[j])
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private void addConfiguration<TSourceType>(string name, MTFSourceBase[] untypedSources, bool replace)
        {
            // Load passes an array holding one source whose SourceType is TSourceType, so each
            // element can be stored in the typed array. An element of another type would make
            // Array.Copy throw.
            var sources = new MTFSource<TSourceType>[untypedSources.Length];
            Array.Copy(untypedSources, sources, untypedSources.Length);
            addConfiguration(name, sources, replace);
        }

        public void addConfiguration<TSourceType>(string name, MTFSource<TSourceType>[] sources, bool replace = false)
        {
            // A null array is logged and ignored, while null elements below are logged and skipped
            // individually.
            if (sources == null)
            {
                Debug.LogError("Empty source list", this);
                return;
            }

            // Collects every language offered by this call's sources. It is used only to decide
            // whether the system language is available.
            var referenceLangs = new List<SystemLanguage>();
            foreach (var s in sources)
            {
                if (s == null)
                {
                    Debug.LogError("Empty source", this);
                    continue;
                }

                foreach (var l in s.Languages)
                {
                    if (!referenceLangs.Contains(l))
                    {
                        referenceLangs.Add(l);
                    }
                }
            }

            // The language is chosen only once after OnEnable resets it. Later loads keep it even
            // if their sources offer other languages.
            if (currentLanguage == SystemLanguage.Unknown)
            {
                currentLanguage = getActualLanguage(SystemLanguage.English, referenceLangs);
            }

            Dictionary<string, List<Dictionary<string, object>>> configurations;

            // Creates the per-type table on first use. Values stored under a type are read back
            // later with a cast to that same type.
            if (!readyValues.TryGetValue(typeof(TSourceType), out configurations))
            {
                readyValues[typeof(TSourceType)] = configurations = new Dictionary<string, List<Dictionary<string, object>>>();
            }

            List<Dictionary<string, object>> translations;
            // With replace, the earlier list for this name is discarded. Otherwise new
            // dictionaries are appended to the existing list, so they take precedence in lookups.
            if (replace)
            {
                configurations.Remove(name);
                translations = new List<Dictionary<string, object>>();
            }
            else if (!configurations.TryGetValue(name, out translations))
            {
                translations = new List<Dictionary<string, object>>();
            }

            foreach (var s in sources)
            {
                if (s == null)
                {
                    continue;
                }

                // Each source becomes its own dictionary holding only currentLanguage entries. A
                // repeated key within one source keeps its last value.
                var translation = new Dictionary<string, object>();
                foreach (var e in s.GetEnumerator(currentLanguage))
                {
                    translation[e.Key] = e.Value;
                }
                translations.Add(translation);
            }
            configurations[name] = translations;
        }

        public void addConfiguration<TSourceType>(MTFSource<TSourceType>[] sources, bool replace = false)
        {
            // Puts the sources into the same "start" configuration that OnEnable fills.
            addConfiguration(STARTUP_DATA_NAME, sources, replace);
        }

        private void removeConfiguration<TSourceType>(string name)
        {
            // Does nothing if no configuration of this type was ever added.
            if (readyValues.TryGetValue(typeof(TSourceType), out var configurations))
            {
                configurations.Remove(name);
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public SystemLanguage CurrentLanguage
        {
            // Unknown until the first configuration is added after OnEnable.
            get { return currentLanguage; }
        }

        public string CurrentLanguageString
        {
            // Before any load this is "UNKNOWN", since Unknown is mapped to that code.
            get { return GetLanguage(currentLanguage); }
        }

        private SystemLanguage getActualLanguage(SystemLanguage defaultLang, List<SystemLanguage> referenceLangs)
        {
            // The device language is used only when some source offers it. For example, German is
            // kept if a source lists German, and otherwise defaultLang is returned.
            var systemLang = Application.systemLanguage;
            return referenceLangs.Contains(systemLang)
              ? systemLang
              : defaultLang;
        }

        private static bool TryGet<TSourceType>(List<Dictionary<string, object>> mtfList, string key, out TSourceType result)
        {
            // go through list backwards to overwrite values with potential newer data, so we don't need to use replace
            for (int i = mtfList.Count - 1; i >= 0; --i)
            {
                if (mtfList[i].TryGetValue(key, out object value))
                {
                    // readyValues is keyed by typeof(TSourceType), so values in these lists were
                    // stored from sources of that type.
                    result = (TSourceType) value;
                    return true;
                }
            }

            result = default(TSourceType);
            return false;
        }

        private bool tryGet<TSourceType>(string configurationName, string key, out TSourceType result, TSourceType defaultValue)
        {
            // A null key would make Dictionary.TryGetValue throw, so it is looked up as the empty
            // string instead.
            if (key == null)
            {
                key = string.Empty;
            }
            
            // Outside play mode nothing is consulted and defaultValue is returned, even if data
            // was loaded.
            if (Application.isPlaying &&
                readyValues.TryGetValue(typeof(TSourceType), out var configurations))
            {
                if (configurations.TryGetValue(configurationName,out var mtfConfigList))
                {
                    // Newest dictionary first, so a key found in a later-loaded source hides the
                    // same key in earlier ones.
                    for (int i = mtfConfigList.Count - 1; i >= 0; --i)
                    {
                        if (mtfConfigList[i].TryGetValue(key, out object value))
                        {
                            result = (TSourceType)value;
                            return true;
                        }
                    }
                }
            }

            result = defaultValue;
            return false;
        }

        public bool tryGet<TSourceType>(string configurationName, string key, out TSourceType result)
        {
            return tryGet(configurationName, key, out result, default(TSourceType));
        }
        
        public bool tryGet(string configurationName, string key, out string result)
        {
            // For strings a missing key returns the key itself, so result stays displayable.
            return tryGet(configurationName, key, out result, key);
        }

        public string getWithSource<TSourceType>(string source, string key)
        {
            tryGet(source, key, out var result);
            return result;
        }

        public string getWithSource(string source, string key)
        {
            tryGet(source, key, out var result);
            // Returns the localized string, or the key when this configuration lacks it or the
            // game is not playing.
            return result;
        }

        private TSourceType get<TSourceType>(string key, TSourceType defaultValue)
        {
            if (Application.isPlaying &&
                readyValues.TryGetValue(typeof(TSourceType), out var configurations))
            {
                // Configurations are tried in the dictionary's enumeration order, and the first
                // one holding the key supplies the value.
                foreach (var configurationName in configurations.Keys)
                {
                    if (tryGet(configurationName, key, out TSourceType result))
                    {
                        return result;
                    }
                }
            }

            return defaultValue;
        }

        public TSourceType get<TSourceType>(string key)
        {
            return get(key, default(TSourceType));
        }

        public string get(string key)
        {
            // A missing string key returns the key itself rather than null.
            return get(key, key);
        }

        public bool hasWithSource<TSourceType>(string source, string key)
        {
            return tryGet<TSourceType>(source, key, out var trash);
        }

        public bool has<TSourceType>(string key)
        {
            if (readyValues.TryGetValue(typeof(TSourceType), out var configurations))
            {
                foreach (var configurationName in configurations.Keys)
                {
                    // tryGet checks Application.isPlaying, so outside play mode this always
                    // returns false.
                    if (tryGet(configurationName, key, out TSourceType result))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool has(string key)
        {
            return has<string>(key);
        }

        public void Load(string configurationName, IList<MTFSourceBase> sources, bool replace = false)
        {
            if (addConfigurationGenericInfo == null)
            {
                // Finds the private overload taking (string, MTFSourceBase[], bool) returning
                // void. The public overloads take typed arrays or lack the name argument, so they
                // do not match.
                addConfigurationGenericInfo = GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(p => p.Name.Equals("addConfiguration") && p.GetParameters()
                                    .Select(q => q.ParameterType)
                                    .SequenceEqual(new[] { typeof(string), typeof(MTFSourceBase[]), typeof(bool) }) &&
                                p.ReturnType == typeof(void))
                    .FirstOrDefault();
            }

            // Each source is added on its own, so a list may mix sources of different value types.
            foreach (var source in sources)
            {
                if (source == null)
                {
                    Debug.LogError("Missing Source", this);
                    continue;
                }

                if (!configurationTypeAdders.TryGetValue(source.SourceType, out var addConfigurationFunction))
                {
                    // Closes the generic method over the source's runtime value type and binds it
                    // to this instance.
                    var addConfigurationSourceTypedInfo = addConfigurationGenericInfo.MakeGenericMethod(source.SourceType);

                    addConfigurationFunction = Delegate.CreateDelegate(typeof(AddConfigurationFunction), this, addConfigurationSourceTypedInfo) as AddConfigurationFunction;
                }

                // The one-element array lets the private overload copy it into a typed array of
                // matching type.
                addConfigurationFunction(configurationName, new[] { source }, replace);
            }
        }

        /// <summary>
        /// Name of the configuration that holds startupSources. The two-argument addConfiguration
        /// also writes here.
        /// </summary>
        public const string STARTUP_DATA_NAME = "start";

        // ReSharper disable once UnusedMember.Global
        void OnEnable()
        {
            // this gets called after android reinitializes the manager after pausing
            currentLanguage = SystemLanguage.Unknown;
            // Kept across re-enables when it already exists. Load depends on it being set before
            // it runs.
            if (configurationTypeAdders == null)
            {
                configurationTypeAdders = new Dictionary<Type, AddConfigurationFunction>();
            }

            if (startupSources != null)
            {
                Load(STARTUP_DATA_NAME, startupSources);
            }

            // The cache must be taken before startupSources is nulled, because SupportedLanguages
            // reads startupSources to build it.
            if (!Application.isEditor)
            {
                cachedSupportedLanguages = SupportedLanguages;
                startupSources = null;
            }
        }

        /// <summary>
        /// Value type, then configuration name, then a list of per-source key/value dictionaries in
        /// load order, where later entries win.
        /// </summary>
        [Sirenix.OdinInspector.HideInEditorMode]
        [Sirenix.OdinInspector.ShowInInspector]
        private Dictionary<Type, Dictionary<string, List<Dictionary<string, object>>>> readyValues = new Dictionary<Type, Dictionary<string, List<Dictionary<string, object>>>>();

        /// <summary>
        /// Unknown marks "not chosen yet". addConfiguration replaces it on its first call.
        /// </summary>
        [Sirenix.OdinInspector.DisableInPlayMode]
        private SystemLanguage currentLanguage = SystemLanguage.Unknown;

        /// <summary>
        /// Set only outside the editor. SupportedLanguages falls back to it once startupSources is
        /// null.
        /// </summary>
        private List<SystemLanguage> cachedSupportedLanguages;
    }
}
