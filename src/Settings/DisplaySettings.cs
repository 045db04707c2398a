/*
 * Persists the widget's display preferences as string values under fixed keys through the
 * repository. Load reads each key, parses numbers with the invariant culture, clamps them into the
 * Min/Max ranges declared here, and substitutes the default when a value is missing or
 * unparseable, so a corrupt store still yields usable settings. Save writes the same keys back in
 * formats Load accepts, so a save followed by a load round-trips apart from rounding.
 */
using System.Globalization;
using PrayerWidget.Core.Data;
using PrayerWidget.Core.Schedule;

namespace PrayerWidget.Core.Settings;

public sealed record DisplaySettings
{
    private const string OpacityKey = "display_opacity";
    private const string TimeFormatKey = "display_time_format";
    private const string ShowNotesKey = "display_show_notes";
    private const string ShowHadithKey = "display_show_hadith";
    private const string ShowTahajjudKey = "display_show_tahajjud";
    private const string TahajjudGapKey = "display_tahajjud_gap_minutes";
    private const string CornerRadiusKey = "display_corner_radius";
    private const string ScaleKey = "display_scale";
    private const string CardBlurKey = "display_card_blur";
    private const string FontScaleKey = "display_font_scale";

    public const double MinOpacity = 0.0;
    public const double MaxOpacity = 1.0;
    public const int MinTahajjudGapMinutes = 5;
    public const int MaxTahajjudGapMinutes = 90;
    public const double DefaultCornerRadius = 0.0;
    public const double MinCornerRadius = 0.0;
    public const double MaxCornerRadius = 20.0;
    public const double MinScale = 0.7;
    public const double MaxScale = 1.5;
    public const double MinFontScale = 0.85;
    public const double MaxFontScale = 1.4;

    public double Opacity { get; init; } = 1;

    public bool Use12HourClock { get; init; }

    public bool ShowNotes { get; init; } = true;

    public bool ShowHadith { get; init; } = true;

    public bool ShowTahajjud { get; init; } = true;

    public int TahajjudGapMinutes { get; init; } = TahajjudCalculator.DefaultGapMinutes;

    public double CornerRadius { get; init; }

    public double Scale { get; init; } = 1.0;

    public bool CardBlur { get; init; } = true;

    public double FontScale { get; init; } = 1.0;

    public static DisplaySettings Load(PrayerRepository repository)
    {
        // A stored "1.7" parses and is clamped to 1.0, while a missing or non-numeric value gives
        // full opacity.
        var opacity = double.TryParse(
            repository.GetSetting(OpacityKey),
            NumberStyles.Float,
            CultureInfo.InvariantCulture,
            out var parsedOpacity)
            ? Math.Clamp(parsedOpacity, MinOpacity, MaxOpacity)
            : 1.0;

        // A gap outside the range is pulled to the nearest bound, so 2 becomes 5 and 120 becomes
        // 90.
        var tahajjudGap = int.TryParse(repository.GetSetting(TahajjudGapKey), out var parsedGap)
            ? Math.Clamp(parsedGap, MinTahajjudGapMinutes, MaxTahajjudGapMinutes)
            : TahajjudCalculator.DefaultGapMinutes;

        var radius = double.TryParse(
            repository.GetSetting(CornerRadiusKey),
            NumberStyles.Float,
            CultureInfo.InvariantCulture,
            out var parsedRadius)
            ? Math.Clamp(parsedRadius, MinCornerRadius, MaxCornerRadius)
            : DefaultCornerRadius;

        // Scale and font scale follow the same parse, clamp and default steps, so a stored scale
        // of 0.5 loads as 0.7.
        var scale = double.TryParse(
            repository.GetSetting(ScaleKey),
            NumberStyles.Float,
            CultureInfo.InvariantCulture,
            out var parsedScale)
            ? Math.Clamp(parsedScale, MinScale, MaxScale)
            : 1.0;

        var fontScale = double.TryParse(
            repository.GetSetting(FontScaleKey),
            NumberStyles.Float,
            CultureInfo.InvariantCulture,
            out var parsedFontScale)
            ? Math.Clamp(parsedFontScale, MinFontScale, MaxFontScale)
            : 1.0;

        // Only the exact string "12" selects the 12-hour clock, and "24", any other text or no
        // value means 24-hour.
        return new DisplaySettings
        {
            Opacity = opacity,
            Use12HourClock = repository.GetSetting(TimeFormatKey) == "12",
            ShowNotes = ReadBool(repository, ShowNotesKey, true),
            ShowHadith = ReadBool(repository, ShowHadithKey, true),
            ShowTahajjud = ReadBool(repository, ShowTahajjudKey, true),
            TahajjudGapMinutes = tahajjudGap,
            CornerRadius = radius,
            Scale = scale,
            CardBlur = ReadBool(repository, CardBlurKey, true),
            FontScale = fontScale
        };
    }

    /// <summary>
    /// Values are written as held, without clamping, so an out-of-range value set through an
    /// initializer is stored and only corrected on the next Load.
    /// </summary>
    public void Save(PrayerRepository repository)
    {
        // F2 keeps two decimals, so an opacity of 0.456 is stored as "0.46" and reloads as 0.46.
        repository.SetSetting(OpacityKey, Opacity.ToString("F2", CultureInfo.InvariantCulture));
        repository.SetSetting(TimeFormatKey, Use12HourClock ? "12" : "24");
        repository.SetSetting(ShowNotesKey, ShowNotes ? "1" : "0");
        repository.SetSetting(ShowHadithKey, ShowHadith ? "1" : "0");
        repository.SetSetting(ShowTahajjudKey, ShowTahajjud ? "1" : "0");
        repository.SetSetting(
            TahajjudGapKey,
            TahajjudGapMinutes.ToString(CultureInfo.InvariantCulture));
        // F0 stores whole numbers only, so a radius of 7.6 is saved as "8" and fractional radii do
        // not survive a save and load.
        repository.SetSetting(
            CornerRadiusKey,
            CornerRadius.ToString("F0", CultureInfo.InvariantCulture));
        repository.SetSetting(ScaleKey, Scale.ToString("F2", CultureInfo.InvariantCulture));
        repository.SetSetting(CardBlurKey, CardBlur ? "1" : "0");
        repository.SetSetting(
            FontScaleKey,
            FontScale.ToString("F2", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Accepts only the exact strings "1" and "0" that Save writes, and null, empty or any other
    /// text such as "true" returns the fallback.
    /// </summary>
    private static bool ReadBool(PrayerRepository repository, string key, bool fallback)
    {
        var value = repository.GetSetting(key);
        return value switch
        {
            "1" => true,
            "0" => false,
            _ => fallback
        };
    }
}
