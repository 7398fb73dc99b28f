using System.Diagnostics;
using QuadeNia.App.Scan;
using QuadeNia.App.Views;

namespace QuadeNia.App.Platform;

/// <summary>
/// Lists the ordinary disk shares of one server and makes each reachable as a local folder.
/// An unreachable server or a refused login throws, with the tool's or system's message.
/// </summary>
public interface IShareDiscovery
{
    Task<IReadOnlyList<ShareTarget>> DiscoverAsync(ServerEntry server, Action<string>? log, CancellationToken ct);
}

/// <summary>
/// Runs a system tool and returns its exit code with what it printed; a cancelled token kills it.
/// </summary>
internal static class ProcessRunner
{
    public static async Task<(int ExitCode, string Output, string Error)> RunAsync(
        string fileName, IEnumerable<string> args, CancellationToken ct)
    {
        var psi = new ProcessStartInfo(fileName)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        foreach (var a in args) psi.ArgumentList.Add(a);

        using var p = Process.Start(psi)!;
        var stdout = p.StandardOutput.ReadToEndAsync(ct);
        var stderr = p.StandardError.ReadToEndAsync(ct);
        try
        {
            await p.WaitForExitAsync(ct);
        }
        catch (OperationCanceledException)
        {
            p.Kill(entireProcessTree: true);
            throw;
        }
        return (p.ExitCode, await stdout, await stderr);
    }

    /// <summary>
    /// The message a failed tool gave: its error output, else its standard output.
    /// </summary>
    public static string Message(string output, string error)
        => string.IsNullOrWhiteSpace(error) ? output.Trim() : error.Trim();
}
