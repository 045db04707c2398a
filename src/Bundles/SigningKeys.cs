namespace PrayerWidget.Core.Bundles;

/// <summary>
/// The public half of the bundle signing key, pinned in code.
///
/// A widget only installs bundles that verify against this key. Re-pointing
/// the widget at a different organisation's bundles means editing this
/// constant.
///
/// The matching private key lives outside the repository at
/// <see cref="DefaultPrivateKeyPath"/>. Losing it means new bundles can no
/// longer be signed; generate a fresh pair and ship the new public key in the
/// next build.
/// </summary>
public static class SigningKeys
{
    /// <summary>
    /// Raw string literal: the closing quotes' indentation is removed from every line, so the PEM
    /// lines start at column zero.
    /// </summary>
    public const string PublicKeyPem = """
        -----BEGIN PUBLIC KEY-----
        MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEU1nBVIKm8T+EzB2yv5J7x+A7J9T/
        FZ9MB5p4WehVOVTV3fwr3BqYygGGYnz0RqbRp6V/9d7YtIKtwxJieKqRlg==
        -----END PUBLIC KEY-----
        """;

    /// <summary>
    /// Under the user profile, outside the repository.
    /// </summary>
    public static string DefaultPrivateKeyPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
        ".prayerwidget-keys", "bundle-signing.private.pem");
}
