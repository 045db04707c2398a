// A short tour of the library, as the widget would call it: install a bundle, then show the day.
using PrayerWidget.Core;
using PrayerWidget.Core.Bundles;
using PrayerWidget.Core.Data;
using PrayerWidget.Core.Hadith;
using PrayerWidget.Core.Model;
using PrayerWidget.Core.Schedule;
using PrayerWidget.Core.Settings;
using PrayerWidget.Core.Time;

// This key pair stands in for the publisher's signing key, whose private half is not in the
// repository: the sample is signed here and installed against the matching public key.
var keys = BundleSignature.GenerateKeyPair();
var bundle = BundleSignature.Sign(BundleJson.Deserialize(File.ReadAllText(args[0])), keys.PrivatePem);

// Each run starts from an empty store file.
var databasePath = Path.Combine(Path.GetTempPath(), "prayerwidget-example.db");
File.Delete(databasePath);
using var repository = new PrayerRepository(databasePath);
var clock = SystemClock.Instance;

var result = new BundleInstaller(repository, clock, keys.PublicPem).Install(bundle);
Console.WriteLine($"Install: {result.Outcome}{(result.Reason is null ? "" : $" ({result.Reason})")}");
if (!result.Succeeded)
    return 1;

var status = DataStateEvaluator.Evaluate(repository, clock, bundle.ZoneId);
Console.WriteLine($"District: {Districts.ByZoneId(bundle.ZoneId)?.Name ?? bundle.ZoneId}");
Console.WriteLine($"Data: {status.State}, {status.DaysRemaining} days remaining");
Console.WriteLine($"Expiry reminder: {(new UpdateReminder(repository, clock).ShouldRemind(status.State) ? "shown" : "not due")}");

var snapshot = new NextPrayerResolver(repository, clock, bundle.ZoneId).Resolve();
var today = PrayerZone.Today(clock);
if (snapshot is null)
{
    Console.WriteLine($"The bundle does not cover today ({today:yyyy-MM-dd}).");
}
else
{
    Console.WriteLine($"Today, {today:dddd yyyy-MM-dd}:");
    foreach (var prayer in Prayers.All)
        Console.WriteLine($"  {Prayers.DisplayName(prayer, today),-8} {snapshot.Today[prayer]:HH:mm}");
    var current = snapshot.CurrentPrayer is { } now ? Prayers.DisplayName(now, today) : "none yet";
    var left = snapshot.TimeUntilNext;
    Console.WriteLine($"Current: {current}; next: {Prayers.DisplayName(snapshot.NextPrayer, snapshot.NextPrayerDate)}" +
                      $" at {snapshot.NextPrayerAt:HH:mm} (in {(int)left.TotalHours}h {left.Minutes:00}m)");
    var display = DisplaySettings.Load(repository);
    if (display.ShowTahajjud)
        Console.WriteLine($"Tahajjud: {TahajjudCalculator.BeforeFajr(snapshot.Today.Fajr, display.TahajjudGapMinutes):HH:mm}");
}

var hadith = HadithLibrary.ForDate(today);
Console.WriteLine($"Hadith of the day: {hadith.Text} ({hadith.Source})");
return 0;
