using System.Collections.Generic;

namespace System.Collections.Generic {
    public static class IEnumerableExtensions {

        /// <summary>
        /// Helper to concisely return a list of items
        /// from some other method
        /// </summary>
        public static IEnumerable<T> Of<T>(params T[] items) {
            // This returns the params array itself, not a copy.
            return items;
        }
    }
}
