using System.Text.RegularExpressions;
using QuadeNia.App.Scan;
using QuadeNia.App.Views;

namespace QuadeNia.App.Platform;

/// <summary>
/// macOS (and every other non-Windows system): `smbutil view` lists the shares, `mount_smbfs`
/// mounts each disk share under the temp directory, and the mount point is walked.
/// </summary>
public sealed partial class MacShareDiscovery : IShareDiscovery
{
    public async Task<IReadOnlyList<ShareTarget>> DiscoverAsync(ServerEntry server, Action<string>? log, CancellationToken ct)
    {
        string host = server.Host;
        // An empty username is an anonymous (guest) connection; otherwise both parts are
        // URL-escaped so that ':', '@' or '/' in them cannot break the URL.
        string auth = string.IsNullOrEmpty(server.Username)
            ? ""
            : $"{Uri.EscapeDataString(server.Username)}:{Uri.EscapeDataString(server.Password)}@";

        var (code, output, error) = await ProcessRunner.RunAsync("smbutil", ["view", "-N", $"//{auth}{host}"], ct);
        if (code != 0)
            throw new IOException(ProcessRunner.Message(output, error));

        var targets = new List<ShareTarget>();
        foreach (string share in DiskShares(output))
        {
            string mountPoint = Path.Combine(Path.GetTempPath(), "QuadeNia.App", $"{host}_{share}");
            // A mount point that already holds files is still mounted from an earlier discovery.
            if (!(Directory.Exists(mountPoint) && Directory.EnumerateFileSystemEntries(mountPoint).Any()))
            {
                Directory.CreateDirectory(mountPoint);
                var mount = await ProcessRunner.RunAsync("mount_smbfs",
                    ["-N", $"//{auth}{host}/{Uri.EscapeDataString(share)}", mountPoint], ct);
                if (mount.ExitCode != 0)
                {
                    log?.Invoke($"  [FAIL] montage de \\\\{host}\\{share} — {ProcessRunner.Message(mount.Output, mount.Error)}");
                    continue;
                }
            }
            targets.Add(new ShareTarget(host, share, $@"\\{host}\{share}", mountPoint));
        }
        return targets;
    }

    /// <summary>
    /// Share names from smbutil's table (name, type, comment): the rows whose type is Disk.
    /// Names may hold spaces, so the type column is found by its word rather than by position.
    /// </summary>
    private static IEnumerable<string> DiskShares(string table)
        => table.Split('\n')
            .Select(line => DiskRow().Match(line.TrimEnd('\r')))
            .Where(m => m.Success)
            .Select(m => m.Groups[1].Value);

    [GeneratedRegex(@"^(.+?)\s+Disk(\s|$)")]
    private static partial Regex DiskRow();
}
