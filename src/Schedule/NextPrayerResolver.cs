using PrayerWidget.Core.Data;
using PrayerWidget.Core.Model;
using PrayerWidget.Core.Time;

namespace PrayerWidget.Core.Schedule;

/// <summary>
/// Resolves what to show right now: today's first prayer not yet at its time,
/// else tomorrow's Fajr once today's Isha has passed.
/// </summary>
/// <remarks>
/// A prayer whose time equals the current time counts as reached, not as next.
/// </remarks>
public sealed class NextPrayerResolver(PrayerRepository repository, IClock clock, string zoneId)
{
    /// <summary>
    /// Returns null when today has no cached row; tomorrow's row is optional and only consulted
    /// after Isha.
    /// </summary>
    public ScheduleSnapshot? Resolve()
    {
        var now = PrayerZone.Now(clock);
        // Date and time are both taken from the zone-local wall clock, so midnight is the zone's
        // midnight, not the machine's.
        var date = DateOnly.FromDateTime(now.DateTime);
        var today = repository.GetDay(zoneId, date);

        if (today is null)
            return null; // nothing cached for today.

        var time = TimeOnly.FromDateTime(now.DateTime);

        Prayer? current = null;

        foreach (var prayer in Prayers.Daily)
        {
            // Inclusive comparison: at exactly 12:30 with Dhuhr at 12:30, Dhuhr becomes current
            // and Asr is next.
            if (today[prayer] <= time)
            {
                current = prayer;
                continue;
            }

            var dueAt = PrayerZone.At(date, today[prayer]);

            // Next prayer is today's, so NextPrayerDate equals Date and NextIsTomorrow is false.
            return new ScheduleSnapshot(date, today, prayer, date, dueAt, dueAt - now, current);
        }

        // Past Isha — tomorrow's Fajr. When tomorrow is not cached, today's
        // Fajr time stands in for it.
        var tomorrow = date.AddDays(1);
        var tomorrowDay = repository.GetDay(zoneId, tomorrow);

        if (tomorrowDay is null)
        {
            // Fallback reuses today's Fajr clock time on tomorrow's date, so the countdown stays
            // finite even without tomorrow's data.
            var fajrAt = PrayerZone.At(tomorrow, today.Fajr);

            return new ScheduleSnapshot(date, today, Prayer.Fajr, tomorrow, fajrAt,
                fajrAt - now, Prayer.Isha);
        }

        var at = PrayerZone.At(tomorrow, tomorrowDay.Fajr);

        return new ScheduleSnapshot(date, today, Prayer.Fajr, tomorrow, at, at - now, Prayer.Isha);
    }
}
