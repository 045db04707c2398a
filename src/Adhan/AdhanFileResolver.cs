namespace PrayerWidget.Core.Adhan;

/// <summary>
/// Chooses which audio file a cue plays.
///
/// Fajr may have its own file (`adhan-fajr.*`, or any file whose name
/// mentions "fajr"); otherwise Fajr uses the main file. The main file is
/// `adhan.*` if present, else the first file not named for Fajr, else the
/// first audio file found.
/// </summary>
public static class AdhanFileResolver
{
    /// <summary>
    /// Recognised audio file extensions.
    /// </summary>
    public static readonly string[] AudioExtensions = [".mp3", ".mpeg", ".wav", ".m4a", ".wma", ".aac"];

    /// <summary>
    /// Resolve a cue to an actual audio file, or null if none is present.
    /// </summary>
    public static string? Resolve(string audioDirectory, bool fajr)
    {
        // With no directory or no recognised audio, the result is null for both Fajr and the main
        // file.
        var files = AllAudioFiles(audioDirectory).ToList();
        if (files.Count == 0) return null;

        // Fajr gets its own file when one exists; otherwise any file whose
        // name says "fajr" wins.
        if (fajr)
        {
            // An exact "adhan-fajr" name wins over a fuzzy match. Extensions are tried in
            // AudioExtensions order, so .mp3 beats .wav.
            var fajrFile = FindNamed(audioDirectory, "adhan-fajr")
                           ?? files.FirstOrDefault(LooksLikeFajr);
            if (fajrFile is not null) return fajrFile;
        }

        // For a Fajr cue this line runs only when no Fajr file exists. The final fallback,
        // files[0], is reached only when every file looks like Fajr.
        return FindNamed(audioDirectory, "adhan")
               ?? files.FirstOrDefault(f => !LooksLikeFajr(f))
               ?? files[0];
    }

    /// <summary>Whether the audio directory holds at least one playable adhan file.</summary>
    public static bool HasAnyAudio(string audioDirectory) => AllAudioFiles(audioDirectory).Any();

    /// <summary>Every recognised audio file in the directory, in a stable order.</summary>
    public static IEnumerable<string> AllAudioFiles(string audioDirectory)
    {
        // A missing directory gives an empty sequence instead of throwing.
        if (!Directory.Exists(audioDirectory)) return [];

        // Files are sorted case-insensitively so "first file" means the same file on every run.
        // Extensions are lowercased, so ".MP3" is recognised too.
        return Directory.EnumerateFiles(audioDirectory)
            .Where(f => AudioExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
            .OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
    }

    private static string? FindNamed(string audioDirectory, string baseName) =>
        AudioExtensions
            .Select(extension => Path.Combine(audioDirectory, baseName + extension))
            .FirstOrDefault(File.Exists);

    /// <summary>
    /// Only the file name is checked, not the directory, so a folder named "fajr" does not make
    /// every file match.
    /// </summary>
    private static bool LooksLikeFajr(string path) =>
        Path.GetFileNameWithoutExtension(path)
            .Contains("fajr", StringComparison.OrdinalIgnoreCase);
}
