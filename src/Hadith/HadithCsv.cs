using System.Globalization;
using System.Text;

namespace PrayerWidget.Core.Hadith;

/// <summary>
/// Parses the bundled hadith collection, a CSV with the header
/// <c>id,text,source</c>.
/// </summary>
public static class HadithCsv
{
    /// <summary>
    /// Every row with three fields becomes an entry; the header is skipped.
    /// </summary>
    public static IReadOnlyList<HadithEntry> Parse(string csv)
    {
        ArgumentNullException.ThrowIfNull(csv);

        var rows = ParseRows(csv);

        if (rows.Count == 0)
            return [];

        // Capacity excludes the header row; blank lines make it an overestimate, which is
        // harmless.
        var entries = new List<HadithEntry>(rows.Count - 1);

        // Row 0 is the header (id,text,source).
        for (var i = 1; i < rows.Count; i++)
        {
            var fields = rows[i];

            // A blank line parses as a single empty field, not a data row.
            if (fields.Count == 1 && fields[0].Length == 0)
                continue;

            // Extra or missing commas outside quotes fail the whole parse, rather than skipping
            // the row.
            if (fields.Count != 3)
                throw new FormatException(
                    $"hadith row {i} has {fields.Count} fields, expected 3: {string.Join('|', fields)}");

            // Ids are not checked for uniqueness; duplicates become separate entries.
            if (!int.TryParse(fields[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var id))
                throw new FormatException($"hadith row {i} has a non-numeric id: '{fields[0]}'");

            // Surrounding whitespace is trimmed.
            var text = fields[1].Trim();
            var source = fields[2].Trim();

            // Checked after trimming, so a whitespace-only field counts as empty.
            if (text.Length == 0)
                throw new FormatException($"hadith row {i} (id {id}) has empty text");

            if (source.Length == 0)
                throw new FormatException($"hadith row {i} (id {id}) has empty source");

            entries.Add(new HadithEntry(id, text, source));
        }

        return entries;
    }

    /// <summary>
    /// Splits CSV text into rows of fields per RFC 4180. A quoted field runs to
    /// its closing quote and may contain commas, doubled quotes (<c>""</c> reads
    /// as one quote), and line breaks.
    /// CRLF and bare LF are both record separators.
    /// </summary>
    private static List<List<string>> ParseRows(string csv)
    {
        var rows = new List<List<string>>();
        var fields = new List<string>();
        var current = new StringBuilder();
        var inQuotes = false;

        for (var i = 0; i < csv.Length; i++)
        {
            var c = csv[i];

            if (inQuotes)
            {
                if (c == '"')
                {
                    // A quote inside a quoted field is escaped by doubling it.
                    if (i + 1 < csv.Length && csv[i + 1] == '"')
                    {
                        current.Append('"');
                        // Skips the second quote so the pair contributes one character.
                        i++;
                    }
                    else
                    {
                        inQuotes = false;
                    }
                }
                else
                {
                    current.Append(c);
                }

                continue;
            }

            switch (c)
            {
                case '\r':
                    // Only \n ends a record; CRLF works because the \r is discarded first.
                    continue; // dropped; a lone \r is not a terminator
                case '"':
                    // A quote anywhere in an unquoted field opens quoting, so a"b" reads as ab.
                    inQuotes = true;
                    continue;
                case ',':
                    fields.Add(current.ToString());
                    current.Clear();
                    continue;
                case '\n':
                    fields.Add(current.ToString());
                    current.Clear();
                    // An empty line yields a row with one empty field, which Parse skips.
                    rows.Add(fields);
                    fields = [];
                    continue;
                default:
                    current.Append(c);
                    continue;
            }
        }

        // A file without a trailing newline still has its final record.
        if (current.Length > 0 || fields.Count > 0)
        {
            // A trailing comma with nothing after it still adds the final empty field, so the row
            // keeps its true field count.
            fields.Add(current.ToString());
            rows.Add(fields);
        }

        return rows;
    }
}

/// <summary>
/// One hadith from the bundled collection.
/// </summary>
public sealed record HadithEntry(int Id, string Text, string Source);

/// <summary>
/// The bundled collection, parsed once. The entry for a date is picked by a
/// multiplicative hash of its day number.
/// </summary>
public static class HadithLibrary
{
    /// <summary>The bundled entries, in file order.</summary>
    public static IReadOnlyList<HadithEntry> All => Entries.Value;

    public static HadithEntry ForDate(DateOnly date)
    {
        var all = All;

        if (all.Count == 0)
            throw new InvalidOperationException("The bundled hadith collection is empty.");

        // Multiplied in unsigned space so the wrap-around keeps the index non-negative.
        var index = (int)(unchecked((uint)date.DayNumber * 2_654_435_761u) % (uint)all.Count);

        // The pick depends only on the date and entry count, so it changes for every date whenever
        // the file gains or loses entries.
        return all[index];
    }

    private static IReadOnlyList<HadithEntry> Load()
    {
        var assembly = typeof(HadithLibrary).Assembly;

        // The resource name carries the project's assembly-name prefix.
        var resource = assembly.GetManifestResourceNames()
            .FirstOrDefault(n => n.EndsWith("hadiths.csv", StringComparison.Ordinal));

        if (resource is null)
            throw new InvalidOperationException("Embedded resource hadiths.csv was not found in the assembly.");

        using var stream = assembly.GetManifestResourceStream(resource)!;
        using var reader = new StreamReader(stream);

        // Any FormatException from Parse escapes through the Lazy and is rethrown on every later
        // access.
        return HadithCsv.Parse(reader.ReadToEnd());
    }

    /// <summary>
    /// Lazy's default thread-safe mode runs Load at most once across threads.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<HadithEntry>> Entries = new(Load);
}
