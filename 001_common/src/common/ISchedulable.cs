/*
 * Gives any type that exposes a Schedule the isActiveAt and timeRemaining queries as extension
 * methods, passing the time unchanged to that schedule.
 */
using System;

namespace RentaLia.Server.Schedules
{
    public static class ISchedulableExtensions
    {
        public static bool isActiveAt(this ISchedulable schedulable, DateTime time)
        {
            return schedulable.schedule.isActiveAt(time);
        }

        public static TimeSpan timeRemaining(this ISchedulable schedulable, DateTime time)
        {
            return schedulable.schedule.timeRemaining(time);
        }
    }

    public interface ISchedulable
    {
        Schedule schedule { get; }
    }
}
