/*
 * Gathers readable error messages for the whole bundle instead of stopping at the first one. It
 * stops early only for a schema newer than 1, a reversed date range, or the error cap. Per-day
 * checks cover date order, range, time count, HH:mm format and ordering within each day.
 */
using PrayerWidget.Core.Model;
using PrayerWidget.Core.Time;

namespace PrayerWidget.Core.Bundles;

public sealed record ValidationResult(bool IsValid, IReadOnlyList<string> Errors)
{
    public static readonly ValidationResult Valid = new(true, []);

    public static ValidationResult Invalid(IReadOnlyList<string> errors) => new(false, errors);

    public string ErrorSummary => string.Join("; ", Errors);
}

/// <summary>
/// Structural checks on a bundle. These run before installation, after
/// signature verification. They catch a well-signed but wrong file — a bundle
/// with a gap, or with out-of-order times.
/// </summary>
public static class BundleValidator
{
    /// <summary>
    /// The cap is checked only at the start of each day, so one day can push the list past 20. For
    /// example, 19 errors plus a day with 6 bad times gives 25, and the suppression note is added
    /// at the next day.
    /// </summary>
    private const int MaxErrors = 20;

    public static ValidationResult Validate(PrayerBundle bundle)
    {
        ArgumentNullException.ThrowIfNull(bundle);

        var errors = new List<string>();

        if (bundle.SchemaVersion > 1)
        {
            // Short-circuit: every other check would be evaluated against a
            // format we don't understand and produce noise on top of the one
            // real answer, "update the widget".
            errors.Add($"schema_version {bundle.SchemaVersion} is newer than supported (1)");
            return ValidationResult.Invalid(errors);
        }

        if (bundle.SchemaVersion < 1)
            errors.Add($"schema_version {bundle.SchemaVersion} is not valid");

        if (string.IsNullOrWhiteSpace(bundle.ZoneId))
            errors.Add("zone_id is empty");

        // Stops here because a reversed range makes ExpectedDayCount zero or negative. For
        // example, 2027-04-10..2027-04-09 gives 0, so every day would also be reported as out of
        // range.
        if (bundle.ValidUntil < bundle.ValidFrom)
        {
            errors.Add($"valid_until {bundle.ValidUntil:yyyy-MM-dd} is before valid_from {bundle.ValidFrom:yyyy-MM-dd}");
            return ValidationResult.Invalid(errors);
        }

        // Year sanity check.
        if (bundle.ValidFrom.Year is < 2000 or > 2200)
            errors.Add($"valid_from {bundle.ValidFrom:yyyy-MM-dd} is implausible");

        if (bundle.Days.Count != bundle.ExpectedDayCount)
            errors.Add($"expected {bundle.ExpectedDayCount} days for {bundle.ValidFrom:yyyy-MM-dd}..{bundle.ValidUntil:yyyy-MM-dd}, found {bundle.Days.Count}");

        var expectedDate = bundle.ValidFrom;
        for (var i = 0; i < bundle.Days.Count; i++)
        {
            if (errors.Count >= MaxErrors)
            {
                errors.Add("... further errors suppressed");
                break;
            }

            var day = bundle.Days[i];
            var label = $"day {i} ({day.Date:yyyy-MM-dd})";

            // Resynchronising to the actual date makes one gap cost one error. With days 1, 2, 4,
            // 5, index 2 expects 3, finds 4 and reports it, then expects 5, which matches.
            if (day.Date != expectedDate)
            {
                errors.Add($"{label}: expected {expectedDate:yyyy-MM-dd} (days must be sorted and gapless)");
                expectedDate = day.Date;
            }
            expectedDate = expectedDate.AddDays(1);

            if (day.Date < bundle.ValidFrom || day.Date > bundle.ValidUntil)
                errors.Add($"{label}: date is outside the bundle's validity range");

            if (day.Times.Count != Prayers.Count)
            {
                errors.Add($"{label}: expected {Prayers.Count} times, found {day.Times.Count}");
                continue; // can't index times if the array is the wrong shape
            }

            var parsed = new TimeOnly[Prayers.Count];
            var allParsed = true;
            for (var p = 0; p < Prayers.Count; p++)
            {
                // "HH:mm" requires a two-digit 24-hour hour, so "5:30" and "5:30 PM" are both
                // rejected.
                if (!TimeOnly.TryParseExact(day.Times[p], "HH:mm",
                        System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.None, out parsed[p]))
                {
                    errors.Add($"{label}: {Prayers.DisplayName((Prayer)p)} '{day.Times[p]}' is not HH:mm");
                    allParsed = false;
                }
            }

            if (!allParsed) continue;

            // Times within a day must be strictly increasing.
            for (var p = 1; p < Prayers.Count; p++)
            {
                // Equal neighbouring times fail as well. Only adjacent pairs are compared, so one
                // misplaced time produces one or two errors.
                if (parsed[p] <= parsed[p - 1])
                    errors.Add($"{label}: {Prayers.DisplayName((Prayer)p)} {parsed[p]:HH\\:mm} is not after {Prayers.DisplayName((Prayer)(p - 1))} {parsed[p - 1]:HH\\:mm}");
            }
        }

        return errors.Count == 0 ? ValidationResult.Valid : ValidationResult.Invalid(errors);
    }
}
