/*
 * String source whose data is an array of per-language MTFSourceStringLanguage assets instead of
 * one nested dictionary. Each query scans data in order, matches on language and then asks that
 * asset's HasString and GetString. When no entry is found the id itself is returned as the text.
 * Every member dereferences data, so it must be assigned before any query.
 */
namespace Localization.Sources
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;
  using Sirenix.OdinInspector;

  /// <summary>
  /// Localized texts individually per language.
  /// </summary>
  [HideMonoScript]
  public class MTFSourceString : MTFSource<string>
  {
    [HideInInspector]
    public MTFSourceStringLanguage[] data;

    /// <summary>
    /// Returns null when no element has this language; SingleOrDefault throws
    /// InvalidOperationException if two elements share it.
    /// </summary>
    public MTFSourceStringLanguage getLanguage(SystemLanguage lang)
    {
      return data.SingleOrDefault(x => x.language == lang);
    }
    private IList<SystemLanguage> AllLanguages
    {
      get
      {
        return data.Select(x => x.language).ToArray();
      }
    }
    public override System.Collections.Generic.ICollection<string> Keys
    {
      get
      {
        // Gathers the ids of every language, removes duplicates and sorts them. Example: English
        // {A, B} and German {B, C} give [A, B, C].
        var result = data.SelectMany(x=>x.entries).Select(x => x.Value.ID).Distinct().ToList();
        result.Sort();
        return result;
      }
    }

    /// <summary>
    /// Lazy iterator; if two elements share the requested language, the entries of both are
    /// yielded.
    /// </summary>
    public override System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> GetEnumerator(SystemLanguage language)
    {
      foreach (var lang in data)
      {
        if (lang.language == language)
          foreach (var kvp in lang.entries)
            yield return new KeyValuePair<string, string>(kvp.Value.ID, kvp.Value.Content);
      }
    }
    public override System.Collections.Generic.ICollection<UnityEngine.SystemLanguage> Languages
    {
      get
      {
        return data.Select(x => x.language).ToArray();
      }
    }
    /// <summary>
    /// The first element with the matching language that contains the id wins. Example: get(French,
    /// "X") with no French "X" returns "X".
    /// </summary>
    public override string get(SystemLanguage language, string id)
    {
      foreach (var lang in data)
      {
        if (lang.language == language && lang.HasString(id))
          return lang.GetString(id);
      }
      return id;
    }
    public override bool tryGet(SystemLanguage language, string id, out string result)
    {
      foreach (var lang in data)
      {
        if (lang.language == language && lang.HasString(id))
        {
          result = lang.GetString(id);
          return true;
        }
      }
      // On a miss, result still carries the id, so callers that ignore the bool show the raw id.
      result = id;
      return false;
    }
  }
}
