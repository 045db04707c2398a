/*
 * Persists the window layer and lock flag as strings, and Load falls back to Desktop and unlocked
 * for missing or unrecognised values.
 */
using PrayerWidget.Core.Data;

namespace PrayerWidget.Core.Settings;

public sealed record WindowSettings
{
    public const string LayerKey = "window_layer";
    public const string LockedKey = "window_locked";

    public WindowLayer Layer { get; init; } = WindowLayer.Desktop;

    public bool Locked { get; init; }

    public static WindowSettings Load(PrayerRepository repository) => new()
    {
        Layer = Enum.TryParse<WindowLayer>(repository.GetSetting(LayerKey), out var parsed)
            ? parsed
            : WindowLayer.Desktop,
        Locked = repository.GetSetting(LockedKey) == "1"
    };

    public void Save(PrayerRepository repository)
    {
        repository.SetSetting(LayerKey, Layer.ToString());
        repository.SetSetting(LockedKey, Locked ? "1" : "0");
    }
}
