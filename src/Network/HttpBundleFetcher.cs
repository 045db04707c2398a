using System.Net.Http.Json;
using PrayerWidget.Core.Bundles;
using PrayerWidget.Core.Sync;

namespace PrayerWidget.Core.Network;

/// <summary>
/// Reads the publishing site's manifest and bundles over HTTP. An error status throws, which
/// <see cref="SyncService"/> reports as Unreachable.
/// </summary>
public sealed class HttpBundleFetcher(HttpClient httpClient, Uri baseAddress) : IBundleFetcher
{
    private readonly Uri _manifestUri = new(baseAddress, "/prayer-times/v1/manifest.json");

    public async Task<BundleManifest> GetManifestAsync(CancellationToken cancellationToken) =>
        await httpClient.GetFromJsonAsync<BundleManifest>(_manifestUri, cancellationToken).ConfigureAwait(false)
        ?? throw new InvalidDataException("Manifest JSON deserialised to null.");

    /// <summary>A relative url is resolved against the manifest's address.</summary>
    public async Task<PrayerBundle> GetBundleAsync(string url, CancellationToken cancellationToken) =>
        BundleJson.Deserialize(await httpClient.GetStringAsync(new Uri(_manifestUri, url), cancellationToken)
            .ConfigureAwait(false));
}
