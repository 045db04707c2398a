using System.Text;

namespace PrayerWidget.Core.Bundles;

/// <summary>The exact bytes that are signed and verified.</summary>
public static class BundleCanonicalizer
{
    /// <summary>
    /// UTF-8 of the compact <see cref="BundleJson"/> serialisation; a cleared signature is left
    /// out, as Compact skips nulls.
    /// </summary>
    public static byte[] ToCanonicalBytes(PrayerBundle bundle) =>
        Encoding.UTF8.GetBytes(BundleJson.Serialize(bundle));
}
