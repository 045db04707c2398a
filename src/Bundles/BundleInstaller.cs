/*
 * Checks a bundle in a fixed order (signature, then the optional zone match, then structural
 * validation) and returns a rejection result at the first stage that fails instead of throwing.
 * Only when all three pass are the HH:mm strings parsed into PrayerDay values. Those days and a
 * BundleRecord are then written inside one repository transaction that is committed at the end.
 */
using Microsoft.Data.Sqlite;
using PrayerWidget.Core.Data;
using PrayerWidget.Core.Model;
using PrayerWidget.Core.Time;

namespace PrayerWidget.Core.Bundles;

/// <summary>
/// Verifies, validates, and installs a <see cref="PrayerBundle"/> atomically.
/// </summary>
public sealed class BundleInstaller
{
    public BundleInstaller(PrayerRepository repository, IClock clock, string publicKeyPem)
    {
        _repository = repository;
        _clock = clock;
        _publicKeyPem = publicKeyPem;
    }

    /// <summary>
    /// Uses the public key pinned in SigningKeys; the three-argument overload lets a caller verify
    /// against a different key.
    /// </summary>
    public BundleInstaller(PrayerRepository repository, IClock clock)
        : this(repository, clock, SigningKeys.PublicKeyPem) { }

    private readonly PrayerRepository _repository;
    private readonly IClock _clock;
    private readonly string _publicKeyPem;

    public InstallResult Install(PrayerBundle bundle, string? expectedZoneId = null)
    {
        ArgumentNullException.ThrowIfNull(bundle);

        // Signature first: an unsigned/forged file never gets to influence
        // anything else.
        if (!BundleSignature.Verify(bundle, _publicKeyPem))
            return new InstallResult(InstallOutcome.RejectedSignature,
                "signature did not verify");

        // A null expectedZoneId skips this check, and the comparison ignores case, so "ABC"
        // matches "abc".
        if (expectedZoneId is not null &&
            !string.Equals(bundle.ZoneId, expectedZoneId, StringComparison.OrdinalIgnoreCase))
            return new InstallResult(InstallOutcome.RejectedZoneMismatch,
                $"bundle is for zone '{bundle.ZoneId}', expected '{expectedZoneId}'");

        var validation = BundleValidator.Validate(bundle);
        if (!validation.IsValid)
            return new InstallResult(InstallOutcome.RejectedValidation, validation.ErrorSummary);

        // ParseExact cannot fail here, because the validator has already confirmed that every day
        // has Prayers.Count times and each one parses as HH:mm.
        var days = bundle.Days.Select(day =>
        {
            var times = day.Times.Select(t => TimeOnly.ParseExact(t, "HH:mm",
                System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return new PrayerDay(day.Date, times);
        }).ToArray();

        // Commit is reached only if both writes succeed; if either throws, the transaction is
        // disposed uncommitted, so the days and the bundle record are not stored separately.
        using var transaction = _repository.BeginTransaction();
        _repository.UpsertDays(bundle.ZoneId, days, transaction);
        // InstalledAt comes from the injected clock, while BundleGeneratedAt keeps the bundle's
        // own timestamp.
        _repository.RecordBundle(new BundleRecord(
            ZoneId: bundle.ZoneId,
            ValidFrom: bundle.ValidFrom,
            ValidUntil: bundle.ValidUntil,
            BundleGeneratedAt: bundle.GeneratedAt,
            InstalledAt: _clock.UtcNow,
            SchemaVersion: bundle.SchemaVersion,
            Source: bundle.Source), transaction);
        transaction.Commit();

        return new InstallResult(InstallOutcome.Installed, null);
    }
}
