using System.Runtime.Versioning;
using QuadeNia.App.Scan;
using QuadeNia.App.Views;

namespace QuadeNia.App.Platform;

/// <summary>
/// Windows: NetShareEnum lists the disk shares, and the UNC path itself is walked.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsShareDiscovery : IShareDiscovery
{
    public async Task<IReadOnlyList<ShareTarget>> DiscoverAsync(ServerEntry server, Action<string>? log, CancellationToken ct)
    {
        string host = server.Host.TrimStart('\\');
        // With explicit credentials, a session on IPC$ makes NetShareEnum and the walk run as
        // that user.
        if (!string.IsNullOrEmpty(server.Username))
        {
            var (code, output, error) = await ProcessRunner.RunAsync("net",
                ["use", $@"\\{host}\IPC$", server.Password, $"/user:{server.Username}"], ct);
            if (code != 0)
                throw new IOException(ProcessRunner.Message(output, error));
        }

        var shares = await Task.Run(() => NetApi.EnumDiskShares(host), ct);
        return shares.Select(share =>
        {
            string unc = $@"\\{host}\{share}";
            return new ShareTarget(server.Host, share, unc, unc);
        }).ToList();
    }
}
