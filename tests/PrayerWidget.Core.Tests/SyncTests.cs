/*
 * Tests SyncService end to end through the real HttpBundleFetcher, with HTTP requests answered in
 * memory from the _site dictionary, keyed by path. Publish writes a manifest entry and the bundle
 * JSON, and Sync builds a new service and fetcher on every call over the shared repository and
 * clock. The clock starts at 09:00 zone time on Today, and tests move it forward to reach the
 * update window or a new day.
 */
using System.Net;
using System.Text.Json;
using PrayerWidget.Core.Bundles;
using PrayerWidget.Core.Data;
using PrayerWidget.Core.Network;
using PrayerWidget.Core.Sync;
using static PrayerWidget.Core.Tests.Support;

namespace PrayerWidget.Core.Tests;

public sealed class SyncTests : IDisposable
{
    private static readonly DateOnly Today = new(2027, 4, 1);
    private readonly PrayerRepository _repository = new(":memory:");
    private readonly Dictionary<string, string> _site = [];
    private readonly FixedClock _clock = ClockAt("2027-04-01T09:00:00");

    public void Dispose() => _repository.Dispose();

    /// <summary>Answers from <see cref="_site"/> by path, 404 otherwise.</summary>
    private sealed class SiteHandler(Dictionary<string, string> site) : HttpMessageHandler
    {
        /// <summary>
        /// A missing path gets 404, which makes the fetcher throw and the sync report Unreachable.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(site.TryGetValue(request.RequestUri!.AbsolutePath, out var body)
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body) }
                : new HttpResponseMessage(HttpStatusCode.NotFound));
    }

    private void Publish(string zoneId, PrayerBundle bundle)
    {
        // This path matches the fixed manifest address HttpBundleFetcher requests.
        _site["/prayer-times/v1/manifest.json"] =
            JsonSerializer.Serialize(new BundleManifest
        {
            Zones = new Dictionary<string, ManifestEntry>
            {
                [zoneId] = new() { ValidUntil = bundle.ValidUntil, Url = "bundles/colombo.json" },
            },
        });
        // The manifest's relative url, resolved against the manifest's address, points here
        // whatever zone id the manifest lists.
        _site["/prayer-times/v1/bundles/colombo.json"] = BundleJson.Serialize(bundle);
    }

    private Task<SyncResult> Sync(bool force = false) =>
        new SyncService(_repository, new HttpBundleFetcher(new HttpClient(new SiteHandler(_site)),
            new Uri("https://times.example")), _clock, "colombo", Keys.PublicPem).SyncAsync(force);

    [Fact]
    public async Task SyncInstallsANewerPublishedBundle()
    {
        // Stored data ends April 10; the published bundle reaches April 30.
        new BundleInstaller(_repository, _clock, Keys.PublicPem).Install(Signed(Bundle("colombo", Today, 10)));
        Publish("colombo", Signed(Bundle("colombo", Today, 30)));

        var result = await Sync();

        Assert.Equal(SyncOutcome.Updated, result.Outcome);
        Assert.Equal(Today.AddDays(29), _repository.GetDataValidUntil("colombo"));
        // The manifest now offers nothing later than what is stored, so the second sync finds the
        // zone up to date.
        Assert.Equal(SyncOutcome.UpToDate, (await Sync()).Outcome);
    }

    [Fact]
    public async Task FreshDataIsNotDue_AndTheDailyBudgetStopsAttempts()
    {
        Publish("colombo", Signed(Bundle("colombo", Today, 90)));
        // Data to June 29 leaves 89 days, above the 60-day window, so the next sync is not due.
        Assert.Equal(SyncOutcome.Updated, (await Sync()).Outcome);
        Assert.Equal(SyncOutcome.NotDue, (await Sync()).Outcome);

        _site.Clear();
        _clock.UtcNow = _clock.UtcNow.AddDays(40);
        // Forty days on, 49 days remain, so a sync is due, but the emptied site answers 404.
        Assert.Equal(SyncOutcome.Unreachable, (await Sync()).Outcome);
        Assert.Equal(SyncOutcome.Unreachable, (await Sync()).Outcome);
        Assert.Equal(SyncOutcome.Unreachable, (await Sync()).Outcome);
        // Three failed attempts on one zone day use up the budget, so the fourth attempt is
        // refused.
        Assert.Equal(SyncOutcome.BudgetSpent, (await Sync()).Outcome);

        _clock.UtcNow = _clock.UtcNow.AddDays(1);
        // On the next zone day attempts are allowed again.
        Assert.Equal(SyncOutcome.Unreachable, (await Sync()).Outcome);
    }

    [Fact]
    public async Task SyncRejectsAMissingZoneOrABadSignature_AndInstallsNothing()
    {
        // The manifest lists only kandy, so no entry exists for colombo.
        Publish("kandy", Signed(Bundle("colombo", Today, 30)));
        Assert.Equal(SyncOutcome.Rejected, (await Sync()).Outcome);

        // Signed by a key SyncService does not hold.
        Publish("colombo", BundleSignature.Sign(Bundle("colombo", Today, 30), BundleSignature.GenerateKeyPair().PrivatePem));
        var result = await Sync();

        Assert.Equal(SyncOutcome.Rejected, result.Outcome);
        // Detail carries the installer's outcome name.
        Assert.Contains(nameof(InstallOutcome.RejectedSignature), result.Detail);
        // Neither rejected sync may have recorded a bundle.
        Assert.Null(_repository.GetDataValidUntil("colombo"));
    }
}
