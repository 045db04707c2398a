/*
 * Tests that settings written through one repository can be read back after reopening the store
 * file, and that Load clamps or replaces stored values that are out of range or unreadable. Each
 * test instance gets its own temporary file path, deleted when the instance is disposed.
 */
using PrayerWidget.Core.Data;
using PrayerWidget.Core.Settings;

namespace PrayerWidget.Core.Tests;

public sealed class SettingsTests : IDisposable
{
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"prayerwidget-{Guid.NewGuid():N}.db");

    public void Dispose() => File.Delete(_path);

    [Fact]
    public void SettingsSaveAndLoadThroughTheStoreFile()
    {
        // The inner using closes this connection before reopening, so the values must come back
        // from the file.
        using (var repository = new PrayerRepository(_path))
        {
            new DisplaySettings { Opacity = 0.8, Use12HourClock = true, ShowHadith = false, TahajjudGapMinutes = 45 }
                .Save(repository);
            new NotesSettings { Text = "Fast on Monday" }.Save(repository);
            new UpdatePageSettings { Url = "https://example.org/update" }.Save(repository);
            new WindowSettings { Layer = WindowLayer.AlwaysOnTop, Locked = true }.Save(repository);
        }

        using var reopened = new PrayerRepository(_path);
        // Record equality compares every property, including those left at their defaults.
        Assert.Equal(
            new DisplaySettings { Opacity = 0.8, Use12HourClock = true, ShowHadith = false, TahajjudGapMinutes = 45 },
            DisplaySettings.Load(reopened));
        Assert.Equal("Fast on Monday", NotesSettings.Load(reopened).Text);
        Assert.Equal("https://example.org/update", UpdatePageSettings.Load(reopened).Url);
        Assert.Equal(new WindowSettings { Layer = WindowLayer.AlwaysOnTop, Locked = true }, WindowSettings.Load(reopened));
    }

    [Fact]
    public void LoadClampsOutOfRangeValues_AndFallsBackOnMissingOrBadOnes()
    {
        using var repository = new PrayerRepository(":memory:");
        // Raw values are written straight to the settings keys, skipping the settings classes.
        repository.SetSetting("display_opacity", "3");
        repository.SetSetting("display_tahajjud_gap_minutes", "200");
        repository.SetSetting("display_scale", "0.1");
        repository.SetSetting("display_show_notes", "yes");
        repository.SetSetting("update_page_url", " ");
        repository.SetSetting("window_layer", "Ceiling");

        var display = DisplaySettings.Load(repository);

        // Opacity 3 becomes 1.0, gap 200 becomes 90, scale 0.1 becomes 0.7, and the unreadable
        // "yes" yields true.
        Assert.Equal((1.0, 90, 0.7, true), (display.Opacity, display.TahajjudGapMinutes, display.Scale, display.ShowNotes));
        // FontScale was never stored, so it keeps 1.0.
        Assert.Equal(1.0, display.FontScale);
        Assert.Equal("", NotesSettings.Load(repository).Text);
        // A blank URL falls back to the default page.
        Assert.Equal(UpdatePageSettings.DefaultUrl, UpdatePageSettings.Load(repository).Url);
        // An unknown layer name falls back to Desktop.
        Assert.Equal(WindowLayer.Desktop, WindowSettings.Load(repository).Layer);
    }
}
