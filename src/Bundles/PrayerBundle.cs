using System.Text.Json.Serialization;

namespace PrayerWidget.Core.Bundles;

/// <summary>
/// The exchange format: one zone's timetable for a contiguous date range,
/// signed as a whole.
/// </summary>
public sealed record PrayerBundle
{
    /// <summary>
    /// Defaults to 1 when the JSON omits it.
    /// </summary>
    [JsonPropertyName("schema_version")]
    public int SchemaVersion { get; init; } = 1;

    [JsonPropertyName("zone_id")]
    public required string ZoneId { get; init; }

    /// <summary>First day covered, inclusive.</summary>
    [JsonPropertyName("valid_from")]
    public required DateOnly ValidFrom { get; init; }

    /// <summary>Last day covered, inclusive.</summary>
    [JsonPropertyName("valid_until")]
    public required DateOnly ValidUntil { get; init; }

    /// <summary>ISO 8601 with offset, e.g. "2027-05-01T06:00:00+01:00".</summary>
    [JsonPropertyName("generated_at")]
    public required DateTimeOffset GeneratedAt { get; init; }

    /// <summary>Human-readable provenance.</summary>
    [JsonPropertyName("source")]
    public required string Source { get; init; }

    /// <summary>
    /// These must be contiguous and in ascending date order starting at ValidFrom; BundleValidator
    /// enforces this.
    /// </summary>
    [JsonPropertyName("days")]
    public required IReadOnlyList<BundleDay> Days { get; init; }

    /// <summary>Base64 IEEE-P1363 ECDSA/SHA-256 over the canonical bytes. Null before signing.</summary>
    [JsonPropertyName("signature")]
    public string? Signature { get; init; }

    /// <summary>How many days the range claims to cover — used by validation.</summary>
    [JsonIgnore]
    public int ExpectedDayCount => ValidUntil.DayNumber - ValidFrom.DayNumber + 1;
}

/// <summary>
/// One calendar day: its date plus one HH:mm string per prayer.
/// </summary>
public sealed record BundleDay
{
    /// <summary>ISO date, e.g. "2027-04-11".</summary>
    [JsonPropertyName("d")]
    public required DateOnly Date { get; init; }

    /// <summary>HH:mm per prayer, in prayer order.</summary>
    [JsonPropertyName("t")]
    public required IReadOnlyList<string> Times { get; init; }
}
