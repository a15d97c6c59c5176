/*
 * Holds one schedule's repeat period and event duration as separate day, hour and minute parts,
 * loaded from the schedules table or from JSON. Init turns these into a single repeating
 * reservation starting at a given time and wraps it in a Schedule. Every query method then asks
 * that Schedule about the current player date. Init must run before any query, because schedule_
 * stays null until then.
 */
using System;
using RentaLia.Server.Schedules;
using Database;
using Newtonsoft.Json;
namespace DalleNia.Shared
{
[Table("schedules")]
public class ScheduleInstance
{
    /// <summary>
    /// Built only by Init; editing or cloning the fields does not rebuild it.
    /// </summary>
    private Schedule schedule_ = null;

    public ScheduleInstance () { }

    public ScheduleInstance (uint repeatDays, uint repeatHours, uint repeatMinutes, uint maxRepeats, uint durationDays, uint durationHours, uint durationMinutes, string note)
    {
        repeatPeriodDays = repeatDays;
        repeatPeriodHours = repeatHours;
        repeatPeriodMinutes = repeatMinutes;
        this.maxRepeats = maxRepeats;
        durationPeriodDays = durationDays;
        durationPeriodHours = durationHours;
        durationPeriodMinutes = durationMinutes;
        this.note = note;
    }

    [JsonProperty("id")] [Column("id", PrimaryKey = true)]
    public int id { get; protected set; }

    [Column("repeatPeriodDays")] [JsonProperty("repeatPeriodDays")]
    public uint repeatPeriodDays { get; protected set; }

    [Column("repeatPeriodHours")] [JsonProperty("repeatPeriodHours")]
    public uint repeatPeriodHours { get; protected set; }

    [Column("repeatPeriodMinutes")] [JsonProperty("repeatPeriodMinutes")]
    public uint repeatPeriodMinutes { get; protected set; }

    [Column("maxRepeats")] [JsonProperty("maxRepeats")]
    public uint maxRepeats { get; protected set; }

    [Column("durationPeriodDays")] [JsonProperty("durationPeriodDays")]
    public uint durationPeriodDays { get; protected set; }

    [Column("durationPeriodHours")] [JsonProperty("durationPeriodHours")]
    public uint durationPeriodHours { get; protected set; }

    [Column("durationPeriodMinutes")] [JsonProperty("durationPeriodMinutes")]
    public uint durationPeriodMinutes { get; protected set; }

    [Column("note")] [JsonProperty("note")]
    public string note { get; protected set; }

    /// <summary>
    /// Overwrites the same fields as the constructor but leaves schedule_ as it was, so queries
    /// keep using the old timing until Init runs again.
    /// </summary>
    public void editScheduleInstance (uint repeatDays, uint repeatHours, uint repeatMinutes, uint maxRepeats, uint durationDays, uint durationHours, uint durationMinutes, string note)
    {
        repeatPeriodDays = repeatDays;
        repeatPeriodHours = repeatHours;
        repeatPeriodMinutes = repeatMinutes;
        this.maxRepeats = maxRepeats;
        durationPeriodDays = durationDays;
        durationPeriodHours = durationHours;
        durationPeriodMinutes = durationMinutes;
        this.note = note;
    }

    /// <summary>
    /// Example: a repeat of 7 d 0 h 0 min with a duration of 2 d 0 h 0 min gives a reservation at
    /// startTime that repeats every 7 days, up to maxRepeats times, and is active for 2 days each
    /// time. A duration longer than the period is cut to the period, so a 9 d duration with a 7 d
    /// period yields 7-day windows that don't overlap.
    /// </summary>
    public void Init (DateTime startTime)
    {
        TimeSpan reservationRepeatPeriod =
            TimeSpan.FromDays(repeatPeriodDays).Add(TimeSpan.FromHours(repeatPeriodHours)).Add(TimeSpan.FromMinutes(repeatPeriodMinutes));

        TimeSpan eventDuration =
            TimeSpan.FromDays(durationPeriodDays).Add(TimeSpan.FromHours(durationPeriodHours)).Add(TimeSpan.FromMinutes(durationPeriodMinutes));

        var scheduleReservation = new Reservation(startTime, reservationRepeatPeriod, maxRepeats, new[] { new OffsetDuration(TimeSpan.Zero, eventDuration <= reservationRepeatPeriod ? eventDuration : reservationRepeatPeriod) } );

        schedule_ = new Schedule(new[] { scheduleReservation });
    }

    /// <summary>
    /// Copies only the timing fields; id, note and schedule_ stay untouched, so Init is still
    /// needed afterwards.
    /// </summary>
    public void Clone (ScheduleInstance scheduleInstance)
    {
        repeatPeriodDays = scheduleInstance.repeatPeriodDays;
        repeatPeriodHours = scheduleInstance.repeatPeriodHours;
        repeatPeriodMinutes = scheduleInstance.repeatPeriodMinutes;
        maxRepeats = scheduleInstance.maxRepeats;
        durationPeriodDays = scheduleInstance.durationPeriodDays;
        durationPeriodHours = scheduleInstance.durationPeriodHours;
        durationPeriodMinutes = scheduleInstance.durationPeriodMinutes;
    }

    /// <summary>
    /// Drops the time of day, so every query is evaluated at midnight of the player's current date:
    /// at 15:30 the check runs at 00:00.
    /// </summary>
    private DateTime getCurrentTime ()
    {
        return PlayerTime.Now.Date;
    }

    public bool isActive ()
    {
        return schedule_.isActiveAt(getCurrentTime());
    }

    public DateTime getNextStartTime ()
    {
        return schedule_.nextStartTime(getCurrentTime());
    }
    public DateTime getPreviousStartTime ()
    {
        return schedule_.previousStartTime(getCurrentTime());
    }

    public TimeSpan timeUntilNextStartTime ()
    {
        return getNextStartTime() - getCurrentTime();
    }

    /// <summary>
    /// Adds the stored duration fields to the current or next start without the clipping Init
    /// applies. Example: a start of today 00:00 with a duration of 1 d 6 h gives tomorrow 06:00.
    /// </summary>
    public DateTime getEndTime ()
    {
        var currentOrNextStartTime = schedule_.currentOrNextStartTime(getCurrentTime());

        currentOrNextStartTime = currentOrNextStartTime.AddDays(durationPeriodDays);
        currentOrNextStartTime = currentOrNextStartTime.AddHours(durationPeriodHours);
        currentOrNextStartTime = currentOrNextStartTime.AddMinutes(durationPeriodMinutes);

        return currentOrNextStartTime;
    }

    /// <summary>
    /// Takes the same end time and subtracts today's midnight; if the next start is still ahead,
    /// the result includes the wait until it.
    /// </summary>
    public TimeSpan timeRemaining ()
    {
        var currentOrNextStartTime = schedule_.currentOrNextStartTime(getCurrentTime());

        currentOrNextStartTime = currentOrNextStartTime.AddDays(durationPeriodDays);
        currentOrNextStartTime = currentOrNextStartTime.AddHours(durationPeriodHours);
        currentOrNextStartTime = currentOrNextStartTime.AddMinutes(durationPeriodMinutes);

        return currentOrNextStartTime.Subtract(getCurrentTime());
    }
}
}
