/*
 * Represents an absolute interval as a start time and duration, ordered by start time only.
 * JoinDurations sorts intervals and merges any that touch or overlap into fewer, non-overlapping
 * ones. Reservation and Schedule use it to turn offsets into concrete occurrences and to merge
 * occurrences.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RentaLia.Server.Schedules
{
    public class StartTimeDuration : IComparable<StartTimeDuration>
    {
        public DateTime startTime { get; private set; }
        public TimeSpan duration { get; private set; }
        public DateTime endTime { get { return startTime.ClampedAdd(duration); } }

        /// <summary>
        /// Gives a zero-length interval at that instant.
        /// </summary>
        public static implicit operator StartTimeDuration(DateTime startTime)
        {
            return new StartTimeDuration(startTime);
        }

        public StartTimeDuration(DateTime startTime): this(startTime, TimeSpan.Zero) { }
        public StartTimeDuration(DateTime startTime, TimeSpan duration)
        {
            this.startTime = startTime;
            this.duration = duration;
        }

        /// <summary>
        /// Ordering by start alone means a SortedSet holds at most one interval per start time.
        /// </summary>
        public int CompareTo(StartTimeDuration other)
        {
            return startTime.CompareTo(other.startTime);
        }

        public OffsetDuration relativeTo(DateTime repeatStartTime)
        {
            return new OffsetDuration(this.startTime - repeatStartTime, this.duration);
        }

        /// <summary>
        /// Sweeps sorted intervals, growing the current one. For example, [0,10), [10,15), [12,20)
        /// and [30,35) become [0,20) and [30,35). Empty input gives an empty set.
        /// </summary>
        public static SortedSet<StartTimeDuration> JoinDurations(IEnumerable<StartTimeDuration> unjoinedStartTimeDurations)
        {
            SortedSet<StartTimeDuration> result = new SortedSet<StartTimeDuration>();
            if (unjoinedStartTimeDurations.Any())
            {
                List<StartTimeDuration> offsets = unjoinedStartTimeDurations.ToList();
                offsets.Sort();

                // A copy is grown so that the caller's intervals are not changed.
                StartTimeDuration first = new StartTimeDuration(offsets.First().startTime, offsets.First().duration);
                foreach (StartTimeDuration currentDuration in offsets.Skip(1))
                {
                    // Touching intervals add their duration. Intervals that overlap and reach
                    // further extend the end. An interval inside the current one matches no branch
                    // and is absorbed.
                    if (currentDuration.startTime == first.endTime)
                    {
                        first.duration += currentDuration.duration;
                    } else if (currentDuration.startTime < first.endTime && currentDuration.endTime > first.endTime)
                    {
                        first.duration = currentDuration.endTime - first.startTime;
                    } else if (currentDuration.startTime > first.endTime)
                    {
                        // A gap closes the current interval and starts a new one from a copy.
                        result.Add(first);
                        first = new StartTimeDuration(currentDuration.startTime, currentDuration.duration);
                    }
                }
                result.Add(first);
            }
            return result;
        }

        public override bool Equals(object obj)
        {
            StartTimeDuration other;
            if (obj != null && (other = obj as StartTimeDuration) != null)
            {
                return other.startTime == this.startTime && other.duration == this.duration;
            } else
            {
                return false;
            }
        }

        /// <summary>
        /// Hashing on the start alone still agrees with Equals, since equal intervals share a
        /// start.
        /// </summary>
        public override int GetHashCode()
        {
            return this.startTime.GetHashCode();
        }
    }
}
