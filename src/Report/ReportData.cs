/*
 * Turns a list of per-share scan results into report-ready totals and row lists, all computed once
 * in the constructor. Each result's eight age buckets for last-write time (W) and last-access time
 * (A) are summed. Buckets 5 to 7 (3 years and older) give the cold totals, and case-insensitive
 * per-extension sums give the read-heavy deduction behind the suggested tiering percentage. Byte
 * values are converted to GiB and rounded here, so the row records carry finished numbers.
 */
using QuadeNia.App.Scan;

namespace QuadeNia.App.Report;

public sealed class ReportData
{
    /// <summary>
    /// The slug and label arrays are parallel and share their index with the bucket arrays, so
    /// index 5 is "3y_4y" and indexes 5 to 7 cover 3 years and older.
    /// </summary>
    public static readonly string[] BucketSlugs = { "lt_1m", "1m_6m", "6m_1y", "1y_2y", "2y_3y", "3y_4y", "4y_5y", "gte_5y" };
    public static readonly string[] BucketLabelsFr = { "< 1 mois", "1-6 mois", "6 mois-1 an", "1-2 ans", "2-3 ans", "3-4 ans", "4-5 ans", ">= 5 ans" };

    public string ClientName { get; }
    public string GeneratedDate { get; }
    public IReadOnlyList<ShareScanResult> Results { get; }

    public long TotalBytes { get; }
    public long TotalFiles { get; }
    public int ServerCount { get; }
    public int ShareCount { get; }
    public long AvgFileSize { get; }

    /// <summary>
    /// These arrays have a fixed length of 8, and the constructor assumes every result's bucket
    /// arrays have at least 8 entries.
    /// </summary>
    public long[] BucketBytesW { get; } = new long[8];
    public long[] BucketCountW { get; } = new long[8];
    public long[] BucketBytesA { get; } = new long[8];
    public long[] BucketCountA { get; } = new long[8];

    public long TotalColdW { get; }
    public long TotalColdA { get; }
    public double ColdWGB { get; }
    public double ColdAGB { get; }
    public double ColdWPct { get; }
    public double ColdAPct { get; }
    public double GapGB { get; }
    public double TotalGB { get; }

    public double ReadHeavyHaircutPct { get; }
    public int SuggestedTieringPct { get; }
    public bool LastAccessDisabledHint { get; }

    public List<SummaryRow> Summary { get; } = new();
    public List<ByServerRow> ByServer { get; } = new();
    public List<ExtensionRow> Extensions { get; } = new();
    public List<TopFileRow> TopFiles { get; } = new();
    public List<ReadHeavyRow> ReadHeavy { get; } = new();

