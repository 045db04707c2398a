/*
 * Tests parsing of the hadith CSV, the daily pick from the embedded collection, and the choice of
 * adhan audio file from a folder, including the fallbacks.
 */
using PrayerWidget.Core.Adhan;
using PrayerWidget.Core.Hadith;
using PrayerWidget.Core.Model;

namespace PrayerWidget.Core.Tests;

public sealed class HadithAndAdhanTests
{
    [Fact]
    public void HadithCsvParses_AndTheEmbeddedCollectionGivesOneADay()
    {
        var entries = HadithCsv.Parse("id,text,source\n1,Be kind,Muslim 1\n");
        Assert.Equal(new HadithEntry(1, "Be kind", "Muslim 1"), Assert.Single(entries));

        var day = new DateOnly(2027, 4, 1);
        var hadith = HadithLibrary.ForDate(day);

        Assert.Contains(hadith, HadithLibrary.All);
        // The same date must give the same entry each time.
        Assert.Equal(hadith, HadithLibrary.ForDate(day));
        // Some embedded text contains a comma, so the embedded CSV must be read with quoting
        // intact.
        Assert.Contains(HadithLibrary.All, h => h.Text.Contains(',') && h.Source == "Sahih al-Bukhari 1");
    }

    [Fact]
    public void HadithCsvHandlesQuotesLineEndsAndBlankLines()
    {
        // Mixed CRLF and LF endings, blank lines to skip, doubled quotes inside a quoted field,
        // and a space after a comma that the expected source does not keep.
        var entries = HadithCsv.Parse("id,text,source\r\n\r\n2,\"Say \"\"peace\"\", then speak\",Tirmidhi 2699\r\n\n3,Smile, Tirmidhi 1956");

        Assert.Equal(
            [new HadithEntry(2, "Say \"peace\", then speak", "Tirmidhi 2699"), new HadithEntry(3, "Smile", "Tirmidhi 1956")],
            entries);
        // An unquoted comma in the text gives four fields, which must throw.
        Assert.Throws<FormatException>(() => HadithCsv.Parse("id,text,source\n4,a, b,Muslim 4\n"));
    }

    [Fact]
    public void AdhanFilePerCue_FallingBackToTheMainFile_OrNullWithoutAudio()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            // An empty folder has no audio, so no file is returned.
            Assert.Null(AdhanFileResolver.Resolve(folder, fajr: false));

            File.WriteAllText(Path.Combine(folder, "adhan.mp3"), "");
            // The non-audio file must be ignored.
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "");
            Assert.EndsWith("adhan.mp3", AdhanFileResolver.Resolve(folder, new AdhanCue(Prayer.Fajr, default).IsFajr));

            // Once a Fajr-specific file exists, Fajr uses it while every other prayer keeps
            // adhan.mp3.
            File.WriteAllText(Path.Combine(folder, "adhan-fajr.wav"), "");
            Assert.EndsWith("adhan-fajr.wav", AdhanFileResolver.Resolve(folder, new AdhanCue(Prayer.Fajr, default).IsFajr));
            Assert.EndsWith("adhan.mp3", AdhanFileResolver.Resolve(folder, new AdhanCue(Prayer.Asr, default).IsFajr));
        }
        finally
        {
            Directory.Delete(folder, recursive: true);
        }
    }
}
