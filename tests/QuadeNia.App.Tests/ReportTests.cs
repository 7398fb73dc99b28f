/*
 * Checks the report output. The HTML page must carry its JSON data in place of a placeholder, and
 * the CSV writer must produce five or six files. Awkward names must be quoted in CSV and kept from
 * closing the page's script, numbers must keep a decimal point under a French culture, and
 * ReportData's cold, tiering and per-server figures must follow their rules. Result builds a
 * one-file result by hand so the figures can be set directly.
 */
using System.Globalization;
using QuadeNia.App.Report;
using QuadeNia.App.Scan;

namespace QuadeNia.App.Tests;

public class ReportTests
{
    private const long GiB = 1L << 30;

    private static ShareScanResult Result(string server, string share, long totalBytes)
        => new() { Server = server, Share = share, Unc = $@"\\{server}\{share}", TotalBytes = totalBytes, TotalFiles = 1 };

    [Fact]
    public void Scanned_shares_give_an_html_report_and_six_csv_files()
    {
        var results = ScanEngine.ScanAll(AgedFiles.TwoShares(), 2, null, null, CancellationToken.None);
        var data = new ReportData(results, "Client, SA");
        string basePath = Path.Combine(AgedFiles.Folder(), "Audit");

        HtmlReport.Write(basePath + ".html", data);
        string html = File.ReadAllText(basePath + ".html");
        // The placeholder must have been replaced by the data.
        Assert.DoesNotContain("__DATA__", html);
        foreach (var name in new[] { "\"TotalGB\":", "\"Cold3YWriteGB\":", "\"GapGB\":", "\"ReviewFlag\":", "\"Path\":", "\"clientName\":\"Client, SA\"" })
            Assert.Contains(name, html);

        // .pdf is read-heavy, so the sixth file is written.
        var paths = CsvWriter.WriteAll(basePath, data);
        Assert.Equal(6, paths.Count);
        Assert.All(paths, p => Assert.True(File.Exists(p)));
        Assert.EndsWith("_ReadHeavy.csv", paths[5]);
        var summary = File.ReadAllLines(paths[0]);
        // A header plus one row per share.
        Assert.Equal(3, summary.Length);
        // fs01 comes first although TwoShares lists fs02 first; 4 is its file count.
        Assert.StartsWith("fs01,docs,4,", summary[1]);
    }

    [Fact]
    public void Awkward_names_are_quoted_in_csv_files_and_stay_inside_the_report_script()
    {
        string root = AgedFiles.Folder();
        // The comma and double quotes in this name force CSV quoting.
        AgedFiles.Add(root, "a,\"b\".bin", 10, DateTime.Now, DateTime.Now);
        var results = ScanEngine.ScanAll([new("fs01", "x", @"\\fs01\x", root)], 1, null, null, CancellationToken.None);
        // 1.5 GiB, expected in the summary as 1.5.
        results.Add(Result("fs02", "y", GiB + GiB / 2));
        // A share name that would end the page's inline script if written raw.
        results.Add(Result("fs03", "</script><b>", 0));
        string basePath = Path.Combine(root, "Audit");

        // The share name must not close the page's data script.
        HtmlReport.Write(basePath + ".html", new ReportData(results, ""));
        Assert.DoesNotContain("</script><b>", File.ReadAllText(basePath + ".html"));

        var culture = CultureInfo.CurrentCulture;
        // French formatting would write 1,5; the row check below expects 1.5. The finally block
        // restores the culture for other tests.
        CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
        List<string> paths;
        try { paths = CsvWriter.WriteAll(basePath, new ReportData(results, "")); }
        finally { CultureInfo.CurrentCulture = culture; }

        // Only five files here, since the read-heavy file is not written for these results.
        Assert.Equal(5, paths.Count);
        // Row 2 is fs02, after fs01: one file and 1.5 with a point.
        Assert.StartsWith("fs02,y,1,1.5,", File.ReadAllLines(paths[0])[2]);
        // Inner quotes doubled and the whole field quoted, as CSV requires for a comma.
        string quoted = "\"" + Path.Combine(root, "a,\"\"b\"\".bin") + "\",";
        Assert.StartsWith(quoted, File.ReadAllLines(paths[3])[1]);
    }

    [Fact]
    public void Figures_follow_the_cold_tiering_and_server_rules()
    {
        // Cold means buckets 5..7 (older than three years); bucket 4 stays out.
        var a = Result("FS01", "a", 1000);
        // Write buckets 5, 6 and 7 sum to 900, the expected cold-by-write total; bucket 4's 100
        // stays out.
        a.BytesWBucket[4] = 100; a.BytesWBucket[5] = 200; a.BytesWBucket[6] = 300; a.BytesWBucket[7] = 400;
        // 400 of the 1000 bytes are old by access.
        a.BytesABucket[7] = 400;
        a.Extensions[".pdf"] = new ExtStat { Count = 1, Bytes = 300, BytesColdW3Y = 200, BytesColdA3Y = 120 };
        var b = Result("fs01", "b", 0);
        var d = new ReportData([a, b], "");

        Assert.Equal((900, 400), (d.TotalColdW, d.TotalColdA));
        // 40% cold by access less 12% read-heavy gives 28.
        Assert.Equal(12, d.ReadHeavyHaircutPct);
        Assert.Equal(28, d.SuggestedTieringPct);
        // Servers are one when only the case differs.
        Assert.Equal((1, 2), (d.ServerCount, d.ShareCount));
        // The per-server breakdown holds that single server with both shares.
        Assert.Equal(2, Assert.Single(d.ByServer).ShareCount);

        // All data cold by access is clamped to 95%.
        var all = Result("fs03", "c", 1000);
        // All 1000 of 1000 bytes are old by access, which is 100% before the clamp.
        all.BytesABucket[7] = 1000;
        Assert.Equal(95, new ReportData([all], "").SuggestedTieringPct);
    }
}
