/*
 * Asset that keeps one texture per text id and language, created from the MTFSource/Texture asset
 * menu. The storage follows Example 1, with id outside and language inside. Keys, Languages,
 * enumeration, get and tryGet just forward lookups and their arguments to
 * LocalizeDictionaryExtensions with the Texture type.
 */
namespace Localization.Sources
{
  using UnityEngine;
  using UnityCommon.Util;
  using Sirenix.OdinInspector;

  /// <summary>
  /// Localized textures individually per language.
  /// </summary>
  [HideMonoScript]
  [CreateAssetMenu(menuName = "MTFSource/Texture")]
  public class MTFSourceTexture : MTFSource<UnityEngine.Texture>
  {
    /// <summary>
    /// Serialized as part of the asset; a lookup reads lookups[id][language].
    /// </summary>
    public LocalizedDictionary                                   lookups = new LocalizedDictionary();
    public override System.Collections.Generic.ICollection<string> Keys
    {
      get
      {
        return LocalizeDictionaryExtensions.GetKeys<LookupDictionary, UnityEngine.Texture>(lookups);
      }
    }
    public override System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, UnityEngine.Texture>> GetEnumerator(SystemLanguage language)
    {
      return LocalizeDictionaryExtensions.GetEnumerator<LookupDictionary, UnityEngine.Texture>(lookups, language);
    }
    public override System.Collections.Generic.ICollection<UnityEngine.SystemLanguage> Languages
    {
      get
      {
        return LocalizeDictionaryExtensions.GetLanguages<LookupDictionary, UnityEngine.Texture>(lookups);
      }
    }
    /// <summary>
    /// Returns whatever the helper gives for the id and language, including its result when either
    /// is missing.
    /// </summary>
    public override Texture get(SystemLanguage language, string id)
    {
      return LocalizeDictionaryExtensions.get<LookupDictionary, UnityEngine.Texture>(lookups, language, id);
    }
    /// <summary>
    /// Same lookup as get, reporting success through the bool.
    /// </summary>
    public override bool tryGet(SystemLanguage language, string id, out UnityEngine.Texture result)
    {
      return LocalizeDictionaryExtensions.tryGet<LookupDictionary, UnityEngine.Texture>(lookups, language, id, out result);
    }
    [System.Serializable]
    public class LookupDictionary : UDictionary<SystemLanguage, UnityEngine.Texture>
    {
    }
    /// <summary>
    /// Outer serializable map from id to per-language textures.
    /// </summary>
    [System.Serializable]
    public class LocalizedDictionary : UDictionary<string, LookupDictionary>
    {
    }
  }
}
