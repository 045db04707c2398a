namespace PrayerWidget.Core.Schedule;

/// <summary>How far the stored data still reaches, as <see cref="DataStateEvaluator"/> sets it.</summary>
public enum DataState
{
    /// <summary>Nothing is installed for the zone.</summary>
    NoData,
    /// <summary>More than the sync window of days remain.</summary>
    Fresh,
    /// <summary>Within the sync window: newer data is looked for.</summary>
    UpdateAvailable,
    /// <summary>14 days or fewer remain.</summary>
    Warning,
    /// <summary>The last covered day has passed.</summary>
    Expired,
}
