/*
 * TimeSpan arithmetic helpers. They scale a span by a double with rounding and overflow checks,
 * give the ratio of two spans, and add or subtract while saturating at MinValue or MaxValue. Max
 * and Min are plain static methods, not extensions.
 */
using System;

namespace System {
    public static class TimeSpanExtensions {
        
        public static TimeSpan Divide(this TimeSpan timeSpan, double divisor) {
            if (Double.IsNaN(divisor)) {
                throw new ArgumentException("Argument can not be NaN", nameof(divisor));
            }
            // Rounds to the nearest tick with halves going to even, so 10 ticks / 4 gives 2.
            // Dividing by zero gives infinity, which the range test catches, and 0 / 0 gives NaN,
            // which the IsNaN test catches.
            double ticks = Math.Round(timeSpan.Ticks / divisor);
            if (ticks > TimeSpan.MaxValue.Ticks || ticks < TimeSpan.MinValue.Ticks || Double.IsNaN(ticks)) {
                throw new OverflowException("TimeSpan overflowed");
            }
            return new TimeSpan((long) ticks);
        }

        /// <summary>
        /// This is plain double division, so a zero-length other yields infinity or NaN instead of
        /// an exception.
        /// </summary>
        public static double Divide(this TimeSpan timeSpan, TimeSpan other) => (double) timeSpan.Ticks / other.Ticks;

        public static TimeSpan Multiply(this TimeSpan timeSpan, double factor) {
            if (Double.IsNaN(factor)) {
                throw new ArgumentException("Argument can not be NaN", nameof(factor));
            }
            double ticks = Math.Round(timeSpan.Ticks * factor);
            if (ticks > TimeSpan.MaxValue.Ticks || ticks < TimeSpan.MinValue.Ticks) {
                throw new OverflowException("TimeSpan overflowed");
            }
            return new TimeSpan((long) ticks);
        }


        // These methods let you add/subtract without overflow
        public static TimeSpan ClampedAdd(this TimeSpan a, TimeSpan b) {
            if (b < TimeSpan.Zero) { 
                // MinValue - b is the smallest a that can take a negative b without going below
                // MinValue. Any smaller a clamps to MinValue.
                return TimeSpan.MinValue - b > a ? TimeSpan.MinValue : a + b;
            } else { 
                return TimeSpan.MaxValue - b < a ? TimeSpan.MaxValue : a + b;
            }
        }

        public static TimeSpan ClampedSubtract(this TimeSpan a, TimeSpan b) {
            if (b < TimeSpan.Zero) { 
                return TimeSpan.MaxValue + b < a ? TimeSpan.MaxValue : a - b;
            } else { 
                return TimeSpan.MinValue + b > a ? TimeSpan.MinValue : a - b;
            }
        }

        public static TimeSpan Max(TimeSpan a, TimeSpan b) {
            return a > b ? a : b;
        }

        public static TimeSpan Min(TimeSpan a, TimeSpan b) {
            return a < b ? a : b;
        }
    }
}
