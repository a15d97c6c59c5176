/*
 * Holds a set of repeating reservations and answers whether a moment is covered, how long coverage
 * lasts from it, and which start times are nearest. Every constructor runs the reservations
 * through normalizeReservations. That step finds the time span each reservation covers, splits the
 * spans into non-overlapping regions with makeRangesDisjointAndContiguous and fillGaps, and
 * rebuilds each region as reservations sharing one repeat period. All queries then read that
 * rebuilt list, which ToString also writes out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace RentaLia.Server.Schedules
{
    public class Schedule
    {
        /// <summary>
        /// A single reservation starting at DateTime.MinValue with a one-day period, uint.MaxValue
        /// repeats and a zero-offset, one-day duration.
        /// </summary>
        public static readonly Schedule Always = new Schedule(new Reservation(DateTime.MinValue, TimeSpan.FromDays(1), uint.MaxValue,
            new OffsetDuration(TimeSpan.FromDays(0), TimeSpan.FromDays(1))
        ));

        /// <summary>
        /// With no reservations, isActiveAt is false, timeRemaining is zero, nextStartTime gives
        /// DateTime.MaxValue and previousStartTime gives DateTime.MinValue.
        /// </summary>
        public static readonly Schedule Never = new Schedule(Array.Empty<Reservation>());

        /// <summary>
        /// Fields are mutable because makeRangesDisjointAndContiguous moves the ends of ranges
        /// already in its result in place.
        /// </summary>
        private class Range
        {
            public DateTime start;
            public DateTime end;

            public Range(DateTime s, DateTime e)
            {
                start = s;
                end = e;
            }
        }

        private IEnumerable<Reservation> reservations { get; set; }

        /// <summary>
        /// Each comma-separated part is parsed by Reservation, matching the comma join in ToString.
        /// </summary>
        public Schedule(string specification) : this(specification.Split(',').Select(x => new Reservation(x))) { }

        public Schedule(params Reservation[] reservations) : this((IEnumerable<Reservation>)reservations) { }
        public Schedule(IEnumerable<Reservation> reservations)
        {
            this.reservations = normalizeReservations(reservations);
        }

        public bool isActiveAt(DateTime time) => reservations.Any(x => x.isActiveAt(time));

        /// <summary>
        /// Chains overlapping coverage across reservations. Each pass asks every reservation for
        /// its remaining time at time plus the total so far and adds the largest. The loop stops on
        /// a pass that adds nothing. For example, if A reports 45 minutes left at 10:15 and B
        /// reports 1 hour at 11:00, the total grows to 45 minutes and then to 1h45, and stops there
        /// if nothing remains at 12:00.
        /// </summary>
        public TimeSpan timeRemaining(DateTime time)
        {
            TimeSpan remaining = TimeSpan.Zero;
            if (reservations.Any())
            {
                TimeSpan previousTime;
                do
                {
                    previousTime = remaining;
                    remaining = reservations.Max(x => x.timeRemaining(time + previousTime)) + previousTime;
                } while (remaining > previousTime);
            }

            return remaining;
        }

        /// <summary>
        /// Takes the earliest start any reservation reports after time. Reservations returning null
        /// are skipped, and DateTime.MaxValue means there is none.
        /// </summary>
        public DateTime nextStartTime(DateTime time)
        {
            DateTime result = DateTime.MaxValue;
            foreach (Reservation reservation in reservations)
            {
                StartTimeDuration offsetDuration = reservation.nextStartTimeAfter(time);
                if (offsetDuration != null && offsetDuration.startTime < result)
                {
                    result = offsetDuration.startTime;
                }
            }

            return result;
        }

        /// <summary>
        /// Takes the latest start any reservation reports before time, or DateTime.MinValue if
        /// every reservation returns null.
        /// </summary>
        public DateTime previousStartTime(DateTime time)
        {
            DateTime result = DateTime.MinValue;
            foreach (Reservation reservation in reservations)
            {
                StartTimeDuration offsetDuration = reservation.previousStartTimeBefore(time);
                if (offsetDuration != null && offsetDuration.startTime > result)
                {
                    result = offsetDuration.startTime;
                }
            }

            return result;
        }

        /// <summary>
        /// When nothing covers time, this gives the upcoming start. Otherwise it gives the latest
        /// start before time across all reservations.
        /// </summary>
        public DateTime currentOrNextStartTime(DateTime time)
        {
            if (timeRemaining(time) == TimeSpan.Zero)
            {
                return nextStartTime(time);
            } else
            {
                return previousStartTime(time);
            }
        }

        public IEnumerable<StartTimeDuration> startTimesFrom(DateTime time, TimeSpan duration)
        {
            // Occurrences of all reservations are gathered first and then combined by
            // StartTimeDuration.JoinDurations.
            return StartTimeDuration.JoinDurations(reservations.SelectMany(x => x.startTimesFrom(time, duration)));
        }

        public override string ToString() => string.Join(",", reservations);

        /// <summary>
        /// Decreases the number of re-repetitions by making iteratively resolving start time conflicts and 
        /// replacing long repeats (e.g. "2050-01-01 12:00:00;43200;0;0|720") with multiple smaller ones that cover the same duration 
        /// from a new start time (e.g. "2050-01-02 00:00:00;720;0;0|720")
        /// </summary>
        private static IEnumerable<Reservation> normalizeReservations(IEnumerable<Reservation> reservations)
        {
            List<Reservation> result = new List<Reservation>();
            // The last occurrence is found by asking for the previous start just below
            // DateTime.MaxValue. Reservations with no occurrence are dropped. The range runs from
            // the reservation's start to that last occurrence's end.
            IEnumerable<Range> ranges = reservations.Select(x => new { x.reservationStartTime, last = x.previousStartTimeBefore(DateTime.MaxValue - TimeSpan.FromTicks(1)) })
                .Where(x => x.last != null)
                .Select(x => new Range(x.reservationStartTime, x.last.endTime));
            List<Range> disjointAndContiguousRegions = makeRangesDisjointAndContiguous(ranges);
            foreach (Range region in disjointAndContiguousRegions)
            {
                result.AddRange(createEquivalentReservationForRange(region, reservations));
            }
            return result;
        }

        /// <summary>
        /// Ranges are added in input order. A new range trims the existing ranges that hold its
        /// start or end strictly inside them, and fillGaps then adds its uncovered parts.
        /// </summary>
        private static List<Range> makeRangesDisjointAndContiguous(IEnumerable<Range> regions)
        {
            List<Range> result = new List<Range>();
            if (regions.Any())
            {
                result.Add(regions.First());
                foreach (Range region in regions.Skip(1))
                {
                    Range startIn;
                    Range endIn;

                    startIn = result.Find(x => x.start < region.start && x.end > region.start);
                    endIn = result.Find(x => x.start < region.end && x.end > region.end);

                    if (startIn != null)
                    {
                        // If one range holds the new range entirely, it is split. For [0,10] and a
                        // new [3,5], [0,3] is added here and the endIn branch moves the original
                        // to [5,10]. fillGaps then adds [3,5].
                        if (startIn == endIn)
                        {
                            result.Add(new Range(startIn.start, region.start));
                        }
                        else
                        {
                            startIn.end = region.start;
                        }
                    }
                    if (endIn != null)
                    {
                        endIn.start = region.end;
                    }

                    fillGaps(region, result);
                }
            }
            return result;
        }

        /// <summary>
        /// Adds the parts of range not covered by regions: before the first region, after the last,
        /// and between neighbours. Sorting happens first because earlier calls append out of order.
        /// </summary>
        private static void fillGaps(Range range, List<Range> regions)
        {
            if (regions.Any())
            {
                regions.Sort((a, b) => a.start.CompareTo(b.start));
                // The count is taken before appending, so the loop checks only the neighbours that
                // were present when sorted.
                int count = regions.Count;
                if (range.start < regions.First().start)
                {
                    regions.Add(new Range(range.start, range.end.Min(regions.First().start)));
                }
                if (range.end > regions.Last().end)
                {
                    regions.Add(new Range(range.start.Max(regions.Last().end), range.end));
                }

                for (int i = 1; i < count; i++)
                {
                    Range rA = regions[i];
                    Range rB = regions[i - 1];
                    if (rA.start >= range.start && rB.end < rA.start && rB.end < range.end)
                    {
                        DateTime start = range.start.Max(rB.end);
                        DateTime end = range.end.Min(rA.start);
                        regions.Add(new Range(start, end));
                    }
                }
            }
        }

        private static IEnumerable<Reservation> createEquivalentReservationForRange(Range region, IEnumerable<Reservation> reservations)
        {
            // Keeps reservations whose last occurrence starting before the region's end overlaps
            // the region.
            IEnumerable<Reservation> intersection = reservations.Where(x =>
            {
                var relevantPreviousStartTime = x.previousStartTimeBefore(region.end.ClampedSubtract(TimeSpan.FromTicks(1)));
                if (relevantPreviousStartTime == null)
                {
                    return false;
                }
                return relevantPreviousStartTime.endTime > region.start && relevantPreviousStartTime.startTime < region.end;
            });

            if (!intersection.Any())
            {
                return Enumerable.Empty<Reservation>();
            }

            // The new period is the least common multiple of the kept repeat periods, capped at
            // TimeSpan.MaxValue. For periods of 6h and 4h, lcm goes from 1 to 6h, then to 6h/2h*4h
            // = 12h.
            TimeSpan newRepeatPeriod = TimeSpan.FromTicks((long)BigInteger.Min(intersection.Aggregate(BigInteger.One, (lcm, x) => lcm / BigInteger.GreatestCommonDivisor(lcm, x.repeatPeriod.Ticks) * x.repeatPeriod.Ticks), TimeSpan.MaxValue.Ticks));

            List<Reservation> result = new List<Reservation>();
            DateTime currentEndTime = region.start + newRepeatPeriod;
            foreach (Reservation reservation in intersection)
            {
                DateTime lastStartTime = reservation.previousStartTimeBefore(region.end.ClampedSubtract(TimeSpan.FromTicks(1))).startTime;
                // Lists one new period of occurrences, stopping one tick short so the next
                // period's first start is excluded. Each occurrence becomes a reservation
                // repeating at the new period. For a 4h reservation under a 12h period, starts at
                // 0h, 4h and 8h give three reservations. The repeat count is the truncated number
                // of new periods up to the last original start.
                var newReservations = reservation.startTimesFrom(region.start.Max(reservation.reservationStartTime), newRepeatPeriod - TimeSpan.FromTicks(1))
                    .Where(x => x.startTime >= region.start && x.startTime < region.end)
                    .Select(x => new Reservation(x.startTime, newRepeatPeriod, (uint)((lastStartTime - x.startTime).Divide(newRepeatPeriod)), new OffsetDuration(TimeSpan.Zero, x.duration)));
                result.AddRange(newReservations);
            }

            return result;
        }
    }
}
