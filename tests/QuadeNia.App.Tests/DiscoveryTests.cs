/*
 * Starts a local SMB server stub over two temp folders, discovers its shares through the
 * platform's discovery and checks each share's scanned file count. The same test then tries a
 * login as the stub's user, a wrong password and a host with no server. The static Stubs field
 * puts the stubs folder first on PATH, so the discovery's tool calls reach the stubs. Dispose
 * stops the server and unmounts the stubs' mount.
 */
using System.Diagnostics;
using QuadeNia.App.Scan;
using QuadeNia.App.Views;

namespace QuadeNia.App.Tests;

/// <summary>
/// Runs discovery as the program does, through stubs/ on PATH, against stubs/smb-server serving
/// two temp folders on 127.0.0.1 (needs root and Debian's samba, smbclient and smbnetfs).
/// </summary>
public class DiscoveryTests : IDisposable
{
    /// <summary>
    /// Passed to the stub through SMB_USER and SMB_PASSWORD in Run, and reused for the
    /// authenticated discovery.
    /// </summary>
    private const string User = "quadenia-test";
    private const string Password = "Secr3t-pass";
    /// <summary>
    /// Static initialisation calls FindStubs once per process, and that call also changes PATH.
    /// </summary>
    private static readonly string Stubs = FindStubs();
    private readonly List<string> _roots = [];

    private static string FindStubs()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "stubs", "smb-server"))) dir = dir.Parent!;
        string stubs = Path.Combine(dir.FullName, "stubs");
        // Prepended so the stubs win over real tools of the same name; child processes inherit
        // this environment.
        Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        return stubs;
    }

    private static void Run(string file, params string[] args)
    {
        // Stderr is redirected so that a failure can show it in the assertion message.
        var psi = new ProcessStartInfo(file) { RedirectStandardError = true };
        foreach (var a in args) psi.ArgumentList.Add(a);
        psi.Environment["SMB_USER"] = User;
        psi.Environment["SMB_PASSWORD"] = Password;
        using var p = Process.Start(psi)!;
        // Reading stderr to the end before waiting keeps a full pipe from blocking the child.
        string error = p.StandardError.ReadToEnd();
        p.WaitForExit();
        Assert.True(p.ExitCode == 0, $"{file} failed: {error}");
    }

    [Fact]
    public async Task Discovers_the_disk_shares_of_a_samba_server_and_scans_them()
    {
        // Folder one gets two files, one of them in a subfolder, and folder two gets one, giving
        // the expected counts 2 and 1 below.
        string one = AgedFiles.Folder(), two = AgedFiles.Folder();
        AgedFiles.Add(one, "a.txt", 10, DateTime.Now, DateTime.Now);
        AgedFiles.Add(one, "sub/b.pdf", 20, DateTime.Now.AddYears(-4), DateTime.Now);
        AgedFiles.Add(two, "c.bin", 30, DateTime.Now, DateTime.Now);
        Run(Path.Combine(Stubs, "smb-server"), one, two);

        var discovery = ShareDiscoveryFactory.Create();
        var log = new List<string>();
        // An empty username makes this the anonymous discovery.
        var anonymous = await discovery.DiscoverAsync(new ServerEntry("127.0.0.1", "", ""), log.Add, CancellationToken.None);
        // Kept so Dispose can remove them.
        _roots.AddRange(anonymous.Select(t => t.Root));

        // Share names are expected to be the served folders' own names.
        string Unc(string folder) => @"\\127.0.0.1\" + Path.GetFileName(folder);
        var served = new Dictionary<string, long> { [Unc(one)] = 2, [Unc(two)] = 1 };
        // Maps each discovered UNC to its scanned file count, so a missing, extra or miscounted
        // share fails.
        Assert.Equal(served, anonymous.ToDictionary(t => t.Unc, t => ScanEngine.ScanShare(t, CancellationToken.None).TotalFiles));
        Assert.All(anonymous, t => Assert.Equal("127.0.0.1", t.Server));

        var withUser = await discovery.DiscoverAsync(new ServerEntry("127.0.0.1", User, Password), log.Add, CancellationToken.None);
        // Logging in must expose the same shares; only the UNC names are compared, both sorted.
        Assert.Equal(served.Keys.Order(), withUser.Select(t => t.Unc).Order());

        await Assert.ThrowsAnyAsync<IOException>(() =>
            discovery.DiscoverAsync(new ServerEntry("127.0.0.1", User, "wrong"), log.Add, CancellationToken.None));
        await Assert.ThrowsAnyAsync<IOException>(() =>
            discovery.DiscoverAsync(new ServerEntry("127.0.0.2", "", ""), log.Add, CancellationToken.None));
    }

    public void Dispose()
    {
        // Runs even when the test fails, so the server does not outlive the test.
        Run(Path.Combine(Stubs, "smb-server"), "stop");
        Run("fusermount", "-u", Path.Combine(Path.GetTempPath(), "quadenia-smbnetfs", "mnt"));
        foreach (var root in _roots) File.Delete(root);
    }
}
