using System.Collections.Generic;
using UnityEngine;

namespace UnityCommon.Util
{
    public interface IRuntimeResourceHelper<F, I>
    {
        IEnumerable<Object> GetSource(F searchFor, IEnumerable<I> searchIn);

        IEnumerable<I> GetSearches();
    }
}
