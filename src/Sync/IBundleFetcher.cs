using PrayerWidget.Core.Bundles;

namespace PrayerWidget.Core.Sync;

/// <summary>Where <see cref="SyncService"/> gets the published manifest and bundles.</summary>
public interface IBundleFetcher
{
    Task<BundleManifest> GetManifestAsync(CancellationToken cancellationToken);

    /// <summary>The bundle at a manifest entry's url.</summary>
    Task<PrayerBundle> GetBundleAsync(string url, CancellationToken cancellationToken);
}
