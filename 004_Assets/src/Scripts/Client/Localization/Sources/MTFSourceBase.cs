namespace Localization.Sources
{
  using System;
  using UnityEngine;

  /// <summary>
  /// Localized texts individually per language.
  /// </summary>
  public abstract class MTFSourceBase : ScriptableObject
  {
    /// <summary>
    /// Returns non-generic source type.
    /// </summary>
    public abstract Type SourceType { get; }

    /// <summary>
    /// Return existing keys.
    /// </summary>
    public abstract System.Collections.Generic.ICollection<string> Keys { get; }

    /// <summary>
    /// Return localized languages.
    /// </summary>
    public abstract System.Collections.Generic.ICollection<SystemLanguage> Languages { get; }
  }
}
