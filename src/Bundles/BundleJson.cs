/*
 * Provides two option sets that differ only in indentation. Both omit null properties, so an
 * unsigned bundle serialises with no signature key at all.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PrayerWidget.Core.Bundles;

/// <summary>Serialisation options for bundle JSON.</summary>
public static class BundleJson
{
    public static readonly JsonSerializerOptions Compact = new()
    {
        WriteIndented = false,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    public static readonly JsonSerializerOptions Readable = new()
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    public static string Serialize(PrayerBundle bundle, bool indented = false) =>
        JsonSerializer.Serialize(bundle, indented ? Readable : Compact);

    /// <summary>
    /// Deserialize always uses Compact, since indentation has no effect on reading. A JSON literal
    /// null becomes an InvalidDataException rather than a null return.
    /// </summary>
    public static PrayerBundle Deserialize(string json) =>
        JsonSerializer.Deserialize<PrayerBundle>(json, Compact)
        ?? throw new InvalidDataException("Bundle JSON deserialised to null.");
}
