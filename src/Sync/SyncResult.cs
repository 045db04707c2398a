namespace PrayerWidget.Core.Sync;

/// <summary>What one sync attempt did and, above all, what it cost in network use.</summary>
public enum SyncOutcome
{
    /// <summary>The installed data already runs past the horizon — nothing to do, no request sent.</summary>
    NotDue,
    /// <summary>The daily attempt budget is spent.</summary>
    BudgetSpent,
    /// <summary>The manifest was fetched and its zone was no newer than what is installed — no bundle fetched.</summary>
    UpToDate,
    /// <summary>A newer bundle was downloaded, verified, and installed.</summary>
    Updated,
    /// <summary>The network or the host was unavailable.</summary>
    Unreachable,
    /// <summary>A bundle was downloaded but failed validation — never installed.</summary>
    Rejected,
}

/// <summary>
/// Detail is free text for display and logs, not meant to be parsed.
/// </summary>
public sealed record SyncResult(SyncOutcome Outcome, string? Detail = null)
{
    /// <summary>True when the attempt went out to the network.</summary>
    public bool MadeNetworkCall =>
        Outcome is not (SyncOutcome.NotDue or SyncOutcome.BudgetSpent);
}
