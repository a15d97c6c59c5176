/*
 * Asset that maps each text id to a separate GameObject per language, created from the
 * MTFSource/GameObject asset menu. It follows the id-then-language layout of Example 1. Every
 * query member forwards lookups to LocalizeDictionaryExtensions with the GameObject element type.
 */
namespace Localization.Sources
{
  using UnityEngine;
  using UnityCommon.Util;
  using Sirenix.OdinInspector;

  /// <summary>
  /// Localized game objects individually per language.
  /// </summary>
  [CreateAssetMenu(menuName = "MTFSource/GameObject")]
  [HideMonoScript]
  public class MTFSourceGameObject : MTFSource<UnityEngine.GameObject>
  {
    /// <summary>
    /// Serialized with the asset. Example: lookups["INTRO"][SystemLanguage.French] holds the French
    /// variant of the INTRO object.
    /// </summary>
    public LocalizedDictionary                                   lookups = new LocalizedDictionary();
    public override System.Collections.Generic.ICollection<string> Keys
    {
      get
      {
        return LocalizeDictionaryExtensions.GetKeys<LookupDictionary, UnityEngine.GameObject>(lookups);
      }
    }
    public override System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, UnityEngine.GameObject>> GetEnumerator(SystemLanguage language)
    {
      return LocalizeDictionaryExtensions.GetEnumerator<LookupDictionary, UnityEngine.GameObject>(lookups, language);
    }
    public override System.Collections.Generic.ICollection<UnityEngine.SystemLanguage> Languages
    {
      get
      {
        return LocalizeDictionaryExtensions.GetLanguages<LookupDictionary, UnityEngine.GameObject>(lookups);
      }
    }
    /// <summary>
    /// Result for an absent id or language comes from the helper.
    /// </summary>
    public override UnityEngine.GameObject get(SystemLanguage language, string id)
    {
      return LocalizeDictionaryExtensions.get<LookupDictionary, UnityEngine.GameObject>(lookups, language, id);
    }
    public override bool tryGet(SystemLanguage language, string id, out UnityEngine.GameObject result)
    {
      return LocalizeDictionaryExtensions.tryGet<LookupDictionary, UnityEngine.GameObject>(lookups, language, id, out result);
    }
    /// <summary>
    /// Inner table that maps each language to an object for a single id.
    /// </summary>
    [System.Serializable]
    public class LookupDictionary : UDictionary<SystemLanguage, UnityEngine.GameObject>
    {
    }
    /// <summary>
    /// Outer table that maps each id to its per-language table.
    /// </summary>
    [System.Serializable]
    public class LocalizedDictionary : UDictionary<string, LookupDictionary>
    {
    }
  }
}
