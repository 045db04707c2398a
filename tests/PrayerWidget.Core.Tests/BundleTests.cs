/*
 * Tests signing, JSON round trips, validation and installation of bundles, plus district lookup.
 * Bundles come from Support.Bundle, one day per date with the same six times, and Signed signs
 * them with the shared test key, so each test decides exactly which check a bundle should fail.
 */
using PrayerWidget.Core.Bundles;
using PrayerWidget.Core.Data;
using static PrayerWidget.Core.Tests.Support;

namespace PrayerWidget.Core.Tests;

public sealed class BundleTests
{
    private static readonly DateOnly From = new(2027, 4, 1);

    [Fact]
    public void SignedBundleVerifies_AndAnyEditBreaksIt()
    {
        // A fresh pair for this test, distinct from the shared Support.Keys.
        var keys = BundleSignature.GenerateKeyPair();
        var signed = BundleSignature.Sign(Bundle("colombo", From, 3), keys.PrivatePem);

        Assert.True(BundleSignature.Verify(signed, keys.PublicPem));
        // Changing Source after signing changes the signed bytes, so the signature no longer
        // verifies.
        Assert.False(BundleSignature.Verify(signed with { Source = "forged" }, keys.PublicPem));
        // Support.Keys is a different pair from keys, so its public key cannot verify this
        // signature.
        Assert.False(BundleSignature.Verify(signed, Keys.PublicPem));
    }

    [Fact]
    public void JsonRoundTripKeepsTheSignatureValid()
    {
        // Serialised indented, yet the signature must still verify, because verification works on
        // the compact form rebuilt from the parsed bundle.
        var json = BundleJson.Serialize(Signed(Bundle("colombo", From, 3)), indented: true);

        var read = BundleJson.Deserialize(json);

        Assert.Equal(From.AddDays(2), read.Days[2].Date);
        Assert.True(BundleSignature.Verify(read, Keys.PublicPem));
    }

    [Fact]
    public void ValidBundlePasses()
    {
        Assert.True(BundleValidator.Validate(Bundle("colombo", From, 30)).IsValid);
    }

    /// <summary>
    /// Each row pairs a fault name with a fragment expected in the error summary.
    /// </summary>
    public static TheoryData<string, string> BrokenBundles => new()
    {
        { "gap", "days must be sorted and gapless" },
        { "unsorted", "days must be sorted and gapless" },
        { "count", "expected 6 times, found 5" },
        { "format", "'5:00' is not HH:mm" },
        { "order", "Dhuhr 06:00 is not after Sunrise 06:15" },
        { "schema", "schema_version 2 is newer than supported" },
    };

    [Theory]
    [MemberData(nameof(BrokenBundles))]
    public void ValidatorRejectsBrokenBundles(string fault, string expected)
    {
        var bundle = Bundle("colombo", From, 3);
        var days = bundle.Days.ToList();
        // The spread makes a new array, so edits below don't change the shared Support.Times.
        string[] times = [.. Times];
        switch (fault)
        {
            // Day 1 moves to From+5, leaving a gap after From.
            case "gap": days[1] = days[1] with { Date = From.AddDays(5) }; break;
            case "unsorted": (days[0], days[1]) = (days[1], days[0]); break;
            case "count": times = times[..5]; break;
            case "format": times[0] = "5:00"; break;
            // Index 2 is Dhuhr; 06:00 falls before Sunrise at 06:15.
            case "order": times[2] = "06:00"; break;
            case "schema": bundle = bundle with { SchemaVersion = 2 }; break;
        }
        // Every case assigns times to day 2; for the gap, unsorted and schema faults it is an
        // unchanged copy, so only the intended fault remains.
        days[2] = days[2] with { Times = times };

        var result = BundleValidator.Validate(bundle with { Days = days });

        Assert.False(result.IsValid);
        Assert.Contains(expected, result.ErrorSummary);
    }

    [Fact]
    public void InstallStoresDaysAndRecord_ForTheZoneInAnyCase()
    {
        using var repository = new PrayerRepository(":memory:");
        var installer = new BundleInstaller(repository, ClockAt("2027-04-01T08:00:00"), Keys.PublicPem);

        // The bundle's zone is "Colombo" while "colombo" is requested, so this install succeeds
        // only if zones match regardless of case.
        var result = installer.Install(Signed(Bundle("Colombo", From, 30)), "colombo");

        Assert.True(result.Succeeded);
        // Thirty days starting on April 1 end on From+29, April 30.
        Assert.Equal(From.AddDays(29), repository.GetDataValidUntil("colombo"));
        // Dhuhr is the third time in Support.Times, 12:10.
        Assert.Equal(new TimeOnly(12, 10), repository.GetDay("colombo", From.AddDays(3))!.Dhuhr);
        Assert.Null(repository.GetDay("colombo", From.AddDays(30)));
    }

    [Fact]
    public void InstallRefusesBadBundles_AndLeavesTheStoreUntouched()
    {
        using var repository = new PrayerRepository(":memory:");
        var installer = new BundleInstaller(repository, ClockAt("2027-04-01T08:00:00"), Keys.PublicPem);
        var other = BundleSignature.GenerateKeyPair();
        var bundle = Bundle("colombo", From, 3);

        Assert.Equal(InstallOutcome.RejectedSignature, installer.Install(bundle).Outcome);
        Assert.Equal(InstallOutcome.RejectedSignature,
            installer.Install(BundleSignature.Sign(bundle, other.PrivatePem)).Outcome);
        Assert.Equal(InstallOutcome.RejectedZoneMismatch, installer.Install(Signed(bundle), "kandy").Outcome);
        // Re-signed after the third day is dropped, so the signature passes and the shortened
        // bundle must fail validation instead.
        Assert.Equal(InstallOutcome.RejectedValidation,
            installer.Install(Signed(bundle with { Days = bundle.Days.Take(2).ToList() })).Outcome);

        // None of the four rejected installs may have written a day or a bundle row.
        Assert.Null(repository.GetDataValidUntil("colombo"));
        Assert.Null(repository.GetDay("colombo", From));
    }

    [Fact]
    public void DistrictsAreFoundByZoneIdInAnyCase()
    {
        Assert.Equal("Nuwara Eliya", Districts.ByZoneId("Nuwara-Eliya")!.Name);
        Assert.Null(Districts.ByZoneId("atlantis"));
    }
}
