using PrayerWidget.Core.Model;

namespace PrayerWidget.Core.Adhan;

/// <summary>
/// One scheduled prayer-moment cue.
/// </summary>
public sealed record AdhanCue(Prayer Prayer, DateOnly Date)
{
    /// <summary>
    /// True for the prayer that uses the Fajr audio profile.
    /// </summary>
    public bool IsFajr => Prayer == Prayer.Fajr;
}
