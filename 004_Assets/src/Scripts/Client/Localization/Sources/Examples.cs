/*
 * Two generic templates for per-language asset sources, each backed by one serialized two-level
 * dictionary. Example 1 nests id, then language, then value. Example 2 nests language, then id,
 * then value. Every lookup member forwards the lookups field to the same
 * LocalizeDictionaryExtensions helpers, passing the nested LookupDictionary type and TSourceType.
 * Both classes are marked Obsolete with error set to true, so any reference to them fails to
 * compile; the concrete font, sprite, texture and game object sources repeat Example 1's layout
 * with a fixed element type.
 */
namespace Localization.Sources
{
  using System;
  using UnityEngine;
  using UnityCommon.Util;

  /// <summary>
  /// Example 1.
  /// </summary>
  /// <typeparam name="TSourceType"></typeparam>
  [Obsolete("Do NOT use this class directly. Copy and change the TSourceType type", true)]
  public class MTFSourceExample1<TSourceType> : MTFSource<TSourceType>
  {
    /// <summary>
    /// Outer key is the text id and inner key is the language, e.g.
    /// lookups["TITLE"][SystemLanguage.English].
    /// </summary>
    [SerializeField]
    public LocalizedDictionary                  lookups = new LocalizedDictionary();
    public override System.Collections.Generic.ICollection<string> Keys
    {
      get
      {
        return LocalizeDictionaryExtensions.GetKeys<LookupDictionary, TSourceType>(lookups);
      }
    }
    public override System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, TSourceType>> GetEnumerator(SystemLanguage language)
    {
      return LocalizeDictionaryExtensions.GetEnumerator<LookupDictionary, TSourceType>(lookups, language);
    }
    public override System.Collections.Generic.ICollection<UnityEngine.SystemLanguage> Languages
    {
      get
      {
        return LocalizeDictionaryExtensions.GetLanguages<LookupDictionary, TSourceType>(lookups);
      }
    }
    public override TSourceType get(SystemLanguage language, string id)
    {
      return LocalizeDictionaryExtensions.get<LookupDictionary, TSourceType>(lookups, language, id);
    }
    public override bool tryGet(SystemLanguage language, string id, out TSourceType result)
    {
      return LocalizeDictionaryExtensions.tryGet<LookupDictionary, TSourceType>(lookups, language, id, out result);
    }
    /// <summary>
    /// Nested inside the generic class, so each closed TSourceType gets its own serializable inner
    /// dictionary type.
    /// </summary>
    [System.Serializable]
    public class LookupDictionary : UDictionary<SystemLanguage, TSourceType>
    {
    }
    [Serializable]
    public class LocalizedDictionary : UDictionary<string, LookupDictionary>
    {
    }
  }

  /// <summary>
  /// Example 2.
  /// </summary>
  /// <typeparam name="TSourceType"></typeparam>
  [Obsolete("Do NOT use this class directly. Copy and change the TSourceType type", true)]
  public class MTFSourceExample2<TSourceType> : MTFSource<TSourceType>
  {
    /// <summary>
    /// Inverted layout: outer key is the language and inner key is the id, e.g.
    /// lookups[SystemLanguage.English]["TITLE"].
    /// </summary>
    [SerializeField]
    public LocalizedDictionary                                   lookups = new LocalizedDictionary();
    public override System.Collections.Generic.ICollection<string> Keys
    {
      get
      {
        return LocalizeDictionaryExtensions.GetKeys<LookupDictionary, TSourceType>(lookups);
      }
    }
    /// <summary>
    /// The same helper call as Example 1 is made here, although LocalizedDictionary is keyed the
    /// other way round.
    /// </summary>
    public override System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, TSourceType>> GetEnumerator(SystemLanguage language)
    {
      return LocalizeDictionaryExtensions.GetEnumerator<LookupDictionary, TSourceType>(lookups, language);
    }
    public override System.Collections.Generic.ICollection<UnityEngine.SystemLanguage> Languages
    {
      get
      {
        return LocalizeDictionaryExtensions.GetLanguages<LookupDictionary, TSourceType>(lookups);
      }
    }
    public override TSourceType get(SystemLanguage language, string id)
    {
      return LocalizeDictionaryExtensions.get<LookupDictionary, TSourceType>(lookups, language, id);
    }
    public override bool tryGet(SystemLanguage language, string id, out TSourceType result)
    {
      return LocalizeDictionaryExtensions.tryGet<LookupDictionary, TSourceType>(lookups, language, id, out result);
    }
    [System.Serializable]
    public class LookupDictionary : UDictionary<string, TSourceType>
    {
    }
    /// <summary>
    /// Keyed by SystemLanguage, unlike Example 1 where the language key sits in the inner
    /// dictionary.
    /// </summary>
    [Serializable]
    public class LocalizedDictionary : UDictionary<SystemLanguage, LookupDictionary>
    {
    }
  }
}
