using PrayerWidget.Core.Data;
using PrayerWidget.Core.Time;

namespace PrayerWidget.Core.Schedule;

/// Converts the stored data's valid-until date into the state the UI acts on.
public static class DataStateEvaluator
{
    // Days left at or below which newer data is looked for.
    public const int SyncWindowDays = 60;

    // Days left at or below which the data is flagged as running out.
    public const int WarningDays = 14;

    public static DataStatus Evaluate(DateOnly? validUntil, DateOnly today)
    {
        if (validUntil is null)
        {
            return new DataStatus(DataState.NoData, null, 0);
        }

        // Counts whole days, so validUntil equal to today gives 0 and is still Warning, not
        // Expired.
        var daysRemaining = validUntil.Value.DayNumber - today.DayNumber;
        // Arms are tested in order: 10 days is Warning, 45 is UpdateAvailable, 61 is Fresh, -1 is
        // Expired.
        var state = daysRemaining switch
        {
            < 0 => DataState.Expired,
            <= WarningDays => DataState.Warning,
            <= SyncWindowDays => DataState.UpdateAvailable,
            _ => DataState.Fresh
        };
        return new DataStatus(state, validUntil, daysRemaining);
    }

    public static DataStatus Evaluate(PrayerRepository repository, IClock clock, string zoneId)
        => Evaluate(repository.GetDataValidUntil(zoneId), PrayerZone.Today(clock));
}

public sealed record DataStatus(DataState State, DateOnly? ValidUntil, int DaysRemaining)
{
    /// Anything short of fresh is worth another sync attempt, including NoData.
    public bool ShouldAttemptSync => State != DataState.Fresh;
}
