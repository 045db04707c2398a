/*
 * Stores one free-text note under a fixed key, loading a missing value as an empty string and
 * saving the text unchanged.
 */
using PrayerWidget.Core.Data;

namespace PrayerWidget.Core.Settings;

public sealed record NotesSettings
{
    private const string TextKey = "notes_text";

    public string Text { get; init; } = string.Empty;

    public static NotesSettings Load(PrayerRepository repository) => new()
    {
        Text = repository.GetSetting(TextKey) ?? string.Empty
    };

    public void Save(PrayerRepository repository) => repository.SetSetting(TextKey, Text);
}