    public ReportData(IReadOnlyList<ShareScanResult> results, string clientName)
    {
        Results = results;
        ClientName = clientName ?? "";
        // Local time when the report object is built, not when the scans ran.
        GeneratedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        foreach (var r in results)
        {
            for (int i = 0; i < 8; i++)
            {
                BucketBytesW[i] += r.BytesWBucket[i];
                BucketCountW[i] += r.CountWBucket[i];
                BucketBytesA[i] += r.BytesABucket[i];
                BucketCountA[i] += r.CountABucket[i];
            }
        }

        TotalBytes = results.Sum(r => r.TotalBytes);
        TotalFiles = results.Sum(r => r.TotalFiles);
        // With no files the average is 0 rather than a division by zero; for example, 1000 bytes
        // over 3 files gives 333.33, which rounds to 333.
        AvgFileSize = TotalFiles > 0 ? (long)Math.Round((double)TotalBytes / TotalFiles) : 0;
        TotalGB = Round2(TotalBytes / GiB);
        TotalColdW = BucketBytesW[5] + BucketBytesW[6] + BucketBytesW[7];
        TotalColdA = BucketBytesA[5] + BucketBytesA[6] + BucketBytesA[7];
        ColdWGB = Round2(TotalColdW / GiB);
        ColdAGB = Round2(TotalColdA / GiB);
        ColdWPct = TotalBytes > 0 ? Round1(TotalColdW / (double)TotalBytes * 100) : 0;
        ColdAPct = TotalBytes > 0 ? Round1(TotalColdA / (double)TotalBytes * 100) : 0;
        // Positive when more bytes are old by write date than by access date, meaning files
        // written long ago but read more recently.
        GapGB = Round2((TotalColdW - TotalColdA) / GiB);

        // Extensions
        var extAll = new Dictionary<string, ExtStat>(StringComparer.OrdinalIgnoreCase);
        foreach (var r in results)
            foreach (var kv in r.Extensions) {
                // Keys merge case-insensitively, so ".PDF" and ".pdf" from different shares land
                // in one entry under the first spelling seen.
                if (!extAll.TryGetValue(kv.Key, out var e)) extAll[kv.Key] = e = new ExtStat();
                e.Count += kv.Value.Count; e.Bytes += kv.Value.Bytes;
                e.BytesColdW3Y += kv.Value.BytesColdW3Y; e.BytesColdA3Y += kv.Value.BytesColdA3Y;
            }

        long readHeavyColdBytes = 0;
        foreach (var kv in extAll)
            if (ReadHeavyExts.Contains(kv.Key)) readHeavyColdBytes += Math.Min(kv.Value.BytesColdA3Y, kv.Value.BytesColdW3Y);

        double rawOld = TotalBytes > 0 ? TotalColdA / (double)TotalBytes : 0;
        double readHeavyShare = TotalBytes > 0 ? readHeavyColdBytes / (double)TotalBytes : 0;
        ReadHeavyHaircutPct = Round1(readHeavyShare * 100);
        // Access-cold share minus read-heavy cold share, clamped to 0..0.95. For example, with 100
        // GB in total, 40 GB access-cold and 10 GB read-heavy cold, the result is 0.4 - 0.1 = 0.3,
        // giving 30. The suggestion never exceeds 95.
        double adj = rawOld - readHeavyShare;
        if (adj < 0) adj = 0;
        if (adj > 0.95) adj = 0.95;
        SuggestedTieringPct = (int)Math.Round(adj * 100);
        // True when the write-cold and access-cold sizes differ by less than 5% of write-cold. For
        // example, 100 and 97 GB differ by 3 < 5. It is false whenever nothing is write-cold.
        LastAccessDisabledHint = ColdWGB > 0 && Math.Abs(ColdWGB - ColdAGB) < ColdWGB * 0.05;

        // Servers are counted case-insensitively, while every result counts as a share, duplicates
        // included.
        ServerCount = results.Select(r => r.Server).Distinct(StringComparer.OrdinalIgnoreCase).Count();
        ShareCount = results.Count;

        // Summary rows
        foreach (var r in results.OrderBy(r => r.Server).ThenBy(r => r.Share))
        {
            // Rows are ordered with the default string comparer, not the case-insensitive one used
            // for counting and grouping.
            double w3Pct = r.TotalBytes > 0 ? Round1(r.BytesW3Y / (double)r.TotalBytes * 100) : 0;
            double a3Pct = r.TotalBytes > 0 ? Round1(r.BytesA3Y / (double)r.TotalBytes * 100) : 0;
            Summary.Add(new SummaryRow(
                r.Server, r.Share, r.TotalFiles,
                Round2(r.TotalBytes / GiB), Round2(r.BytesW1Y / GiB), Round2(r.BytesW3Y / GiB),
                Round2(r.BytesW5Y / GiB), Round2(r.BytesA3Y / GiB),
                w3Pct, a3Pct, Round2((r.BytesW3Y - r.BytesA3Y) / GiB),
                r.DurationSec, r.Error));
        }

        // The group key keeps the first spelling of the server name encountered.
        foreach (var g in results.GroupBy(r => r.Server, StringComparer.OrdinalIgnoreCase))
        {
            long bytes = g.Sum(r => r.TotalBytes);
            long cw = g.Sum(r => r.BytesW3Y);
            long ca = g.Sum(r => r.BytesA3Y);
            ByServer.Add(new ByServerRow(g.Key, g.Count(), g.Sum(r => r.TotalFiles), Round2(bytes / GiB), Round2(cw / GiB), Round2(ca / GiB), bytes > 0 ? Round1(cw / (double)bytes * 100) : 0, bytes > 0 ? Round1(ca / (double)bytes * 100) : 0));
        }
        // Sorted descending on the already-rounded GiB value; List.Sort is unstable, so ties have
        // no fixed order.
        ByServer.Sort((a, b) => b.TotalGB.CompareTo(a.TotalGB));

        // Keeps the 50 largest extensions by raw bytes; the read-heavy column is "YES" or empty.
        Extensions.AddRange(extAll.OrderByDescending(kv => kv.Value.Bytes).Take(50)
            .Select(kv => new ExtensionRow(kv.Key, kv.Value.Count, Round2(kv.Value.Bytes / GiB), Round2(kv.Value.BytesColdW3Y / GiB), Round2(kv.Value.BytesColdA3Y / GiB), ReadHeavyExts.Contains(kv.Key) ? "YES" : "", kv.Value.Bytes)));

        // Merges each share's top-file list and keeps the 100 largest overall, with GiB to three
        // decimals because single files are small.
        TopFiles.AddRange(results.SelectMany(r => r.TopFiles).OrderByDescending(t => t.Size).Take(100)
            .Select(t => new TopFileRow(t.Path, Round3(t.Size / GiB), t.Size, t.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss"), t.LastAccessTime.ToString("yyyy-MM-dd HH:mm:ss"))));

        ReadHeavy.AddRange(extAll.Where(kv => ReadHeavyExts.Contains(kv.Key))
            .Select(kv => {
                // Haircut is write-cold minus access-cold bytes and is negative when access-cold
                // is larger. For example, 2 GiB write-cold and 0.5 GiB access-cold give 1.5 GiB,
                // which exceeds 1 GiB and is flagged.
                long w = kv.Value.BytesColdW3Y, a = kv.Value.BytesColdA3Y, haircut = w - a;
                return new ReadHeavyRow(kv.Key, kv.Value.Count, Round2(kv.Value.Bytes / GiB), Round2(w / GiB), Round2(a / GiB), Round2(haircut / GiB),
                    haircut > GiB ? "CHECK - probably hot" : "", haircut);
            })
            .OrderByDescending(r => r.Cold3YWriteGB));
    }

    /// <summary>
    /// Entries include the leading dot and match case-insensitively, as the merged extension keys
    /// do.
    /// </summary>
    public static readonly HashSet<string> ReadHeavyExts = new(StringComparer.OrdinalIgnoreCase) {
        ".png",".jpg",".jpeg",".gif",".bmp",".tiff",".tif",".webp",".svg",".ico",".eps",
        ".ai",".psd",".pdf",".dwg",".dxf",".stl",".step",".stp",".iges",".igs",".3ds",
        ".obj",".skp",".dotx",".dotm",".pot",".potx",".xltx",".xltm"
    };

    /// <summary>
    /// Every "GB" value in the report is binary, 2^30 bytes.
    /// </summary>
    internal const double GiB = 1024.0 * 1024.0 * 1024.0;
    /// <summary>
    /// Math.Round with a digit count rounds midpoints to even, so 0.25 becomes 0.2.
    /// </summary>
    private static double Round1(double v) => Math.Round(v, 1);
    private static double Round2(double v) => Math.Round(v, 2);
    private static double Round3(double v) => Math.Round(v, 3);
}

/* Report rows: positional, in the order ReportData passes them; CsvWriter and the page's script
   read them by these names. */
public sealed record SummaryRow(
    string Server, string Share, long TotalFiles, double TotalGB,
    double Older1YWriteGB, double Older3YWriteGB, double Older5YWriteGB, double Older3YAccessGB,
    double ColdRatio3YWritePct, double ColdRatio3YAccessPct, double WriteAccessGap3YGB,
    double ScanSec, string? Error);

/// <summary>
/// Percentages are relative to that server's own total bytes.
/// </summary>
public sealed record ByServerRow(
    string Server, int ShareCount, long TotalFiles, double TotalGB,
    double Cold3YWriteGB, double Cold3YAccessGB, double ColdRatioWritePct, double ColdRatioAccessPct);

public sealed record ExtensionRow(
    string Extension, long Count, double SizeGB, double Cold3YWriteGB, double Cold3YAccessGB,
    string ReadHeavy, long SizeBytes);

public sealed record TopFileRow(
    string Path, double SizeGB, long SizeBytes, string LastWriteTime, string LastAccessTime);

/// <summary>
/// GapGB is the rounded form of GapBytes.
/// </summary>
public sealed record ReadHeavyRow(
    string Extension, long Count, double TotalGB, double Cold3YWriteGB, double Cold3YAccessGB,
    double GapGB, string ReviewFlag, long GapBytes);
