/*
 * Describes a repeating booking: a start time, a repeat period, a cap on repeats, and a sorted set
 * of joined offset/duration pieces applied within every repeat. Most queries first find the repeat
 * that contains a time, which is the floor of elapsed periods clamped to 0..maxRepeats, and then
 * apply the pieces to that repeat's start. lastRepeatStartTime bounds forward searches. The string
 * constructor and ToString use the same semicolon-separated format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using uint64 = System.UInt64;

namespace RentaLia.Server.Schedules
{
    public class Reservation
    {
        public DateTime reservationStartTime { get; private set; }
        public TimeSpan repeatPeriod { get; private set; }
        /// <summary>
        /// Counts repeats after the first, so 0 gives a single period and 3 gives four periods,
        /// starting at start, +1, +2 and +3 periods.
        /// </summary>
        public uint maxRepeats { get; private set; }

        /// <summary>
        /// Kept joined and sorted by offset, so Min and Max are the first and last pieces of a
        /// period.
        /// </summary>
        public SortedSet<OffsetDuration> startTimes { get; private set; } = new SortedSet<OffsetDuration>();

        /// <summary>
        /// Expects "S;minutes;repeats;offset|duration;…", with S as epoch milliseconds and the
        /// offsets and durations in milliseconds. For example, "S;60;3;0|1800000;2400000|600000"
        /// has pieces at 0–30 min and 40–50 min in each hour, over four hours.
        /// </summary>
        public Reservation(string specification)
        {
            string[] parts = specification.Split(';');

            if (parts.Length < 4)
            {
                throw new ArgumentException("Reservation specification does not have enough parts! " + specification);
            }

            long numericReservationStartTime;
            if (!long.TryParse(parts[0], out numericReservationStartTime))
            {
                throw new ArgumentException("Reservation start time must be a whole number! " + parts[0]);
            }
            this.reservationStartTime = numericReservationStartTime.ToEpochMillisecondsDateTime();

            double repeatPeriodInMinutes;
            if (!double.TryParse(parts[1], out repeatPeriodInMinutes))
            {
                throw new ArgumentException("Reservation repeat period must be a number! " + parts[1]);
            }
            this.repeatPeriod = TimeSpan.FromMinutes(repeatPeriodInMinutes);

            uint maxRepeats;
            if (!uint.TryParse(parts[2], out maxRepeats))
            {
                throw new ArgumentException("Reservation max repeats must be a non negative whole number! " + parts[2]);
            }
            this.maxRepeats = maxRepeats;

            // The parsing lambda runs lazily inside JoinDurations, so a malformed piece throws
            // from there, and adjacent or overlapping pieces are merged before storage.
            this.startTimes = OffsetDuration.JoinDurations(parts.Skip(3).Select(offsetSpecification =>
                {
                    string[] innerParts = offsetSpecification.Split('|');

                    long numericOffsetStart;
                    if (!long.TryParse(innerParts[0], out numericOffsetStart))
                    {
                        throw new ArgumentException("Reservation offset start must be a whole number! " + innerParts[0]);
                    }
                    
                    long numericDuration;
                    if (!long.TryParse(innerParts[1], out numericDuration))
                    {
                        throw new ArgumentException("Reservation offset duration must be a whole number! " + innerParts[1]);
                    }

                    return new OffsetDuration(TimeSpan.FromMilliseconds(numericOffsetStart), TimeSpan.FromMilliseconds(numericDuration));
                }));

            // Rejects a last piece that ends after one period, for example a piece 50 min|20 min
            // ending at 70 min with a 60 min period. TimeSpan.MaxValue is skipped, since adding it
            // to the start time would overflow DateTime.
            if (startTimes.Count > 0 && repeatPeriod != TimeSpan.MaxValue && reservationStartTime + repeatPeriod < reservationStartTime + startTimes.Max.endOffset)
            {
                throw new ArgumentException("The repeat period is less than the offset to the last OffsetDuration!");
            }
        }

        /// <summary>
        /// Makes a one-shot reservation: the period is set to the latest piece end, or zero with no
        /// pieces, and maxRepeats is 0.
        /// </summary>
        public Reservation(DateTime startTime, params OffsetDuration[] offsetDurations): this(startTime, 
            offsetDurations.DefaultIfEmpty(new OffsetDuration(TimeSpan.Zero)).Max(x => x.endOffset), 0, offsetDurations)
        {
        }

        public Reservation(DateTime startTime, TimeSpan repeatPeriod, uint maxRepeats, params OffsetDuration[] offsetDurations)
            : this(startTime, repeatPeriod, maxRepeats, (IEnumerable<OffsetDuration>)offsetDurations)
        {
        }

        public Reservation(DateTime startTime, TimeSpan repeatPeriod, uint maxRepeats, IEnumerable<OffsetDuration> offsetDurations)
        {
            this.reservationStartTime = startTime;
            this.repeatPeriod = repeatPeriod;
            this.startTimes = OffsetDuration.JoinDurations(offsetDurations);
            this.maxRepeats = maxRepeats;

            if (startTimes.Any(x => x.duration > repeatPeriod))
            {
                throw new ArgumentException("Offset durations cannot have a duration longer than the repeat period.");
            }

            if (startTimes.Any(x => x.offset > repeatPeriod))
            {
                throw new ArgumentException("Offset durations cannot have an offset longer than the repeat period.");
            }
        }

        /// <summary>
        /// Takes the latest occurrence that starts at or before the time, and counts it as active
        /// for start &lt;= time &lt; end.
        /// </summary>
        public bool isActiveAt(DateTime time)
        {
            StartTimeDuration previousOffsetDuration = previousStartTimeBefore(time);
            return previousOffsetDuration != null && previousOffsetDuration.startTime <= time && previousOffsetDuration.endTime > time;
        }

        public TimeSpan timeRemaining(DateTime time)
        {
            // if not currently active, return 0
            // else if ends when it starts then the remaining time is how much longer until the reservation stops repeating
            // else the remaining time is how much longer until the current portion of the reservation expires

            if (!isActiveAt(time))
            {
                return TimeSpan.Zero;
            }
            // A single piece as long as the period covers the time without a break, so the time
            // left runs to the end of the last repeat rather than the current piece.
            if (startTimes.Count == 1 && repeatPeriod == startTimes.Min.duration)
            {
                var remaining = (lastRepeatStartTime().ClampedAdd(startTimes.Min.duration) - time);
                return remaining.Ticks < 0 ? TimeSpan.Zero : remaining;
            } else
            {
                StartTimeDuration previousOffsetDuration = previousStartTimeBefore(time);
                if (previousOffsetDuration == null || previousOffsetDuration.endTime < time)
                {
                    return TimeSpan.Zero;
                } else
                {
                    return previousOffsetDuration.endTime - time;
                }
            }
        }

        /// <summary>
        /// Begins at the repeat containing the time and keeps each occurrence touching [time,
        /// time+duration], with both ends inclusive. It then steps one period at a time until past
        /// the window or the last repeat. The do-while always checks the first repeat, even for a
        /// zero duration.
        /// </summary>
        public IEnumerable<StartTimeDuration> startTimesFrom(DateTime time, TimeSpan duration)
        {
            List<StartTimeDuration> result = new List<StartTimeDuration>();
            DateTime endTime = time.ClampedAdd(duration);
            DateTime currentStartTime = currentRepeatStartTimeOf(time);
            do
            {
                result.AddRange(startTimes
                    .Select(x => x.apply(currentStartTime))
                    .Where(x => x.endTime >= time && x.startTime <= endTime)
                    );
                currentStartTime = currentStartTime.ClampedAdd(repeatPeriod);
            } while (currentStartTime < endTime && currentStartTime <= lastRepeatStartTime());

            return result;
        }

        /// <summary>
        /// For example, with a 60 min period and maxRepeats 3 the result is start+180 min. The
        /// repeat count is also capped by how many periods fit before DateTime.MaxValue, which is
        /// what keeps Schedule.Always, with uint.MaxValue repeats, in range.
        /// </summary>
        private DateTime lastRepeatStartTime()
        {
            TimeSpan maxRepeatTime = DateTime.MaxValue - reservationStartTime;
            uint amountOfRepeats = Math.Min((uint)(maxRepeatTime.Divide(repeatPeriod)), maxRepeats);
            TimeSpan difference = repeatPeriod.Multiply(amountOfRepeats);
            return reservationStartTime.ClampedAdd(difference);
        }

        public StartTimeDuration nextStartTimeAfter(DateTime time)
        {
            // Null once the time is past the end of the final occurrence of the last repeat.
            if (startTimes.Count == 0 || time > startTimes.Max.apply(lastRepeatStartTime()).endTime)
            {
                return null;
            }

            TimeSpan relativeTime = toRelative(time);
            // If the time lies after the last piece of its repeat, the answer is the first piece
            // of the next repeat. For example, with pieces at 0 and 30 min, a 60 min period and
            // time start+45 min, the result is start+60 min. Otherwise Ceiling picks the first
            // piece whose offset is at or after the time.
            if (relativeTime > startTimes.Max.offset)
            {
                if (currentRepeatStartTimeOf(time) >= lastRepeatStartTime())
                {
                    return null;
                }
                return startTimes.Min.apply(nextRepeatStartTimeOf(time));
            }

            return startTimes.Ceiling((OffsetDuration)relativeTime).apply(currentRepeatStartTimeOf(time));
        }

        public StartTimeDuration previousStartTimeBefore(DateTime time)
        {
            // Null before the first occurrence.
            if (startTimes.Count == 0 || time < startTimes.Min.apply(reservationStartTime).startTime)
            {
                return null;
            }

            TimeSpan relativeTime = toRelative(time);
            // If the time is before the first piece of its repeat, the answer is the last piece of
            // the previous repeat. For example, with pieces at 10 and 40 min and time start+65
            // min, the result is start+40 min. Otherwise Floor takes the last piece starting at or
            // before the time.
            if (relativeTime < startTimes.Min.offset)
            {
                return startTimes.Max.apply(previousRepeatStartTimeOf(time));
            }

            return startTimes.Floor((OffsetDuration)relativeTime).apply(currentRepeatStartTimeOf(time));
        }

        /// <summary>
        /// Past the last repeat the current repeat stays clamped, so this offset can exceed the
        /// period.
        /// </summary>
        private TimeSpan toRelative(DateTime time)
        {
            return time - currentRepeatStartTimeOf(time);
        }

        private DateTime currentRepeatStartTimeOf(DateTime time)
        {
            // For example, with a 60 min period and maxRepeats 3: start+150 min gives 2.5, floor
            // 2, so start+120. Start+500 min is capped at 3, giving start+180. Times before the
            // start give 0, so the start itself.
            double repeatsSinceStart = (time - reservationStartTime).Divide(repeatPeriod);
            return reservationStartTime.ClampedAdd(repeatPeriod.Multiply(Math.Max(0, Math.Min(maxRepeats, Math.Floor(repeatsSinceStart)))));
        }

        private DateTime previousRepeatStartTimeOf(DateTime time)
        {
            return currentRepeatStartTimeOf(time).ClampedSubtract(repeatPeriod);
        }

        private DateTime nextRepeatStartTimeOf(DateTime time)
        {
            return currentRepeatStartTimeOf(time).ClampedAdd(repeatPeriod);
        }

        public override string ToString()
        {
            string result = string.Join(";", startTimes.Select(x =>
            {
                return string.Format("{0}|{1}", x.offset.TotalMilliseconds, x.duration.TotalMilliseconds);
            }));

            // Whole-minute periods and TimeSpan.MaxValue are written as integers. Any other period
            // uses the "R" round-trip format, so double parsing in the constructor gives back the
            // same minutes.
            string repeatPeriodText = (repeatPeriod.Ticks % TimeSpan.TicksPerMinute == 0 || repeatPeriod == TimeSpan.MaxValue)
                ? ((long)repeatPeriod.TotalMinutes).ToString()
                : repeatPeriod.TotalMinutes.ToString("R");

            return string.Format("{0};{1};{2};{3}", reservationStartTime.EpochMilliseconds(), repeatPeriodText, maxRepeats, result);
        }
    }
}
