/*
 * A fixed table of Sri Lankan districts, each paired with a numeric id and a lowercase zone key,
 * plus a case-insensitive lookup from a zone key back to its district.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrayerWidget.Core;

/// <param name="ZoneId">e.g. "colombo" — the zone the prayer-time data is published for.</param>
public sealed record District(int PrayersLkId, string Name, string ZoneId);

/// <summary>The 25 districts. PrayersLkId is the district's index in the source listing.</summary>
public static class Districts
{
    /// <summary>
    /// Ids run 1 to 25 in listing order. Each ZoneId is the name in lowercase with spaces turned
    /// into hyphens, so "Nuwara Eliya" becomes "nuwara-eliya". Keep ZoneIds distinct so a lookup
    /// can match only one entry.
    /// </summary>
    public static readonly IReadOnlyList<District> All =
    [
        new District(1, "Colombo", "colombo"),
        new District(2, "Gampaha", "gampaha"),
        new District(3, "Kalutara", "kalutara"),
        new District(4, "Kandy", "kandy"),
        new District(5, "Matale", "matale"),
        new District(6, "Nuwara Eliya", "nuwara-eliya"),
        new District(7, "Galle", "galle"),
        new District(8, "Matara", "matara"),
        new District(9, "Hambantota", "hambantota"),
        new District(10, "Jaffna", "jaffna"),
        new District(11, "Kilinochchi", "kilinochchi"),
        new District(12, "Mannar", "mannar"),
        new District(13, "Vavuniya", "vavuniya"),
        new District(14, "Mullaitivu", "mullaitivu"),
        new District(15, "Batticaloa", "batticaloa"),
        new District(16, "Ampara", "ampara"),
        new District(17, "Trincomalee", "trincomalee"),
        new District(18, "Kurunegala", "kurunegala"),
        new District(19, "Puttalam", "puttalam"),
        new District(20, "Anuradhapura", "anuradhapura"),
        new District(21, "Polonnaruwa", "polonnaruwa"),
        new District(22, "Badulla", "badulla"),
        new District(23, "Monaragala", "monaragala"),
        new District(24, "Ratnapura", "ratnapura"),
        new District(25, "Kegalle", "kegalle"),
    ];

    /// <summary>
    /// "COLOMBO" and "colombo" both find Colombo. An unknown or null key matches nothing, so the
    /// result is null.
    /// </summary>
    public static District? ByZoneId(string zoneId) =>
        All.FirstOrDefault(d => string.Equals(d.ZoneId, zoneId, System.StringComparison.OrdinalIgnoreCase));
}
