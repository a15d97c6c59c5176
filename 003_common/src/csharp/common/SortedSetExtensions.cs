using System.Collections.Generic;

namespace System.Collections.Generic {
    public static class SortedSetExtensions {

        /// <summary>
        /// Returns the largest member less than or equal to the given value.
        /// If there is a value exactly equal in value to the passed value, it is returned.
        /// Otherwise, returns the highest value less than the passed value.
        /// </summary>
        public static T Floor<T>(this SortedSet<T> set, T value) {
            // default(T) is returned when every member is above value. For value types that is
            // indistinguishable from a real member equal to default.
            if (set.Comparer.Compare(set.Min, value) > 0) return default(T);
            // GetViewBetween includes both bounds, so a member equal to value is returned.
            return set.GetViewBetween(set.Min, value).Max;
        }

        /// <summary>
        /// Returns the smallest member greater than or equal to the given value.
        /// If there is a value exactly equal in value to the passed value, it is returned.
        /// Otherwise, returns the lowest value greater than the passed value.
        /// </summary>
        public static T Ceiling<T>(this SortedSet<T> set, T value) {
            // default(T) is returned when every member is below value.
            if (set.Comparer.Compare(value, set.Max) > 0) return default(T);
            return set.GetViewBetween(value, set.Max).Min;
        }
    }
}
