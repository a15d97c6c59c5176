/*
 * One language's strings, keyed by the hash code of each entry's ID string rather than by the
 * string itself. Add keeps the first entry for a hash, and GetString falls back to the id when
 * nothing matches.
 */
namespace Localization.Sources
{
  using System;
  using UnityEngine;
  using UnityCommon.Util;
  using Sirenix.OdinInspector;

  /// <summary>
  /// Localization texts with identification table per language.
  /// </summary>
  [HideMonoScript]
  public class MTFSourceStringLanguage : ScriptableObject
  {
    [HideInInspector]
    public SystemLanguage language;
    [HideInInspector]
    public EntryDictionary entries = new EntryDictionary();

    [Serializable]
    public class EntryDictionary : UDictionary<int, Entry>
    {
    }

    [Serializable]
    public struct Entry
    {
      [HideLabel]
      [GUIColor(1, 1, 0)]
      [HorizontalGroup(300)]
      [DisplayAsString]
      public string ID;
      [HorizontalGroup]
      [DisplayAsString]
      [HideLabel]
      public string Content;
      /// <summary>
      /// Stored with each entry but not read by any method here.
      /// </summary>
      [HideInInspector]
      public int MaxLength;
    }

    public void Add(Entry entry)
    {
      // Two different ids with equal hash codes share one slot, so the later one is silently
      // dropped.
      int hash = entry.ID.GetHashCode();
      if (!entries.ContainsKey(hash))
        entries[hash] = entry;
    }
    public void Clear()
    {
      entries.Clear();
    }
    private int getHash(string id)
    {
      return id.GetHashCode();
    }
    /// <summary>
    /// A null id throws NullReferenceException in getHash; MTFSourceString checks HasString first,
    /// so null never reaches this method from there.
    /// </summary>
    public string GetString(string id)
    {
      int hash = getHash(id);
      Entry foundEntry;
      if (entries.TryGetValue(hash, out foundEntry))
        return foundEntry.Content;
      return id;
    }
    public bool HasString(string id)
    {
      // Null is treated as absent instead of being hashed.
      if (id == null)
        return false;

      int hash = id.GetHashCode();
      return entries.ContainsKey(hash);
    }
  }
}
