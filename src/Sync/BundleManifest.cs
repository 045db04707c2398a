using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace PrayerWidget.Core.Sync;

/// <summary>
/// The published index at /prayer-times/v1/manifest.json. It lists, per zone, the newest
/// bundle, so a device never has to probe dates one by one to discover what is out there.
/// </summary>
public sealed record BundleManifest
{
    /// <summary>
    /// Defaults to 1 when the field is absent from the JSON.
    /// </summary>
    [JsonPropertyName("schema_version")]
    public int SchemaVersion { get; init; } = 1;

    /// <summary>
    /// Keyed by zone id; lookups use the dictionary's own comparer, so case is not ignored here.
    /// </summary>
    [JsonPropertyName("zones")]
    public required IReadOnlyDictionary<string, ManifestEntry> Zones { get; init; }
}

public sealed record ManifestEntry
{
    /// <summary>
    /// Compared against the installed valid-until date; an entry is fetched only when it is
    /// strictly later.
    /// </summary>
    [JsonPropertyName("valid_until")]
    public required DateOnly ValidUntil { get; init; }

    /// <summary>URL of the bundle file.</summary>
    [JsonPropertyName("url")]
    public required string Url { get; init; }
}
