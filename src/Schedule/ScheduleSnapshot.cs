using PrayerWidget.Core.Model;

namespace PrayerWidget.Core.Schedule;

/// <summary>
/// Everything a UI needs to describe the next prayer: <paramref name="NextPrayer"/>
/// is due at <paramref name="NextPrayerAt"/>; if that instant falls on
/// <paramref name="NextPrayerDate"/> rather than <paramref name="Date"/> the
/// prayer is tomorrow's and the schedule crossed midnight.
/// </summary>
/// <param name="Date">The day the snapshot was resolved against.</param>
/// <param name="Today">That day's times — lets the UI show today's prayers as done.</param>
/// <param name="NextPrayer">The next prayer in the day's timeline.</param>
/// <param name="NextPrayerDate">The date the next prayer falls on.</param>
/// <param name="NextPrayerAt">Absolute instant of the next prayer.</param>
/// <param name="TimeUntilNext">NextPrayerAt minus now.</param>
/// <param name="CurrentPrayer">
/// The latest prayer whose time has been reached; <see langword="null"/> before
/// the day's Fajr, Isha once past Isha.
/// </param>
public sealed record ScheduleSnapshot(
    DateOnly Date,
    PrayerDay Today,
    Prayer NextPrayer,
    DateOnly NextPrayerDate,
    DateTimeOffset NextPrayerAt,
    TimeSpan TimeUntilNext,
    Prayer? CurrentPrayer)
{
    /// <summary>
    /// Compares dates, not instants, so a snapshot resolved late in the day reports tomorrow only
    /// when the next prayer actually rolled over, never because of a time offset.
    /// </summary>
    public bool NextIsTomorrow => NextPrayerDate != Date;
}
