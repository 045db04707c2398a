using PrayerWidget.Core.Model;

namespace PrayerWidget.Core.Schedule;

/// <summary>
/// Tahajjud — a time a fixed number of minutes before Fajr.
/// </summary>
public static class TahajjudCalculator
{
    public const int DefaultGapMinutes = 30;

    /// <summary>
    /// fajr − <paramref name="gapMinutes"/>, clamped to the day start so a
    /// pre-dawn Fajr lands at 00:00 rather than wrapping past 23:59.
    /// </summary>
    public static TimeOnly BeforeFajr(TimeOnly fajr, int gapMinutes)
    {
        // Seconds are dropped; a Fajr of 05:12:45 counts as 312 minutes.
        var fajrMinutes = fajr.Hour * 60 + fajr.Minute;
        // Negative gaps become 0 and gaps longer than the minutes since midnight stop at 00:00,
        // e.g. Fajr 00:20 with gap 30 yields 00:00.
        var minutes = Math.Clamp(gapMinutes, 0, fajrMinutes);
        var value = fajrMinutes - minutes;
        return new TimeOnly(value / 60, value % 60);
    }
}
