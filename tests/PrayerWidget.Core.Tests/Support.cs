using PrayerWidget.Core.Bundles;
using PrayerWidget.Core.Time;

namespace PrayerWidget.Core.Tests;

/// <summary>A clock the test sets.</summary>
public sealed class FixedClock(DateTimeOffset utcNow) : IClock
{
    public DateTimeOffset UtcNow { get; set; } = utcNow;
}

public static class Support
{
    /// <summary>The test's own publisher key pair.</summary>
    public static readonly (string PrivatePem, string PublicPem) Keys = BundleSignature.GenerateKeyPair();

    public static readonly string[] Times = ["05:00", "06:15", "12:10", "15:30", "18:20", "19:35"];

    /// <summary>A clock at the given +05:30 wall time.</summary>
    public static FixedClock ClockAt(string local) => new(DateTimeOffset.Parse(local + "+05:30",
        System.Globalization.CultureInfo.InvariantCulture));

    /// <summary>An unsigned, valid bundle covering <paramref name="days"/> days from <paramref name="from"/>.</summary>
    public static PrayerBundle Bundle(string zoneId, DateOnly from, int days) => new()
    {
        ZoneId = zoneId,
        ValidFrom = from,
        ValidUntil = from.AddDays(days - 1),
        GeneratedAt = new DateTimeOffset(2027, 1, 1, 6, 0, 0, TimeSpan.Zero),
        Source = "test",
        Days = [.. Enumerable.Range(0, days).Select(i => new BundleDay { Date = from.AddDays(i), Times = Times })],
    };

    public static PrayerBundle Signed(PrayerBundle bundle) => BundleSignature.Sign(bundle, Keys.PrivatePem);
}
