/*
 * Dialog in which the user builds a list of servers with their credentials, discovers their shares
 * on a background task and closes with the targets found. Discovery and logging run off the UI
 * thread. Every change to the bound collections and to the log box is posted back through the
 * dispatcher. Validate closes the dialog with a copy of the found targets, and Cancel closes it
 * with null.
 */
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using QuadeNia.App.Scan;

namespace QuadeNia.App.Views;

public sealed class ServerEntry
{
    public string Host { get; }
    public string Username { get; }
    public string Password { get; }

    public ServerEntry(string host, string username, string password)
    {
        Host = host;
        Username = username;
        Password = password;
    }

    /// <summary>
    /// The password is never shown. For example, host "nas01" with an empty username displays as
    /// "nas01     (anonyme)".
    /// </summary>
    public string Display => string.IsNullOrEmpty(Username)
        ? $"{Host}     (anonyme)"
        : $"{Host}     —     {Username}";

    public override string ToString() => Display;
}

/// <summary>
/// Collects servers with their credentials, discovers their shares and closes with the targets
/// found, or with none when cancelled.
/// </summary>
public partial class DiscoveryDialog : Window
{
    private readonly ObservableCollection<ServerEntry> _servers = [];
    private readonly ObservableCollection<ShareTarget> _found = [];

    public DiscoveryDialog()
    {
        InitializeComponent();
        ServerList.ItemsSource = _servers;
        ShareList.ItemsSource = _found;
    }

    private void OnAdd(object? sender, RoutedEventArgs e)
    {
        // A null or whitespace-only host counts as empty and is rejected.
        string host = HostBox.Text?.Trim() ?? "";
        if (host.Length == 0)
        {
            StatusText.Text = "Indiquez un serveur avant d'ajouter.";
            return;
        }
        // The password is not trimmed. Only the host box is cleared, so the username and password
        // stay filled in for the next server.
        _servers.Add(new ServerEntry(host, UserBox.Text?.Trim() ?? "", PasswordBox.Text ?? ""));
        HostBox.Text = "";
        StatusText.Text = "";
    }

    private async void OnDiscover(object? sender, RoutedEventArgs e)
    {
        if (_servers.Count == 0)
        {
            StatusText.Text = "Ajoutez au moins un serveur.";
            return;
        }
        DiscoverButton.IsEnabled = false;
        StatusText.Text = "Découverte en cours…";
        // Each run replaces the results of the previous one.
        _found.Clear();
        // A snapshot lets the background loop iterate while the UI-bound collection can still
        // change.
        var servers = _servers.ToList();

        // Each server is asked in turn off the UI thread; one that fails does not stop the others.
        await Task.Run(async () =>
        {
            var discovery = ShareDiscoveryFactory.Create();
            foreach (var server in servers)
            {
                Log($"Découverte de {server.Host}…");
                try
                {
                    var targets = await discovery.DiscoverAsync(server, Log, CancellationToken.None);
                    // The shares are added on the UI thread because _found is bound to ShareList.
                    Dispatcher.UIThread.Post(() => { foreach (var t in targets) _found.Add(t); });
                    Log($"  {server.Host} : {targets.Count} partage(s)");
                }
                catch (Exception ex)
                {
                    Log($"  [FAIL] {server.Host} — {ex.Message}");
                }
            }
        });

        // This continuation resumes on the UI thread, which makes it valid to touch the button
        // here.
        DiscoverButton.IsEnabled = true;
        // Posted behind the shares the discovery posted, so the count includes them.
        Dispatcher.UIThread.Post(() => StatusText.Text = $"{_found.Count} partage(s) trouvé(s).");
    }

    /// <summary>
    /// Can be called from any thread. It appends a line and moves the caret to the end so the
    /// newest line stays visible.
    /// </summary>
    private void Log(string line)
        => Dispatcher.UIThread.Post(() =>
        {
            LogBox.Text += line + Environment.NewLine;
            LogBox.CaretIndex = LogBox.Text.Length;
        });

    /// <summary>
    /// Passes a copy, so the caller's list is independent of the dialog's bound collection.
    /// </summary>
    private void OnValidate(object? sender, RoutedEventArgs e) => Close(_found.ToList());

    private void OnCancel(object? sender, RoutedEventArgs e) => Close(null);
}
