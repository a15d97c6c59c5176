/*
 * Stores a piece of a repeating reservation as an offset from the start of a repeat period plus a
 * duration. apply turns it into an absolute StartTimeDuration. JoinDurations merges pieces by
 * pinning them to one fixed date, joining them as absolute intervals and converting them back to
 * offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RentaLia.Server.Schedules
{
    public class OffsetDuration : IComparable<OffsetDuration>
    {
        public TimeSpan offset { get; private set; }
        public TimeSpan duration { get; private set; }
        public TimeSpan endOffset { get { return offset.ClampedAdd(duration); } }

        /// <summary>
        /// Gives a zero-duration probe, so a bare TimeSpan can be passed to SortedSet Floor and
        /// Ceiling lookups that compare offsets only.
        /// </summary>
        public static implicit operator OffsetDuration(TimeSpan offset)
        {
            return new OffsetDuration(offset);
        }

        public OffsetDuration(TimeSpan offset): this(offset, TimeSpan.Zero) {}
        public OffsetDuration(TimeSpan offset, TimeSpan duration)
        {
            this.offset = offset;
            this.duration = duration;
        }

        public StartTimeDuration apply(DateTime time)
        {
            return new StartTimeDuration(time.ClampedAdd(offset), duration);
        }

        /// <summary>
        /// Only offsets are compared, so a SortedSet&lt;OffsetDuration&gt; keeps one entry per
        /// offset even when the durations differ.
        /// </summary>
        public int CompareTo(OffsetDuration other)
        {
            return this.offset.CompareTo(other.offset);
        }

        public static SortedSet<OffsetDuration> JoinDurations(IEnumerable<OffsetDuration> unjoinedStartTimeDurations)
        {
            // DateTime.MinValue is the anchor, so offset 30 min becomes MinValue+30 min, is
            // merged, and relativeTo(MinValue) maps it back to 30 min.
            DateTime pinDate = DateTime.MinValue;
            SortedSet<StartTimeDuration> s = StartTimeDuration.JoinDurations(unjoinedStartTimeDurations.Select(x => x.apply(pinDate)));
            return new SortedSet<OffsetDuration>(s.Select(x => x.relativeTo(pinDate)));
        }

        public override bool Equals(object obj)
        {
            OffsetDuration other;
            if (obj != null && (other = obj as OffsetDuration) != null)
            {
                return other.offset == this.offset && other.duration == this.duration;
            } else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return new Tuple<TimeSpan, TimeSpan>(offset, duration).GetHashCode();
        }
    }
}
