/*
 * Provides lookup helpers for two shapes of nested table: id first then language, and language
 * first then id. Each shape lists its ids and languages, enumerates the id/value pairs for one
 * language, and fetches a value with a default or a success flag. The enumerators are lazy and
 * skip ids that lack the requested language.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Localization.Sources
{
    public static class LocalizeDictionaryExtensions
    {
        /// <summary>
        /// In the id-first shape, the outer keys are the ids.
        /// </summary>
        public static ICollection<string> GetKeys<TLookupDictionary,TSourceType>(
            this IDictionary<string,TLookupDictionary> lookups
        )
            where TLookupDictionary : IDictionary<SystemLanguage, TSourceType>
        {
            return lookups.Keys;
        }

        /// <summary>
        /// Only ids that have a value for this language are yielded. For example, an id translated
        /// only into French is skipped when English is requested.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, TSourceType>> GetEnumerator<TLookupDictionary,TSourceType>(
            this IDictionary<string,TLookupDictionary> lookups,
            SystemLanguage language
        )
            where TLookupDictionary : IDictionary<SystemLanguage, TSourceType>
        {
            foreach (var entry in lookups)
            {
                if (entry.Value.TryGetValue(language, out TSourceType value))
                {
                    yield return new KeyValuePair<string, TSourceType>(entry.Key, value);
                }
            }
        }
        
        /// <summary>
        /// Builds a new list of every language used by any id, without repeats, on each call.
        /// </summary>
        public static ICollection<SystemLanguage> GetLanguages<TLookupDictionary,TSourceType>(
            this IDictionary<string,TLookupDictionary> lookups
        ) 
            where TLookupDictionary : IDictionary<SystemLanguage, TSourceType>
        {
            return lookups
                .SelectMany(x => x.Value
                    .Select(y => y.Key))
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Returns default when either the id or the language is missing.
        /// </summary>
        public static TSourceType get<TLookupDictionary,TSourceType>(
            this IDictionary<string,TLookupDictionary> lookups,
            SystemLanguage language,
            string id
        )
            where TLookupDictionary : IDictionary<SystemLanguage, TSourceType>
        {
            if(lookups.TryGetValue(id, out TLookupDictionary tDictionary) &&
                tDictionary.TryGetValue(language, out TSourceType result))
            {
                return result;
            }
            return default(TSourceType);
        }

        // attempts to find the string. returns whether it is successful
        public static bool tryGet<TLookupDictionary,TSourceType>(
            this IDictionary<string,TLookupDictionary> lookups,
            SystemLanguage language,
            string id,
            out TSourceType result
        )
            where TLookupDictionary : IDictionary<SystemLanguage, TSourceType>
        {
            // The out parameter must be set before the first lookup. If the id is missing, the
            // inner TryGetValue never runs.
            var defaultResult = default(TSourceType);
            result = defaultResult;

            if (lookups.TryGetValue(id, out var tDictionary) &&
                tDictionary.TryGetValue(
                    language, out result))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// In the language-first shape, ids are the union of every language's keys, rebuilt on each
        /// call.
        /// </summary>
        public static ICollection<string> GetKeys<TLookupDictionary,TSourceType>(
            this IDictionary<SystemLanguage,TLookupDictionary> lookups
        )
            where TLookupDictionary : IDictionary<string, TSourceType>
        {
            return lookups
                .SelectMany(x => x.Value.Select(y => y.Key))
                .Distinct()
                .ToList();
        }

        public static IEnumerable<KeyValuePair<string, TSourceType>> GetEnumerator<TLookupDictionary,TSourceType>(
            this IDictionary<SystemLanguage,TLookupDictionary> lookups, 
            SystemLanguage language
        )
            where TLookupDictionary : IDictionary<string, TSourceType>
        {
            // Ids come from all languages, and then each is checked in the requested language. Ids
            // present only in other languages yield nothing.
            var Keys = lookups.GetKeys<TLookupDictionary, TSourceType>();
            foreach (var key in Keys)
            {
                if (lookups.TryGetValue(language, out TLookupDictionary lookup)
                    && lookup.TryGetValue(key, out TSourceType value))
                {
                    yield return new KeyValuePair<string, TSourceType>(key, value);
                }
            }
        }
        
        public static ICollection<SystemLanguage> GetLanguages<TLookupDictionary,TSourceType>(
            this IDictionary<SystemLanguage,TLookupDictionary> lookups
        )
            where TLookupDictionary : IDictionary<string, TSourceType>
        {
            // In the language-first shape, the outer keys are the languages.
            return lookups.Keys;
        }

        public static TSourceType get<TLookupDictionary,TSourceType>(
            this IDictionary<SystemLanguage,TLookupDictionary> lookups, 
            SystemLanguage language,
            string id
        )
            where TLookupDictionary : IDictionary<string, TSourceType>
        {
            // Returns default when either the language or the id is missing.
            if (lookups.TryGetValue(language, out TLookupDictionary tDictionary) &&
                tDictionary.TryGetValue(id, out TSourceType result))
            {
                return result;
            }

            return default(TSourceType);
        }

        // attempts to find the value. returns whether it is successful
        public static bool tryGet<TLookupDictionary,TSourceType>(
            this IDictionary<SystemLanguage,TLookupDictionary> lookups, 
            SystemLanguage language,
            string id, 
            out TSourceType result
        )
            where TLookupDictionary : IDictionary<string, TSourceType>
        {
            // Assigned up front because short-circuit evaluation may skip the inner lookup that
            // would set it.
            var defaultResult = default(TSourceType);
            result = defaultResult;
            if (lookups.TryGetValue(language, out var tDictionary)
                && tDictionary.TryGetValue(id, out result))
            {
                return true;
            }

            return false;
        }
    }
}
