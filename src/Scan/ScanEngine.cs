/*
 * Walks file shares in parallel and tallies, per share, file counts and byte totals by extension
 * and by last-write and last-access age, keeping the largest files. ScanAll runs ScanShare for
 * each target on worker threads, collects the results and reports each completion through optional
 * log and progress callbacks. ScanShare pulls paths lazily from EnumerateFilesSafe, a stack-based
 * directory walk, reads each file's metadata once and updates cumulative age counters, mutually
 * exclusive age buckets, extension statistics and a bounded top-size list. One cancellation token
 * is checked in all three stages.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;

namespace QuadeNia.App.Scan;

/// <summary>
/// Parallel scan engine.
/// Each share is walked depth-first by EnumerateFilesSafe + FileInfo.
/// The 20 largest files per share are kept in a fixed-size list so peak memory stays flat even
/// on multi-million-file shares.
/// </summary>
internal static class ScanEngine
{
    /// <summary>
    /// These are ascending day thresholds that each scan turns into descending date cut-offs. Seven
    /// edges give eight buckets, and the last bucket covers everything older than 1825 days.
    /// </summary>
    private static readonly int[] BucketEdgeDays = new[]
    {
        30,               // [0, .. 30)
        182,              // [30, .. 182)         6m
        365,              // [182, .. 365)        12m
        730,              // [365, .. 730)        2y
        1095,             // [730, .. 1095)       3y
        1460,             // [1095, .. 1460)      4y
        1825,             // [1460, .. 1825)      5y
    };

    public const int DefaultMaxParallel = 8;

    public sealed record Progress(int Completed, int Total, ShareScanResult Result);

    /// <summary>
    /// Returns whatever results finished, sorted by server then share, because the bag's order
    /// depends on which worker finished first. The log and progress callbacks run on worker threads
    /// and may be called concurrently.
    /// </summary>
    public static List<ShareScanResult> ScanAll(
        IReadOnlyList<ShareTarget> targets,
        int maxParallel,
        Action<string>? log,
        Action<Progress>? onProgress,
        CancellationToken ct)
    {
        var results = new ConcurrentBag<ShareScanResult>();
        int completed = 0;
        int total = targets.Count;
        var po = new ParallelOptions
        {
            MaxDegreeOfParallelism = Math.Max(1, maxParallel),
            CancellationToken = ct,
        };
        try
        {
            Parallel.ForEach(targets, po, target =>
            {
                ct.ThrowIfCancellationRequested();
                var r = ScanShare(target, ct);
                results.Add(r);
                // Interlocked.Increment gives every progress report a distinct completed count
                // from 1 to total, even when shares finish at the same moment.
                int n = Interlocked.Increment(ref completed);
                if (r.Error is not null)
                    log?.Invoke($"  [FAIL] {r.Server}\\{r.Share} — {r.Error}");
                else
                    log?.Invoke($"  [OK]   {r.Server}\\{r.Share} — {r.TotalFiles:N0} fichiers, {r.TotalBytes / Report.ReportData.GiB:N2} Go, {r.DurationSec:N1}s");
                onProgress?.Invoke(new Progress(n, total, r));
            });
        }
        catch (OperationCanceledException)
        {
            log?.Invoke("  Scan interrompu par l'utilisateur.");
        }
        return results.OrderBy(r => r.Server).ThenBy(r => r.Share).ToList();
    }

    /// <summary>
    /// Failures during the walk, cancellation included, do not escape. They are recorded in Error,
    /// the counters keep what was tallied so far, and TopFiles stays empty because it is only
    /// filled after the walk completes.
    /// </summary>
    public static ShareScanResult ScanShare(ShareTarget target, CancellationToken ct)
    {
        var sw = Stopwatch.StartNew();
        DateTime now = DateTime.Now;
        DateTime older1Y = now.AddYears(-1);
        DateTime older3Y = now.AddYears(-3);
        DateTime older5Y = now.AddYears(-5);

        // Precompute the age-bucket cut-offs so the per-file inner loop is a short compare-loop.
        DateTime[] bucketCuts = new DateTime[BucketEdgeDays.Length];
        for (int i = 0; i < bucketCuts.Length; i++)
            bucketCuts[i] = now.AddDays(-BucketEdgeDays[i]);

        var r = new ShareScanResult
        {
            Server = target.Server,
            Share  = target.Share,
            Unc    = target.Unc,
        };

        const int TopN = 20;
        var topList = new List<TopFileEntry>(TopN);

        try
        {
            foreach (var path in EnumerateFilesSafe(target.Root, ct))
            {
                ct.ThrowIfCancellationRequested();
                try
                {
                    // All metadata is read before any counter changes, so a file whose metadata
                    // read throws is skipped without skewing the totals.
                    var fi = new FileInfo(path);
                    long size  = fi.Length;
                    DateTime mtime = fi.LastWriteTime;
                    DateTime atime = fi.LastAccessTime;
                    // Extension includes the dot and is lowercased, so .PDF and .pdf share one
                    // entry; files without one are grouped under (none).
                    string ext = fi.Extension.ToLowerInvariant();
                    if (string.IsNullOrEmpty(ext)) ext = "(none)";

                    r.TotalFiles++;
                    r.TotalBytes += size;

                    // Write-axis cumulative
                    if (mtime < older1Y) { r.BytesW1Y += size; r.CountW1Y++; }
                    if (mtime < older3Y) { r.BytesW3Y += size; r.CountW3Y++; }
                    if (mtime < older5Y) { r.BytesW5Y += size; r.CountW5Y++; }

                    // Access-axis cumulative
                    if (atime < older1Y) { r.BytesA1Y += size; r.CountA1Y++; }
                    if (atime < older3Y) { r.BytesA3Y += size; r.CountA3Y++; }
                    if (atime < older5Y) { r.BytesA5Y += size; r.CountA5Y++; }

                    // Per-bucket (mutually exclusive)
                    int bIdxW = AgeBucketIndex(mtime, bucketCuts);
                    r.BytesWBucket[bIdxW] += size; r.CountWBucket[bIdxW]++;
                    int bIdxA = AgeBucketIndex(atime, bucketCuts);
                    r.BytesABucket[bIdxA] += size; r.CountABucket[bIdxA]++;

                    // Each holds the file size only when the file is older than three years on
                    // that axis, so the extension totals can add it without a branch.
                    long cold3Write  = mtime < older3Y ? size : 0L;
                    long cold3Access = atime < older3Y ? size : 0L;

                    if (r.Extensions.TryGetValue(ext, out var st))
                    {
                        st.Count++;
                        st.Bytes += size;
                        st.BytesColdW3Y += cold3Write;
                        st.BytesColdA3Y += cold3Access;
                    }
                    else
                    {
                        r.Extensions[ext] = new ExtStat
                        {
                            Count = 1,
                            Bytes = size,
                            BytesColdW3Y = cold3Write,
                            BytesColdA3Y = cold3Access,
                        };
                    }

                    // Keeps at most TopN entries. Until the list is full every file is added.
                    // After that, a linear scan finds the smallest entry, and it is replaced only
                    // when the new file is strictly larger, so on equal sizes the earlier file
                    // stays.
                    if (topList.Count < TopN)
                    {
                        topList.Add(new TopFileEntry(path, size, mtime, atime));
                    }
                    else
                    {
                        int minIdx = 0; long minVal = topList[0].Size;
                        for (int i = 1; i < topList.Count; i++)
                        {
                            if (topList[i].Size < minVal) { minVal = topList[i].Size; minIdx = i; }
                        }
                        if (size > minVal)
                            topList[minIdx] = new TopFileEntry(path, size, mtime, atime);
                    }
                }
                catch
                {
                    // Per-file errors are tolerated.
                }
            }
            foreach (var t in topList.OrderByDescending(t => t.Size)) r.TopFiles.Add(t);
        }
        catch (OperationCanceledException)
        {
            r.Error = "annulé";
        }
        catch (Exception ex)
        {
            r.Error = ex.Message;
        }

        sw.Stop();
        r.DurationSec = Math.Round(sw.Elapsed.TotalSeconds, 1);
        return r;
    }

    /// <summary>
    /// Cut-offs run from newest to oldest, so the first one the timestamp reaches picks the bucket.
    /// A file 400 days old is older than the 30, 182 and 365-day cut-offs but not the 730-day one,
    /// giving index 3. Anything past 1825 days returns 7, and a future timestamp returns 0.
    /// </summary>
    private static int AgeBucketIndex(DateTime ts, DateTime[] cuts)
    {
        for (int i = 0; i < cuts.Length; i++)
            if (ts >= cuts[i]) return i;
        return cuts.Length;
    }

    /// <summary>Depth-first traversal that skips unreadable directories and reparse points instead of aborting.</summary>
    private static IEnumerable<string> EnumerateFilesSafe(string root, CancellationToken ct)
    {
        // The iterator body runs lazily as the caller pulls paths. A directory's files are all
        // yielded before its subdirectories are listed, and because the stack is last-in
        // first-out, the last subdirectory pushed is walked next.
        var stack = new Stack<string>();
        stack.Push(root);
        while (stack.Count > 0)
        {
            ct.ThrowIfCancellationRequested();
            string dir = stack.Pop();

            IEnumerator<string>? enumerator = null;
            try { enumerator = Directory.EnumerateFiles(dir).GetEnumerator(); } catch { }
            if (enumerator is not null)
            {
                // Disposed when the listing ends, fails, is cancelled or the walk is abandoned.
                using var listing = enumerator;
                while (true)
                {
                    string f;
                    // A failure partway through a listing ends that directory's files early, while
                    // its subdirectories are still listed below.
                    try { if (!enumerator.MoveNext()) break; f = enumerator.Current; }
                    catch { break; }
                    yield return f;
                }
            }

            string[] subdirs;
            try { subdirs = Directory.GetDirectories(dir); }
            catch { continue; }
            foreach (var sub in subdirs)
            {
                try
                {
                    var attr = File.GetAttributes(sub);
                    // Junctions and symbolic links are not followed, which keeps the walk out of
                    // cycles; only subdirectories are checked, never the root itself.
                    if ((attr & FileAttributes.ReparsePoint) != 0) continue;
                }
                catch { continue; }
                stack.Push(sub);
            }
        }
    }
}
