/*
 * Holds the shares the user picks through the discovery dialog. On Run it copies that list
 * together with the parallelism, client name and output folder, scans on a worker thread, then
 * writes a timestamped HTML report and CSV exports. One CancellationTokenSource lives in _cts only
 * while a run is in progress. Cancel signals it, and the run still reports whatever finished. Log
 * and progress updates arrive from worker threads, so each one is posted to the UI thread.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using QuadeNia.App.Report;
using QuadeNia.App.Scan;

namespace QuadeNia.App.Views;

/// <summary>
/// Collects the shares to scan, runs the audit off the UI thread and writes the HTML report and
/// the CSV exports into the output folder.
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Bound as the list's ItemsSource in the constructor, so anything added here appears in the
    /// list at once; the shown code only ever appends to it.
    /// </summary>
    private readonly ObservableCollection<ShareTarget> _targets = [];
    /// <summary>
    /// Non-null only from the start of a run until its finally block, so OnCancel does nothing when
    /// no run is active.
    /// </summary>
    private CancellationTokenSource? _cts;

    public MainWindow()
    {
        InitializeComponent();
        TargetList.ItemsSource = _targets;
        ParallelBox.Value = ScanEngine.DefaultMaxParallel;
        OutputBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments,
            Environment.SpecialFolderOption.DoNotVerify);
    }

    private async void OnDiscover(object? sender, RoutedEventArgs e)
    {
        var found = await new DiscoveryDialog().ShowDialog<List<ShareTarget>?>(this);
        if (found is null) return;
        // Results are appended, not merged, so repeated discoveries accumulate and the same share
        // can be listed twice.
        foreach (var t in found) _targets.Add(t);
        Log($"{found.Count} partage(s) ajouté(s) à l'audit.");
    }

    private async void OnRun(object? sender, RoutedEventArgs e)
    {
        if (_targets.Count == 0)
        {
            Log("Aucun partage à analyser : utilisez « Découvrir les partages… ».");
            return;
        }
        // A snapshot, so shares added while the scan runs do not change the list the worker
        // enumerates.
        var targets = _targets.ToList();
        // An empty box falls back to the engine default; the cast drops any fraction.
        int parallel = (int)(ParallelBox.Value ?? ScanEngine.DefaultMaxParallel);
        string client = ClientBox.Text?.Trim() ?? "";
        string outDir = OutputBox.Text?.Trim() ?? "";

        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        RunButton.IsEnabled = false;
        CancelButton.IsEnabled = true;
        ScanProgress.Maximum = targets.Count;
        ScanProgress.Value = 0;
        ProgressText.Text = $"0 / {targets.Count}";
        Log($"Audit de {targets.Count} partage(s), parallélisme {parallel}…");

        // ScanAll blocks, so it runs on the thread pool; its progress callback fires on worker
        // threads and is therefore posted to the UI thread, while Log already posts itself.
        var results = await Task.Run(() => ScanEngine.ScanAll(targets, parallel, Log,
            p => Dispatcher.UIThread.Post(() =>
            {
                ScanProgress.Value = p.Completed;
                ProgressText.Text = $"{p.Completed} / {p.Total}";
            }), token));

        // After the scan returns the token no longer matters; complete or cancelled, the code
        // below reports what was scanned.
        CancelButton.IsEnabled = false;
        // Complete or cancelled, what was scanned is reported.
        try
        {
            Directory.CreateDirectory(outDir);
            // Local time to the second, so two runs in the same second share a base name.
            string basePath = Path.Combine(outDir, $"Audit_{DateTime.Now:yyyyMMdd_HHmmss}");
            var data = new ReportData(results, client);
            HtmlReport.Write(basePath + ".html", data);
            Log($"Rapport HTML : {basePath}.html");
            foreach (var path in CsvWriter.WriteAll(basePath, data))
                Log($"Export CSV : {path}");
        }
        catch (Exception ex)
        {
            // Write errors such as an unusable output folder are logged; an exception escaping
            // this async void handler would not reach any caller.
            Log($"Échec de l'écriture du rapport : {ex.Message}");
        }
        finally
        {
            RunButton.IsEnabled = true;
            // Disposed and cleared so a later Cancel click finds null instead of a disposed
            // source.
            _cts.Dispose();
            _cts = null;
        }
    }

    private void OnCancel(object? sender, RoutedEventArgs e)
    {
        _cts?.Cancel();
        Log("Annulation demandée…");
    }

    /// <summary>
    /// Callable from worker threads, since the append is posted; moving the caret to the end keeps
    /// the newest line in view.
    /// </summary>
    private void Log(string line)
        => Dispatcher.UIThread.Post(() =>
        {
            LogBox.Text += line + Environment.NewLine;
            LogBox.CaretIndex = LogBox.Text.Length;
        });
}
