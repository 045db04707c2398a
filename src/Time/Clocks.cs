using System;

namespace PrayerWidget.Core.Time;

/// <summary>The real system clock.</summary>
public sealed class SystemClock : IClock
{
    public static readonly SystemClock Instance = new();
    public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
}

/// <summary>Where "now" lies in Sri Lanka: a fixed UTC+05:30, no DST.</summary>
public static class PrayerZone
{
    /// <summary>+05:30, always. No IANA zone is needed.</summary>
    public static readonly TimeSpan Offset = new TimeSpan(5, 30, 0);

    public static DateTimeOffset Now(IClock clock)
    {
        if (clock is null)
            throw new ArgumentNullException(nameof(clock));
        // ToOffset keeps the same instant and only changes the offset, so 18:45 UTC reads as 00:15
        // the next day here.
        return clock.UtcNow.ToOffset(Offset);
    }

    /// <summary>
    /// The date is taken after shifting to +05:30, so between 18:30 and 24:00 UTC "today" is
    /// already the next calendar day.
    /// </summary>
    public static DateOnly Today(IClock clock) => DateOnly.FromDateTime(Now(clock).DateTime);

    /// <summary>A prayer-zone instant for this date and time — how the bundle's HH:MM
    /// strings become timestamps.</summary>
    public static DateTimeOffset At(DateOnly date, TimeOnly time) =>
        new DateTimeOffset(date.Year, date.Month, date.Day, time.Hour, time.Minute, 0, Offset);
}
