namespace PrayerWidget.Core.Bundles;

/// <summary>What <see cref="BundleInstaller.Install"/> did with a bundle.</summary>
public enum InstallOutcome { Installed, RejectedSignature, RejectedZoneMismatch, RejectedValidation }

/// <summary>Reason says why a bundle was rejected; it is null when the bundle was installed.</summary>
public sealed record InstallResult(InstallOutcome Outcome, string? Reason)
{
    public bool Succeeded => Outcome == InstallOutcome.Installed;
}
