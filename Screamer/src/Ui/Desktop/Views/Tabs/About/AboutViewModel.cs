/*
 * Supplies the About tab with version text, two links and live memory, processor and usage
 * statistics formatted as text. Each statistic is read from the settings store whenever its
 * property is read. A one-second dispatcher timer raises change notifications so bindings read
 * them again, and it only ticks while the tab reports itself visible through VisibilityChanged.
 * Dispose stops the timer and releases the process object used for the memory and processor
 * figures.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Screamer.Ui.Desktop.Assets.Fonts;
using Screamer.Ui.Desktop.Components;
using Screamer.Ui.Desktop.Configuration;
using Screamer.Core.Configuration;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Statistics;
using Screamer.Core.Ui.ApplicationModels.Tabs;
using Screamer.Core.Ui.Services.Settings;
using Screamer.Core.Ui.Services.SystemServices;

namespace Screamer.Ui.Desktop.Views.Tabs.About;

public class AboutViewModel : ObservableObject, ITabViewModelWithEvents
{
    private readonly ISettings<Statistics> statisticsStore;
    /// <summary>
    /// Null in design mode, which makes the memory and processor properties report "Unknown".
    /// </summary>
    private readonly Process? currentProcess;
    /// <summary>
    /// Null in design mode; otherwise it is created stopped and only runs while
    /// VisibilityChanged(true) is in effect.
    /// </summary>
    private readonly DispatcherTimer? statsTimer;
    private bool disposed;

    public Brush Background { get; set; }

    public LinkViewModel ScreamerLink { get; }
    public LinkViewModel FenvaniaLink { get; }

    public string Name => "Screamer Radio";

    public string DisplayName { get; } = "About";

    public string Version { get; set; }

    /// <summary>
    /// Get current .NET memory allocated
    /// </summary>
    public string DotNetMemoryUsage => HumanReadableBytes(GC.GetTotalMemory(false));

    /// <summary>
    /// Get current memory allocated (private bytes)
    /// </summary>
    public string TotalMemoryUsage => currentProcess == null
        ? "Unknown"
        : HumanReadableBytes(currentProcess.PrivateMemorySize64);

    /// <summary>
    /// Get processor usage
    /// </summary>
    public string TotalProcessorTime => currentProcess?.TotalProcessorTime.ToString() ?? "Unknown";

    /// <summary>
    /// These properties read the store's current value on every get, so a change notification is
    /// enough to refresh them.
    /// </summary>
    public string FirstStarted => statisticsStore.Value.FirstStarted
        .ToString(CultureInfo.CurrentCulture);

    public string ApplicationStartups => $"{statisticsStore.Value.ApplicationStartups} times";

    public string RunningTime => SecondsToText(statisticsStore.Value.RunningTime);

    public string PlayTime => SecondsToText(statisticsStore.Value.PlayTime);

    public string PlayTimeSinceStart => SecondsToText(statisticsStore.Value.PlayTimeSinceStart);

    public string DownloadedBytes => HumanReadableBytes(statisticsStore.Value.DownloadedBytes);

    public string DownloadedBytesSinceStart =>
        HumanReadableBytes(statisticsStore.Value.DownloadedBytesSinceStart);

    public string Icon { get; } = IcoMoon.Info;

    /// <summary>
    /// Design-time constructor: passes stub browser and settings to the main constructor, then
    /// replaces its transparent background with black.
    /// </summary>
    public AboutViewModel()
        : this(new DesignerSystemBrowser(), new DesignerSettings<Statistics>())
    {
        Background = Brushes.Black;
    }

    public AboutViewModel(
        ISystemBrowser systemBrowser,
        ISettings<Statistics> statisticsStore)
    {
        this.statisticsStore = statisticsStore;

        Background = Brushes.Transparent;
        ScreamerLink = new LinkViewModel(systemBrowser, () => ScreamerVersion.WebAddress);
        FenvaniaLink = new LinkViewModel(systemBrowser, () => new Uri("https://www.fenvania.se/"));

        Version = "Version " + ScreamerVersion.VersionString;

        // In the designer no process or timer is created, so both fields stay null.
        if (DesignTimeConfiguration.IsInDesignMode)
        {
            return;
        }

        currentProcess = Process.GetCurrentProcess();
        // This DispatcherTimer constructor starts the timer at once; SystemIdle priority lets
        // ticks run only when the UI thread has nothing more urgent.
        statsTimer = new DispatcherTimer(
            TimeSpan.FromMilliseconds(1000d),
            DispatcherPriority.SystemIdle,
            delegate
            {
                OnPropertyChanged(nameof(DotNetMemoryUsage));
                // Refresh discards the process's cached figures, so it must come before the
                // TotalMemoryUsage and TotalProcessorTime notifications or they would show old
                // values.
                currentProcess?.Refresh();
                OnPropertyChanged(nameof(TotalMemoryUsage));
                OnPropertyChanged(nameof(TotalProcessorTime));
                OnPropertyChanged(nameof(RunningTime));
                OnPropertyChanged(nameof(PlayTime));
                OnPropertyChanged(nameof(PlayTimeSinceStart));
                OnPropertyChanged(nameof(DownloadedBytes));
                OnPropertyChanged(nameof(DownloadedBytesSinceStart));
            },
            Dispatcher.CurrentDispatcher);
        // Stopped immediately so nothing ticks until the tab becomes visible.
        statsTimer.Stop();
    }

    public Tab Tab { get; } = new Tab(TabType.About);

    ~AboutViewModel()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The disposed flag makes repeat calls do nothing; the timer is stopped on both paths, but the
    /// Process is disposed only from Dispose(), not from the finalizer.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposed)
        {
            return;
        }

        statsTimer?.Stop();

        if (disposing)
        {
            currentProcess?.Dispose();
        }

        disposed = true;
    }

    /// <summary>
    /// Ticks pause while the tab is hidden, so a hidden tab causes no binding updates.
    /// </summary>
    public void VisibilityChanged(bool visible)
    {
        if (visible)
        {
            statsTimer?.Start();
        }
        else
        {
            statsTimer?.Stop();
        }
    }

    /// <summary>
    /// Shows the two largest units that apply and drops the rest: 90000 seconds gives "1 days and 1
    /// hours", 75 gives "1 minutes and 15 seconds", and anything under one second gives "None".
    /// </summary>
    private static string SecondsToText(double seconds)
    {
        TimeSpan span = TimeSpan.FromSeconds(seconds);
        if (span.TotalDays >= 1)
        {
            return $"{span.Days} days and {span.Hours} hours";
        }
        if (span.TotalHours >= 1)
        {
            return $"{span.Hours} hours and {span.Minutes} minutes";
        }
        if (span.TotalMinutes >= 1)
        {
            return $"{span.Minutes} minutes and {span.Seconds} seconds";
        }
        if (span.TotalSeconds >= 1)
        {
            return $"{span.Seconds} seconds";
        }

        return "None";
    }

    /// <summary>
    /// Divides by 1024 while the value is above 1024 and uses the number of divisions as the prefix
    /// index: 1536 becomes "1.5 Kbytes", while exactly 1024 stays "1024.0 bytes".
    /// </summary>
    private static string HumanReadableBytes(long size)
    {
        // Zero returns early as "0 bytes" rather than the "0.0 bytes" the general format would
        // give.
        if (size == 0L)
        {
            return "0 bytes";
        }

        string[] sizeSuffixes = { "", "K", "M", "G", "T", "P", "E", "Z", "Y" };

        int i = 0;
        double result = size;
        while (result > 1024)
        {
            result /= 1024;
            i++;
        }

        return i >= sizeSuffixes.Length
            ? "unknown"
            : $"{result:0.0} {sizeSuffixes[i]}bytes";
    }
}
