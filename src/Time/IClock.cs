namespace PrayerWidget.Core.Time;

/// <summary>The source of "now"; tests pass a fixed clock, the widget <see cref="SystemClock"/>.</summary>
public interface IClock
{
    DateTimeOffset UtcNow { get; }
}
