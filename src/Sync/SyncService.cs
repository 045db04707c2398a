/*
 * Keeps one zone's prayer data current with at most one manifest request and one bundle download
 * per attempt. SyncAsync first checks, without any network use, whether the installed data is
 * close enough to its end and whether today's attempt budget is left. It then compares the
 * manifest's entry for the zone with the installed end date. Only later published data is
 * downloaded and handed to BundleInstaller. The attempt counter and the last attempt and success
 * timestamps are kept as string settings in the same repository that holds the prayer data.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using PrayerWidget.Core.Bundles;
using PrayerWidget.Core.Data;
using PrayerWidget.Core.Schedule;
using PrayerWidget.Core.Time;

namespace PrayerWidget.Core.Sync;

/// <summary>
/// One trip to the manifest and, when needed, one bundle. Only the bundle the manifest
/// points at for the zone is fetched and installed.
/// </summary>
public sealed class SyncService
{
    /// <summary>Attempt-budgeted: at most this many sync attempts per calendar day.</summary>
    public const int DailyAttemptBudget = 3;

    private const string LastAttemptKey = "last_sync_attempt";
    private const string LastSuccessKey = "last_sync_success";
    /// <summary>
    /// Together these two keys form a per-day counter: the count only applies while the stored date
    /// equals today.
    /// </summary>
    private const string AttemptDateKey = "sync_attempt_date";
    private const string AttemptCountKey = "sync_attempt_count";

    private readonly PrayerRepository _repository;
    private readonly IBundleFetcher _fetcher;
    private readonly IClock _clock;
    private readonly string _zoneId;
    /// <summary>
    /// Passed to BundleInstaller on every install so that each downloaded bundle is checked against
    /// this key.
    /// </summary>
    private readonly string _publicKeyPem;

    public SyncService(PrayerRepository repository, IBundleFetcher fetcher, IClock clock,
                       string zoneId, string publicKeyPem)
    {
        _repository = repository;
        _fetcher = fetcher;
        _clock = clock;
        _zoneId = zoneId;
        _publicKeyPem = publicKeyPem;
    }

    public SyncService(PrayerRepository repository, IBundleFetcher fetcher, IClock clock, string zoneId)
        : this(repository, fetcher, clock, zoneId, SigningKeys.PublicKeyPem) { }

    public async Task<SyncResult> SyncAsync(bool force = false, CancellationToken cancellationToken = default)
    {
        // Taken at UTC+05:30, so the daily budget resets at midnight in that zone, not at UTC
        // midnight.
        var today = PrayerZone.Today(_clock);
        var status = DataStateEvaluator.Evaluate(_repository.GetDataValidUntil(_zoneId), today);

        // A device with comfortable data sends nothing at all.
        if (!force && !status.ShouldAttemptSync)
            return new SyncResult(SyncOutcome.NotDue,
                $"{status.DaysRemaining} days of data remain; window opens at {DataStateEvaluator.SyncWindowDays}");

        // Force skips both the due check and the budget, yet still records an attempt, so forced
        // runs can push the count past 3.
        if (!force && AttemptsToday(today) >= DailyAttemptBudget)
            return new SyncResult(SyncOutcome.BudgetSpent);

        // Recorded before any request, so failed or cancelled requests still use up budget.
        RecordAttempt(today);

        BundleManifest manifest;
        try { manifest = await _fetcher.GetManifestAsync(cancellationToken).ConfigureAwait(false); }
        catch (OperationCanceledException) { throw; }
        catch (Exception e) { return new SyncResult(SyncOutcome.Unreachable, e.Message); }

        // A missing zone is reported as Rejected even though no bundle was downloaded.
        if (!manifest.Zones.TryGetValue(_zoneId, out var entry))
            return new SyncResult(SyncOutcome.Rejected, $"manifest lists no data for zone '{_zoneId}'");

        var installed = _repository.GetDataValidUntil(_zoneId);
        // No installed data always leads to a download. A published end date equal to the
        // installed one does not.
        if (installed is not null && entry.ValidUntil <= installed.Value)
        {
            // Reaching the manifest counts as a success even when nothing is installed.
            RecordSuccess();
            return new SyncResult(SyncOutcome.UpToDate,
                $"published data ends {entry.ValidUntil:yyyy-MM-dd}, ours ends {installed:yyyy-MM-dd}");
        }

        PrayerBundle bundle;
        try { bundle = await _fetcher.GetBundleAsync(entry.Url, cancellationToken).ConfigureAwait(false); }
        catch (OperationCanceledException) { throw; }
        catch (Exception e) { return new SyncResult(SyncOutcome.Unreachable, e.Message); }

        var result = new BundleInstaller(_repository, _clock, _publicKeyPem).Install(bundle, _zoneId);
        if (!result.Succeeded)
            // The repository is untouched — the previous bundle keeps serving.
            return new SyncResult(SyncOutcome.Rejected, $"{result.Outcome}: {result.Reason}");

        RecordSuccess();
        return new SyncResult(SyncOutcome.Updated, $"data now valid to {bundle.ValidUntil:yyyy-MM-dd}");
    }

    /// <summary>For the diagnostics screen: when did a sync last reach data?</summary>
    public DateTimeOffset? LastSuccess => ParseTimestamp(LastSuccessKey);
    public DateTimeOffset? LastAttempt => ParseTimestamp(LastAttemptKey);

    private int AttemptsToday(DateOnly today)
    {
        // A stored date from any earlier day means today's count starts at 0.
        if (_repository.GetSetting(AttemptDateKey) != today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))
            return 0;
        // A missing or unparsable count is treated as 0.
        return int.TryParse(_repository.GetSetting(AttemptCountKey), out var n) ? n : 0;
    }

    private void RecordAttempt(DateOnly today)
    {
        // If today's stored count is "2", it becomes 3. The next call without force then hits the
        // budget.
        var count = AttemptsToday(today) + 1;
        _repository.SetSetting(AttemptDateKey, today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        _repository.SetSetting(AttemptCountKey, count.ToString(CultureInfo.InvariantCulture));
        _repository.SetSetting(LastAttemptKey, _clock.UtcNow.ToString("O", CultureInfo.InvariantCulture));
    }

    private void RecordSuccess() =>
        _repository.SetSetting(LastSuccessKey, _clock.UtcNow.ToString("O", CultureInfo.InvariantCulture));

    /// <summary>
    /// A missing or unparsable value yields null. RoundtripKind keeps the offset written by the "O"
    /// format.
    /// </summary>
    private DateTimeOffset? ParseTimestamp(string key) =>
        DateTimeOffset.TryParse(_repository.GetSetting(key), CultureInfo.InvariantCulture,
                                DateTimeStyles.RoundtripKind, out var t) ? t : null;
}
