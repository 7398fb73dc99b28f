/*
 * Opens the real MainWindow on Avalonia's headless platform, under the app's own theme. It checks
 * the dark theme, background colour and default parallelism, then clicks Run first with no shares
 * and then with the two aged test shares. The dispatcher is pumped until the run re-enables its
 * button. The assembly attribute makes this class the test application whose BuildAvaloniaApp the
 * headless runner uses.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using QuadeNia.App.Scan;
using QuadeNia.App.Views;

[assembly: AvaloniaTestApplication(typeof(QuadeNia.App.Tests.MainWindowTests))]

namespace QuadeNia.App.Tests;

public class MainWindowTests
{
    /// <summary>
    /// The program's own App (App.axaml: dark theme, Caelum brushes) on Avalonia's headless platform.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    [AvaloniaFact]
    public void Main_window_is_dark_and_an_audit_writes_the_report_and_csv_files()
    {
        var window = new MainWindow();
        window.Show();
        Assert.Equal(ThemeVariant.Dark, window.ActualThemeVariant);
        Assert.Equal(Color.Parse("#0A0A0F"), ((ISolidColorBrush)window.Background!).Color);
        Assert.Equal(ScanEngine.DefaultMaxParallel, (int)window.ParallelBox.Value!);

        string outDir = Path.Combine(AgedFiles.Folder(), "rapports");
        window.OutputBox.Text = outDir;
        // With no targets the handler posts a log line and returns before creating the output
        // folder; RunJobs flushes that post.
        window.RunButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
        Assert.Contains("Aucun partage à analyser", window.LogBox.Text);
        Assert.False(Directory.Exists(outDir));

        // The window's own collection is reached through the list's ItemsSource, bypassing the
        // discovery dialog.
        var targets = (ObservableCollection<ShareTarget>)window.TargetList.ItemsSource!;
        foreach (var t in AgedFiles.TwoShares()) targets.Add(t);
        window.RunButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        var sw = Stopwatch.StartNew();
        // Posted updates run only while jobs are pumped here; RunButton comes back on in the run's
        // finally block, after the reports are written. The 30-second limit keeps a hang from
        // blocking the suite.
        while (!window.RunButton.IsEnabled && sw.Elapsed < TimeSpan.FromSeconds(30))
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(20);
        }
        // Flushes log lines posted just before the button was re-enabled.
        Dispatcher.UIThread.RunJobs();

        Assert.Equal("2 / 2", window.ProgressText.Text);
        var written = Directory.GetFiles(outDir).Select(Path.GetFileName).ToList();
        // One HTML report plus six CSV files; the sixth appears because the shares hold .pdf
        // files, as ReportTests notes.
        Assert.Equal(7, written.Count);
        Assert.Single(written, f => f!.EndsWith(".html"));
        // Each written file name must appear in some log line.
        Assert.All(written, f => Assert.Contains(f!, window.LogBox.Text));
    }
}
