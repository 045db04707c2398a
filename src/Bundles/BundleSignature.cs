using System.Security.Cryptography;

namespace PrayerWidget.Core.Bundles;

/// <summary>
/// ECDSA P-256 signatures over the bundle's canonical bytes.
///
/// The private key signs; the widget carries only the public key, so a
/// captured device cannot mint bundles that the device itself would accept.
/// </summary>
public static class BundleSignature
{
    /// <summary>Sign a bundle with a PEM private key (PKCS#8).</summary>
    public static PrayerBundle Sign(PrayerBundle bundle, string privateKeyPem)
    {
        ArgumentNullException.ThrowIfNull(bundle);
        ArgumentException.ThrowIfNullOrWhiteSpace(privateKeyPem);

        using var key = ECDsa.Create();
        key.ImportFromPem(privateKeyPem);

        // The signature field is cleared before canonicalising, so the signer and the verifier
        // hash the same bytes whatever signature the bundle carried.
        var payload = BundleCanonicalizer.ToCanonicalBytes(bundle with { Signature = null });
        var signature = key.SignData(payload, HashAlgorithmName.SHA256);
        return bundle with { Signature = Convert.ToBase64String(signature) };
    }

    /// <summary>Verify a bundle against a PEM public key (SubjectPublicKeyInfo).</summary>
    public static bool Verify(PrayerBundle bundle, string publicKeyPem)
    {
        ArgumentNullException.ThrowIfNull(bundle);

        // A blank signature or key returns false instead of throwing, so an unsigned bundle is
        // simply rejected.
        if (string.IsNullOrWhiteSpace(bundle.Signature) || string.IsNullOrWhiteSpace(publicKeyPem))
            return false;

        byte[] signature;
        try { signature = Convert.FromBase64String(bundle.Signature); }
        catch (FormatException) { return false; }

        // A malformed PEM or key makes ImportFromPem throw CryptographicException, and that is
        // reported as a failed verification.
        try
        {
            using var key = ECDsa.Create();
            key.ImportFromPem(publicKeyPem);

            var payload = BundleCanonicalizer.ToCanonicalBytes(bundle with { Signature = null });
            return key.VerifyData(payload, signature, HashAlgorithmName.SHA256);
        }
        catch (CryptographicException)
        {
            return false;
        }
    }

    /// <summary>Generate a fresh key pair: (PKCS#8 private PEM, SubjectPublicKeyInfo public PEM).</summary>
    public static (string PrivatePem, string PublicPem) GenerateKeyPair()
    {
        // Only this method fixes the curve to P-256; Sign and Verify use whatever curve the
        // imported PEM holds.
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        return (key.ExportPkcs8PrivateKeyPem(), key.ExportSubjectPublicKeyInfoPem());
    }
}
