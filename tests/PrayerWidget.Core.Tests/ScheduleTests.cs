/*
 * Tests zone time, prayer display names, the Tahajjud time, data state and the next-prayer
 * snapshot. xUnit makes a new instance for each test, so every test starts from its own empty
 * in-memory store. Install signs and installs with a clock at zone midnight on Today, and
 * ResolveAt resolves for colombo at a +05:30 wall time.
 */
using PrayerWidget.Core.Bundles;
using PrayerWidget.Core.Data;
using PrayerWidget.Core.Model;
using PrayerWidget.Core.Schedule;
using PrayerWidget.Core.Time;
using static PrayerWidget.Core.Tests.Support;

namespace PrayerWidget.Core.Tests;

public sealed class ScheduleTests : IDisposable
{
    private static readonly DateOnly Today = new(2027, 4, 1);
    private readonly PrayerRepository _repository = new(":memory:");

    public void Dispose() => _repository.Dispose();

    private void Install(PrayerBundle bundle) =>
        Assert.True(new BundleInstaller(_repository, ClockAt("2027-04-01T00:00:00"), Keys.PublicPem)
            .Install(Signed(bundle)).Succeeded);

    private ScheduleSnapshot? ResolveAt(string local) =>
        new NextPrayerResolver(_repository, ClockAt(local), "colombo").Resolve();

    [Fact]
    public void ZoneTimeIsUtcPlusFiveThirty_AcrossUtcMidnight()
    {
        // 19:00 UTC on March 31 is 00:30 on April 1 at +05:30.
        var clock = new FixedClock(new DateTimeOffset(2027, 3, 31, 19, 0, 0, TimeSpan.Zero));

        Assert.Equal(Today, PrayerZone.Today(clock));
        // Converting April 1 00:30 back must give the same instant.
        Assert.Equal(clock.UtcNow, PrayerZone.At(Today, new TimeOnly(0, 30)));
    }

    [Fact]
    public void DhuhrIsJumuahOnFridaysOnly()
    {
        // April 2, 2027 is a Friday, and April 1 is a Thursday.
        Assert.Equal("Jumu'ah", Prayers.DisplayName(Prayer.Dhuhr, new DateOnly(2027, 4, 2)));
        Assert.Equal("Dhuhr", Prayers.DisplayName(Prayer.Dhuhr, Today));
        Assert.Equal("Fajr", Prayers.DisplayName(Prayer.Fajr, new DateOnly(2027, 4, 2)));
    }

    [Fact]
    public void TahajjudIsTheGapBeforeFajr_ClampedAtMidnight()
    {
        Assert.Equal(new TimeOnly(4, 30), TahajjudCalculator.BeforeFajr(new TimeOnly(5, 0), 30));
        // Subtracting 30 minutes from 00:20 would cross midnight, so the result stops at 00:00.
        Assert.Equal(TimeOnly.MinValue, TahajjudCalculator.BeforeFajr(new TimeOnly(0, 20), 30));
    }

    [Fact]
    public void DataStateFollowsTheStoredValidUntil()
    {
        var clock = ClockAt("2027-04-20T09:00:00");
        Assert.Equal(DataState.NoData, DataStateEvaluator.Evaluate(_repository, clock, "colombo").State);

        // Thirty days from April 1 reach April 30.
        Install(Bundle("colombo", Today, 30));

        var status = DataStateEvaluator.Evaluate(_repository, clock, "colombo");
        Assert.Equal(DataState.Warning, status.State);
        // From April 20 to April 30 leaves 10 days, within the 14-day warning range.
        Assert.Equal(10, status.DaysRemaining);
    }

    [Fact]
    public void DataStateBoundaries()
    {
        // Data ending today counts as Warning, and ending yesterday as Expired.
        Assert.Equal(DataState.Warning, DataStateEvaluator.Evaluate(Today, Today).State);
        Assert.Equal(DataState.Expired, DataStateEvaluator.Evaluate(Today.AddDays(-1), Today).State);
        // 60 days remaining is UpdateAvailable and 61 is Fresh, so the update window is 60 days.
        Assert.Equal(DataState.UpdateAvailable, DataStateEvaluator.Evaluate(Today.AddDays(60), Today).State);
        Assert.Equal(DataState.Fresh, DataStateEvaluator.Evaluate(Today.AddDays(61), Today).State);
    }

    [Fact]
    public void NextPrayerMidDay()
    {
        Install(Bundle("colombo", Today, 2));

        // 13:00 falls between Dhuhr at 12:10 and Asr at 15:30.
        var snapshot = ResolveAt("2027-04-01T13:00:00")!;

        Assert.Equal(Prayer.Dhuhr, snapshot.CurrentPrayer);
        Assert.Equal(Prayer.Asr, snapshot.NextPrayer);
        // 15:30 minus 13:00 is 150 minutes.
        Assert.Equal(TimeSpan.FromMinutes(150), snapshot.TimeUntilNext);
        Assert.False(snapshot.NextIsTomorrow);
    }

    [Fact]
    public void AfterIshaTheNextIsTomorrowsFajr_WithOrWithoutTomorrowsRow()
    {
        Install(Bundle("colombo", Today, 1));
        // 20:00 is after Isha at 19:35, and no row for April 2 is stored yet.
        var withoutTomorrow = ResolveAt("2027-04-01T20:00:00")!;
        // Without tomorrow's row, today's Fajr at 05:00 stands in: 20:00 to 05:00 is 9 hours.
        Assert.Equal(TimeSpan.FromHours(9), withoutTomorrow.TimeUntilNext);

        Install(Bundle("colombo", Today.AddDays(1), 1) with
        {
            Days = [new BundleDay { Date = Today.AddDays(1), Times = ["04:30", .. Times[1..]] }],
        });
        var withTomorrow = ResolveAt("2027-04-01T20:00:00")!;

        Assert.Equal((Prayer.Isha, Prayer.Fajr), (withTomorrow.CurrentPrayer, withTomorrow.NextPrayer));
        Assert.True(withTomorrow.NextIsTomorrow);
        // With tomorrow's Fajr at 04:30, 20:00 to 04:30 is 8 hours 30 minutes.
        Assert.Equal(TimeSpan.FromMinutes(8 * 60 + 30), withTomorrow.TimeUntilNext);
    }

    [Fact]
    public void NoNextPrayerWithoutTodaysRow()
    {
        Install(Bundle("colombo", Today, 1));
        // April 2 has no stored row, so there is no snapshot.
        Assert.Null(ResolveAt("2027-04-02T09:00:00"));
    }

    [Fact]
    public void ExpiryReminderFiresOncePerZoneDay()
    {
        var clock = ClockAt("2027-04-01T09:00:00");
        var reminder = new UpdateReminder(_repository, clock);

        // UpdateAvailable does not remind; the first Warning does; a later state on the same zone
        // day does not.
        Assert.False(reminder.ShouldRemind(DataState.UpdateAvailable));
        Assert.True(reminder.ShouldRemind(DataState.Warning));
        Assert.False(reminder.ShouldRemind(DataState.Expired));

        // One day later a reminder is due again.
        clock.UtcNow = clock.UtcNow.AddDays(1);
        Assert.True(reminder.ShouldRemind(DataState.Expired));
    }
}
