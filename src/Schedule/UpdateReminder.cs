using PrayerWidget.Core.Data;
using PrayerWidget.Core.Time;

namespace PrayerWidget.Core.Schedule;

/// <summary>
/// Decides whether to show the data-expiry reminder: only when the data state is
/// Warning or Expired, and at most once per zone-local day.
/// </summary>
/// <remarks>
/// Records the day it fires in the settings store synchronously.
/// </remarks>
public sealed class UpdateReminder(PrayerRepository repository, IClock clock)
{
    private const string LastShownKey = "last_expiry_reminder_date";

    public bool ShouldRemind(DataState state)
    {
        if (state is not (DataState.Warning or DataState.Expired))
            return false;

        // Invariant culture keeps the stored key format stable across user locales so the equality
        // check below keeps matching.
        var today = PrayerZone.Today(clock).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

        if (repository.GetSetting(LastShownKey) == today)
            return false;

        // The day is recorded before returning true, so a second call on the same day returns
        // false even if the reminder never displayed.
        repository.SetSetting(LastShownKey, today);
        return true;
    }
}
