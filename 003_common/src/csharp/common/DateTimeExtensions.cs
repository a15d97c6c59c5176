/*
 * Extension helpers for DateTime that convert to and from Unix epoch seconds or milliseconds, add
 * or subtract spans while saturating at DateTime.MinValue or MaxValue instead of throwing, and
 * pick the later or earlier of two values.
 */
using System;

namespace System {

    public static class DateTimeExtensions {
        
        public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The cast truncates toward zero, so 1.9 seconds past the epoch gives 1. The subtraction
        /// ignores Kind, so the input is read as UTC.
        /// </summary>
        public static long EpochSeconds(this DateTime time) => (long) (time - Epoch).TotalSeconds;
        public static long EpochMilliseconds(this DateTime time) => (long) (time - Epoch).TotalMilliseconds;
        public static DateTime ToEpochMillisecondsDateTime(this long epochMilliseconds) => Epoch.AddMilliseconds(epochMilliseconds);
        public static DateTime ToEpochSecondsDateTime(this long epochSeconds) => Epoch.AddSeconds(epochSeconds);

        // These methods let you add/subtract without overflow
        public static DateTime ClampedAdd(this DateTime a, TimeSpan b) {
            if (b < TimeSpan.Zero) { 
                // For a negative b, MinValue - a is the most negative span that a can absorb. If b
                // lies below it, a + b would fall under MinValue, so the result is clamped there.
                return DateTime.MinValue - a > b ? DateTime.MinValue : a + b;
            } else { 
                return DateTime.MaxValue - a < b ? DateTime.MaxValue : a + b;
            }
        }

        public static DateTime ClampedSubtract(this DateTime a, TimeSpan b) {
            if (b < TimeSpan.Zero) { 
                return a - DateTime.MaxValue > b ? DateTime.MaxValue : a - b;
            } else { 
                return a - DateTime.MinValue < b ? DateTime.MinValue : a - b;
            }
        }
        
        public static DateTime Max(this DateTime a, DateTime b) {
            return a > b ? a : b;
        }

        public static DateTime Min(this DateTime a, DateTime b) {
            return a < b ? a : b;
        }
    }
}
