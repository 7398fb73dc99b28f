/*
 * AgedFiles builds throwaway folders of files with chosen sizes and timestamps. ScanEngineTests
 * scans the two-share fixture and checks totals, cumulative and bucketed ages, extension
 * statistics, largest-file order and the order of the results. It then checks that a token
 * cancelled beforehand yields no results and logs the interruption.
 */
using QuadeNia.App.Scan;

namespace QuadeNia.App.Tests;

/// <summary>
/// Temp folders holding files with chosen sizes and last-write / last-access ages.
/// </summary>
internal static class AgedFiles
{
    public static string Folder()
    {
        // A GUID-based suffix keeps folders from separate tests and runs apart.
        string dir = Path.Combine(Path.GetTempPath(), "qa-" + Guid.NewGuid().ToString("N")[..10]);
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static void Add(string root, string relative, int size, DateTime written, DateTime accessed)
    {
        string path = Path.Combine(root, relative);
        // Creates any subfolder named in the relative path, such as archive/.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, new byte[size]);
        // Times are set after writing, since writing the bytes would overwrite them.
        File.SetLastWriteTime(path, written);
        File.SetLastAccessTime(path, accessed);
    }

    /// <summary>
    /// fs01\docs: 4 files (recent, 2 and 6 years old, one without extension in a subfolder);
    /// fs02\data: one file written 6 years ago, read 2 years ago. Listed fs02 first.
    /// </summary>
    public static List<ShareTarget> TwoShares()
    {
        // 760 days is just over two years; six years is past every threshold.
        DateTime now = DateTime.Now, recent = now.AddDays(-10), twoYears = now.AddDays(-760), sixYears = now.AddYears(-6);
        string docs = Folder(), data = Folder();
        Add(docs, "recent.txt", 100, recent, recent);
        // Old by write but read recently, so it counts toward W1Y only.
        Add(docs, "old2.pdf", 2000, twoYears, recent);
        // Upper-case extension; the test expects it grouped with old2.pdf under .pdf.
        Add(docs, "archive/old6.PDF", 5000, sixYears, sixYears);
        // No extension, so it is counted under (none).
        Add(docs, "archive/README", 300, recent, recent);
        // Six years old by write but read two years ago: every write total, yet only A1Y by
        // access.
        Add(data, "big.bin", 10000, sixYears, twoYears);
        // fs02 is listed first to show that ScanAll orders its results by server.
        return [new("fs02", "data", @"\\fs02\data", data), new("fs01", "docs", @"\\fs01\docs", docs)];
    }
}

public class ScanEngineTests
{
    [Fact]
    public void ScanAll_counts_ages_extensions_and_largest_files_per_share()
    {
        var log = new List<string>();
        int progressCalls = 0;
        // Callbacks come from parallel workers, so list adds are locked and the counter is
        // incremented atomically.
        var results = ScanEngine.ScanAll(AgedFiles.TwoShares(), 2, l => { lock (log) log.Add(l); },
            _ => Interlocked.Increment(ref progressCalls), CancellationToken.None);

        Assert.Equal(["fs01", "fs02"], results.Select(r => r.Server));
        Assert.Equal(2, progressCalls);
        Assert.Equal(2, log.Count(l => l.Contains("[OK]")));

        var docs = results[0];
        Assert.Null(docs.Error);
        Assert.Equal(4, docs.TotalFiles);
        // 100 + 2000 + 5000 + 300.
        Assert.Equal(7400, docs.TotalBytes);
        // Cumulative: the 6-year file counts in every write total, the 2-year one only in W1Y.
        Assert.Equal((7000, 2), (docs.BytesW1Y, docs.CountW1Y));
        // Only the six-year PDF is past three and five years.
        Assert.Equal((5000, 1), (docs.BytesW3Y, docs.CountW3Y));
        Assert.Equal((5000, 1), (docs.BytesW5Y, docs.CountW5Y));
        Assert.Equal((5000, 5000, 5000), (docs.BytesA1Y, docs.BytesA3Y, docs.BytesA5Y));
        // By write, the two recent files land in bucket 0, the 760-day file in bucket 4 and the
        // six-year file in bucket 7.
        Assert.Equal([2, 0, 0, 0, 1, 0, 0, 1], docs.CountWBucket);
        // By access, 100 + 2000 + 300 = 2400 are recent and only old6.PDF's 5000 is in bucket 7.
        Assert.Equal([2400, 0, 0, 0, 0, 0, 0, 5000], docs.BytesABucket);

        Assert.Equal(2, docs.Extensions[".pdf"].Count);
        // 2000 + 5000 for both PDFs, of which only the six-year file's 5000 is cold by write and
        // by access.
        Assert.Equal((7000, 5000, 5000), (docs.Extensions[".pdf"].Bytes, docs.Extensions[".pdf"].BytesColdW3Y, docs.Extensions[".pdf"].BytesColdA3Y));
        Assert.Equal(300, docs.Extensions["(none)"].Bytes);
        // Largest first: old6.PDF, old2.pdf, README, recent.txt.
        Assert.Equal([5000L, 2000, 300, 100], docs.TopFiles.Select(t => t.Size));

        var data = results[1];
        Assert.Equal((10000, 10000, 0), (data.BytesW3Y, data.BytesA1Y, data.BytesA3Y));
        // A read 760 days ago lands in access bucket 4, just as old2.pdf's write does.
        Assert.Equal(10000, data.BytesABucket[4]);
    }

    [Fact]
    public void ScanAll_with_a_cancelled_token_logs_the_interruption_and_returns()
    {
        var log = new List<string>();
        // The token is cancelled before the call, so no share is scanned.
        var results = ScanEngine.ScanAll(AgedFiles.TwoShares(), 2, log.Add, null, new CancellationToken(canceled: true));

        // Nothing comes back, not even an entry per share.
        Assert.Empty(results);
        Assert.Contains("  Scan interrompu par l'utilisateur.", log);
    }
}
