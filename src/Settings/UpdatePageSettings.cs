using PrayerWidget.Core.Data;

namespace PrayerWidget.Core.Settings;

/// <summary>
/// Keeps the link opened by the update button.
/// </summary>
public sealed record UpdatePageSettings
{
    private const string UrlKey = "update_page_url";
    public const string DefaultUrl = "https://ixlatec.app";

    public string Url { get; init; } = DefaultUrl;

    public static UpdatePageSettings Load(PrayerRepository repository)
    {
        var stored = repository.GetSetting(UrlKey);
        return new UpdatePageSettings
        {
            // A blank stored value falls back to the default so the update button never breaks.
            Url = string.IsNullOrWhiteSpace(stored) ? DefaultUrl : stored
        };
    }

    /// <summary>
    /// Saving blank text is allowed; Load replaces it with DefaultUrl on the next read.
    /// </summary>
    public void Save(PrayerRepository repository) => repository.SetSetting(UrlKey, Url);
}
