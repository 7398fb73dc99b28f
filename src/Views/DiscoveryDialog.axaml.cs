using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;

namespace QuadeNia.App.Views;

/// <summary>
/// Holds the credentials for one server; ToString returns Display, so lists show host and user
/// without needing a template.
/// </summary>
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
    /// An empty or null username marks an anonymous connection and is shown as "(anonyme)".
    /// </summary>
    public string Display => string.IsNullOrEmpty(Username)
        ? $"{Host}     (anonyme)"
        : $"{Host}     —     {Username}";

    public override string ToString() => Display;
}
