namespace PrayerWidget.Core.Settings;

/// <summary>Where the widget window sits; Desktop comes first so it is the default.</summary>
public enum WindowLayer { Desktop, AlwaysOnTop }
