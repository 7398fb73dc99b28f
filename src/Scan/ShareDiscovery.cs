using System.Runtime.Versioning;
using QuadeNia.App.Platform;

namespace QuadeNia.App.Scan;

public static class ShareDiscoveryFactory
{
    /// <summary>
    /// Any platform other than Windows falls through to the Mac discovery.
    /// </summary>
    public static IShareDiscovery Create()
    {
        if (OperatingSystem.IsWindows())
            return CreateWindows();
        return new MacShareDiscovery();
    }

    /// <summary>
    /// Kept in its own method so the Windows-only type is referenced only behind the
    /// OperatingSystem.IsWindows check.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private static IShareDiscovery CreateWindows() => new WindowsShareDiscovery();
}

/// Statistiques par extension.
public sealed class ExtStat
{
    /// <summary>
    /// Plain fields so scan code can increment them in place.
    /// </summary>
    public long Count;
    public long Bytes;
    public long BytesColdW3Y;
    public long BytesColdA3Y;
}

/// <summary>
/// Age totals are cumulative: a file counted in W5Y is also counted in W3Y and W1Y when old enough;
/// W is modification time, A is last access.
/// </summary>
public sealed class ShareScanResult
{
    public required string Server { get; init; }
    public required string Share { get; init; }
    public required string Unc { get; init; }
    public long TotalFiles;
    public long TotalBytes;

    public long BytesW1Y, CountW1Y;
    public long BytesW3Y, CountW3Y;
    public long BytesW5Y, CountW5Y;
    public long BytesA1Y, CountA1Y;
    public long BytesA3Y, CountA3Y;
    public long BytesA5Y, CountA5Y;

    /// <summary>
    /// Eight buckets per axis; the byte and count arrays are indexed in parallel.
    /// </summary>
    public readonly long[] BytesWBucket = new long[8];
    public readonly long[] CountWBucket = new long[8];
    public readonly long[] BytesABucket = new long[8];
    public readonly long[] CountABucket = new long[8];

    /* Répartition par extension. */
    public readonly Dictionary<string, ExtStat> Extensions
        = new(StringComparer.OrdinalIgnoreCase);

    /* Plus gros fichiers. */
    public readonly List<TopFileEntry> TopFiles = [];

    public double DurationSec;
    public string? Error;
}

/// <summary>
/// One share to scan: Unc is \\server\share, Root the local folder the engine walks (the UNC
/// path itself on Windows, a mount point elsewhere). Lists show it by its UNC path.
/// </summary>
public sealed record ShareTarget(string Server, string Share, string Unc, string Root)
{
    public override string ToString() => Unc;
}

/// <summary>
/// One of the largest files of a share, with its local timestamps.
/// </summary>
public sealed record TopFileEntry(string Path, long Size, DateTime LastWriteTime, DateTime LastAccessTime);
