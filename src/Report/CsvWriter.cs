/*
 * Exports a ReportData snapshot as a set of comma-separated files that share one base path, one
 * file per table. WriteAll maps each table to a header array and a sequence of string rows,
 * turning numbers into text through the invariant-culture N overloads. It hands each table to
 * Write, which escapes every field, joins the rows and writes the file. The returned list holds
 * each written path in write order.
 */
using System.Globalization;
using System.Text;

namespace QuadeNia.App.Report;

/// <summary>
/// Minimalist CSV export — one header row, one row per entity. RFC 4180 escaping.
/// </summary>
public static class CsvWriter
{
    /// <summary>
    /// Writes five files unconditionally and a sixth only when read-heavy rows exist, overwriting
    /// any existing file at a target path. Each name is the base path plus a suffix, so a base of
    /// reports/run gives reports/run_Summary.csv.
    /// </summary>
    public static List<string> WriteAll(string basePath, ReportData d)
    {
        var written = new List<string>();

        written.Add(Write(basePath + "_Summary.csv",
            new[] { "Server","Share","TotalFiles","TotalGB",
                    "Older1Y_Write_GB","Older3Y_Write_GB","Older5Y_Write_GB",
                    "Older3Y_Access_GB",
                    "ColdRatio3Y_Write_Pct","ColdRatio3Y_Access_Pct",
                    "WriteAccessGap3Y_GB","ScanSec","Error" },
            d.Summary.Select(r => new[] {
                r.Server, r.Share, N(r.TotalFiles), N(r.TotalGB),
                N(r.Older1YWriteGB), N(r.Older3YWriteGB), N(r.Older5YWriteGB),
                N(r.Older3YAccessGB),
                N(r.ColdRatio3YWritePct), N(r.ColdRatio3YAccessPct),
                N(r.WriteAccessGap3YGB), N(r.ScanSec), r.Error ?? "",
            })));

        written.Add(Write(basePath + "_ByServer.csv",
            new[] { "Server","ShareCount","TotalFiles","TotalGB",
                    "Cold3Y_Write_GB","Cold3Y_Access_GB",
                    "ColdRatio_Write_Pct","ColdRatio_Access_Pct" },
            d.ByServer.Select(r => new[] {
                r.Server, N(r.ShareCount), N(r.TotalFiles), N(r.TotalGB),
                N(r.Cold3YWriteGB), N(r.Cold3YAccessGB),
                N(r.ColdRatioWritePct), N(r.ColdRatioAccessPct),
            })));

        written.Add(Write(basePath + "_Extensions.csv",
            new[] { "Extension","Count","SizeGB","Cold3Y_Write_GB","Cold3Y_Access_GB","ReadHeavy","SizeBytes" },
            d.Extensions.Select(r => new[] {
                r.Extension, N(r.Count), N(r.SizeGB),
                N(r.Cold3YWriteGB), N(r.Cold3YAccessGB),
                r.ReadHeavy, N(r.SizeBytes),
            })));

        written.Add(Write(basePath + "_TopFiles.csv",
            new[] { "Path","SizeGB","SizeBytes","LastWriteTime","LastAccessTime" },
            d.TopFiles.Select(r => new[] {
                r.Path, N(r.SizeGB), N(r.SizeBytes), r.LastWriteTime, r.LastAccessTime,
            })));

        // Always emits eight rows, one per age bucket, so the label list and the four bucket
        // arrays must each hold at least eight entries. The gigabyte columns divide bytes by
        // ReportData.GiB and round to two decimals, and the raw byte count sits beside them for
        // exact sums.
        written.Add(Write(basePath + "_AgeBuckets.csv",
            new[] { "Bucket","Write_Files","Write_GB","Write_Bytes","Access_Files","Access_GB","Access_Bytes" },
            Enumerable.Range(0, 8).Select(i => new[] {
                ReportData.BucketLabelsFr[i],
                N(d.BucketCountW[i]),
                N(Math.Round(d.BucketBytesW[i]/ReportData.GiB, 2)), N(d.BucketBytesW[i]),
                N(d.BucketCountA[i]),
                N(Math.Round(d.BucketBytesA[i]/ReportData.GiB, 2)), N(d.BucketBytesA[i]),
            })));

        if (d.ReadHeavy.Count > 0)
        {
            written.Add(Write(basePath + "_ReadHeavy.csv",
                new[] { "Extension","Count","TotalGB","Cold3Y_Write_GB","Cold3Y_Access_GB","GapGB","ReviewFlag","GapBytes" },
                d.ReadHeavy.Select(r => new[] {
                    r.Extension, N(r.Count), N(r.TotalGB),
                    N(r.Cold3YWriteGB), N(r.Cold3YAccessGB), N(r.GapGB), r.ReviewFlag, N(r.GapBytes),
                })));
        }
        return written;
    }

    private static string Write(string path, string[] header, IEnumerable<string[]> rows)
    {
        var sb = new StringBuilder();
        sb.AppendLine(string.Join(",", header.Select(Escape)));
        foreach (var row in rows)
            sb.AppendLine(string.Join(",", row.Select(Escape)));

        // UTF-8 BOM at the start so Excel decodes accented characters.
        File.WriteAllText(path, sb.ToString(), new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
        return path;
    }

    /// <summary>
    /// Invariant culture keeps a dot as the decimal separator whatever the machine locale; a locale
    /// comma would be read as an extra field separator.
    /// </summary>
    private static string N(double v)    => v.ToString(CultureInfo.InvariantCulture);
    private static string N(long v)      => v.ToString(CultureInfo.InvariantCulture);
    private static string N(int v)       => v.ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// Quotes a field only when it holds a comma, a double quote or a line break, doubling inner
    /// quotes: say "hi", ok becomes "say ""hi"", ok". A null field becomes empty.
    /// </summary>
    private static string Escape(string? field)
    {
        var s = field ?? "";
        if (s.Contains(',') || s.Contains('"') || s.Contains('\n') || s.Contains('\r'))
            return "\"" + s.Replace("\"", "\"\"") + "\"";
        return s;
    }
}
