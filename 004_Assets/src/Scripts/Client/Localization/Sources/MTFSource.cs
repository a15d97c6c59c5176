/*
 * Typed source base whose SourceType reports T, which the manager uses to choose the generic
 * loader, plus per-language enumeration and lookup by id.
 */
using System;

namespace Localization.Sources
{
    public abstract class MTFSource<T> : MTFSourceBase
    {
        public override Type SourceType { get { return typeof(T); } }

        public abstract System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, T>> GetEnumerator(UnityEngine.SystemLanguage language);

        public abstract T get(UnityEngine.SystemLanguage language, string id);
        public abstract bool tryGet(UnityEngine.SystemLanguage language, string id, out T result);
    }
}
