/*
 * Per-language sprites stored in a serialized id-to-language table and exposed through the source
 * members. The asset is created from the MTFSource/Sprite menu, and every query is answered by
 * LocalizeDictionaryExtensions working on lookups.
 */
namespace Localization.Sources
{
  using UnityEngine;
  using UnityCommon.Util;
  using Sirenix.OdinInspector;

  /// <summary>
  /// Localized sprites individually per language.
  /// </summary>
  [CreateAssetMenu(menuName = "MTFSource/Sprite")]
  [HideMonoScript]
  public class MTFSourceSprite : MTFSource<UnityEngine.Sprite>
  {
    /// <summary>
    /// Serialized with the asset. Adding a language for an id means adding an entry to the inner
    /// LookupDictionary of that id.
    /// </summary>
    public LocalizedDictionary                            lookups = new LocalizedDictionary();
    public override System.Collections.Generic.ICollection<string> Keys
    {
      get
      {
        return LocalizeDictionaryExtensions.GetKeys<LookupDictionary, UnityEngine.Sprite>(lookups);
      }
    }
    /// <summary>
    /// Yields the id and sprite pairs for one language; the order and the filtering are left to the
    /// helper.
    /// </summary>
    public override System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, UnityEngine.Sprite>> GetEnumerator(SystemLanguage language)
    {
      return LocalizeDictionaryExtensions.GetEnumerator<LookupDictionary, UnityEngine.Sprite>(lookups, language);
    }
    public override System.Collections.Generic.ICollection<UnityEngine.SystemLanguage> Languages
    {
      get
      {
        return LocalizeDictionaryExtensions.GetLanguages<LookupDictionary, UnityEngine.Sprite>(lookups);
      }
    }
    public override Sprite get(SystemLanguage language, string id)
    {
      return LocalizeDictionaryExtensions.get<LookupDictionary, UnityEngine.Sprite>(lookups, language, id);
    }
    /// <summary>
    /// Same lookup as get, with success returned as a bool.
    /// </summary>
    public override bool tryGet(SystemLanguage language, string id, out UnityEngine.Sprite result)
    {
      return LocalizeDictionaryExtensions.tryGet<LookupDictionary, UnityEngine.Sprite>(lookups, language, id, out result);
    }
    [System.Serializable]
    public class LookupDictionary : UDictionary<SystemLanguage, UnityEngine.Sprite>
    {
    }
    /// <summary>
    /// Serializable outer map from id to per-language sprites.
    /// </summary>
    [System.Serializable]
    public class LocalizedDictionary : UDictionary<string, LookupDictionary>
    {
    }
  }
}
