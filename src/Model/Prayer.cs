namespace PrayerWidget.Core.Model;

/// <summary>The six times of a day, in day order.</summary>
/// <remarks>
/// <c>Sunrise</c> is in the enum but not in <see cref="Prayers.Daily"/>.
/// </remarks>
public enum Prayer { Fajr, Sunrise, Dhuhr, Asr, Maghrib, Isha }

/// <summary>
/// Indexes into PrayerDay.Times rely on enum values 0–5 matching this order.
/// </summary>
public static class Prayers
{
    public static readonly IReadOnlyList<Prayer> All =
    [
        Prayer.Fajr, Prayer.Sunrise, Prayer.Dhuhr, Prayer.Asr, Prayer.Maghrib, Prayer.Isha,
    ];

    /// <summary>The five daily prayers.</summary>
    public static readonly IReadOnlyList<Prayer> Daily =
    [
        Prayer.Fajr, Prayer.Dhuhr, Prayer.Asr, Prayer.Maghrib, Prayer.Isha,
    ];

    /// <summary>Dhuhr on Friday is Jumu'ah.</summary>
    public static string DisplayName(Prayer prayer, DateOnly date) =>
        prayer == Prayer.Dhuhr && date.DayOfWeek == DayOfWeek.Friday
            ? "Jumu'ah"
            : DisplayName(prayer);

    /// <summary>
    /// Any value outside the six defined members throws rather than falling back to a default name.
    /// </summary>
    public static string DisplayName(Prayer prayer) => prayer switch
    {
        Prayer.Fajr => "Fajr",
        Prayer.Sunrise => "Sunrise",
        Prayer.Dhuhr => "Dhuhr",
        Prayer.Asr => "Asr",
        Prayer.Maghrib => "Maghrib",
        Prayer.Isha => "Isha",
        _ => throw new ArgumentOutOfRangeException(nameof(prayer)),
    };

    /// <summary>
    /// Must equal the number of Prayer members, since PrayerDay indexes Times by the enum's integer
    /// value.
    /// </summary>
    public const int Count = 6;
}

/// <summary>
/// One calendar day cut into the six prayer times, indexed by <see cref="Prayer"/>.
/// </summary>
public sealed record PrayerDay(DateOnly Date, IReadOnlyList<TimeOnly> Times)
{
    /// <summary>
    /// Times must hold at least six entries in enum order; a shorter list throws on access to the
    /// later prayers.
    /// </summary>
    public TimeOnly this[Prayer prayer] => Times[(int)prayer];

    public TimeOnly Fajr => Times[(int)Prayer.Fajr];
    public TimeOnly Sunrise => Times[(int)Prayer.Sunrise];
    public TimeOnly Dhuhr => Times[(int)Prayer.Dhuhr];
    public TimeOnly Asr => Times[(int)Prayer.Asr];
    public TimeOnly Maghrib => Times[(int)Prayer.Maghrib];
    public TimeOnly Isha => Times[(int)Prayer.Isha];
}
