/*
 * Asset that holds one font per text id and language, created from the MTFSource/Font asset menu.
 * Keys, Languages, enumeration, get and tryGet all pass the lookups field to
 * LocalizeDictionaryExtensions, so how a missing id or language is handled depends on those
 * helpers.
 */
namespace Localization.Sources
{
  using UnityEngine;
  using UnityCommon.Util;
  using Sirenix.OdinInspector;

  /// <summary>
  /// Localized fonts individually per language.
  /// </summary>
  [CreateAssetMenu(menuName = "MTFSource/Font")]
  [HideMonoScript]
  public class MTFSourceFont : MTFSource<UnityEngine.Font>
  {
    /// <summary>
    /// Public field of serializable types, so Unity stores it in the asset. It is indexed as
    /// lookups[id][language].
    /// </summary>
    public LocalizedDictionary                                   lookups = new LocalizedDictionary();
    public override System.Collections.Generic.ICollection<string> Keys
    {
      get
      {
        return LocalizeDictionaryExtensions.GetKeys<LookupDictionary, UnityEngine.Font>(lookups);
      }
    }
    public override System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, UnityEngine.Font>> GetEnumerator(SystemLanguage language)
    {
      return LocalizeDictionaryExtensions.GetEnumerator<LookupDictionary, UnityEngine.Font>(lookups, language);
    }
    public override System.Collections.Generic.ICollection<UnityEngine.SystemLanguage> Languages
    {
      get
      {
        return LocalizeDictionaryExtensions.GetLanguages<LookupDictionary, UnityEngine.Font>(lookups);
      }
    }
    public override Font get(SystemLanguage language, string id)
    {
      return LocalizeDictionaryExtensions.get<LookupDictionary, UnityEngine.Font>(lookups, language, id);
    }
    /// <summary>
    /// Same lookup path as get, but reports success through the return value.
    /// </summary>
    public override bool tryGet(SystemLanguage language, string id, out UnityEngine.Font result)
    {
      return LocalizeDictionaryExtensions.tryGet<LookupDictionary, UnityEngine.Font>(lookups, language, id, out result);
    }
    [System.Serializable]
    public class LookupDictionary : UDictionary<SystemLanguage, UnityEngine.Font>
    {
    }
    /// <summary>
    /// Outer table from text id to that id's per-language fonts.
    /// </summary>
    [System.Serializable]
    public class LocalizedDictionary : UDictionary<string, LookupDictionary>
    {
    }
  }
}
