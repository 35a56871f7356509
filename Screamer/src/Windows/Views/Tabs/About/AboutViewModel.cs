/*
 * Supplies the About tab: a fixed name, version and links, plus live figures from the managed
 * heap, the current process and the persisted Statistics settings. A timer raises PropertyChanged
 * for the changing figures once a second, but only while the tab is visible, because
 * VisibilityChanged starts and stops it. Durations are shown in their two largest units and byte
 * counts with binary prefixes. Disposal stops the timer and, on an explicit Dispose, also releases
 * the Process object; the finalizer only stops the timer.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Screamer.Core.Configuration;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Statistics;
using Screamer.Windows.Components;
using Screamer.Windows.Configuration;
using Screamer.Windows.Core.ApplicationModels;
using Screamer.Windows.Core.Services.Settings;
using Screamer.Windows.Core.Services.System;
using Screamer.Windows.Resources.Fonts;

namespace Screamer.Windows.Views.Tabs.About
{
    public class AboutViewModel : ObservableObject, ITabViewModelWithEvents, IDisposable
    {
        private readonly ISettings<Statistics> statisticsStore;
        /// <summary>
        /// Null in design mode, so the process-based figures then show Unknown.
        /// </summary>
        private readonly Process? currentProcess;
        private readonly DispatcherTimer? statsTimer;

        private bool disposed;

        public Brush Background { get; set; }

        public LinkViewModel ScreamerLink { get; }
        public LinkViewModel FenvaniaLink { get; }

        public string Name => "Screamer Radio";
        public string Version { get; set; }

        /// <summary>
        /// With forceFullCollection false, the current heap estimate is read without waiting for a
        /// garbage collection.
        /// </summary>
        public string DotNetMemoryUsage => HumanReadableBytes(GC.GetTotalMemory(forceFullCollection: false));
        public string TotalMemoryUsage => currentProcess == null ? "Unknown" : HumanReadableBytes(currentProcess.PrivateMemorySize64);
        public string TotalProcessorTime => currentProcess?.TotalProcessorTime.ToString() ?? "Unknown";
        public string FirstStarted => statisticsStore.Value.FirstStarted.ToString(CultureInfo.CurrentCulture);
        public string ApplicationStartups => $"{statisticsStore.Value.ApplicationStartups} times";
        public string RunningTime => SecondsToText(statisticsStore.Value.RunningTime);
        public string PlayTime => SecondsToText(statisticsStore.Value.PlayTime);
        public string PlayTimeSinceStart => SecondsToText(statisticsStore.Value.PlayTimeSinceStart);
        public string DownloadedBytes => HumanReadableBytes(statisticsStore.Value.DownloadedBytes);
        public string DownloadedBytesSinceStart => HumanReadableBytes(statisticsStore.Value.DownloadedBytesSinceStart);

        /// <summary>
        /// Designer path: sample services and a black background. The main constructor returns
        /// early in design mode, so no process or timer exist.
        /// </summary>
        public AboutViewModel() : this(new DesignerSystemBrowser(), new DesignerSettings<Statistics>())
        {
            Background = Brushes.Black;
        }

        public string DisplayName { get; } = "About";
        public string Icon { get; } = IcoMoon.Info;
        public Tab Tab { get; } = new Tab(TabType.About);

        public AboutViewModel(ISystemBrowser systemBrowser, ISettings<Statistics> statisticsStore)
        {
            this.statisticsStore = statisticsStore;
            Background = Brushes.Transparent;
            ScreamerLink = new LinkViewModel(systemBrowser, () => ScreamerVersion.WebAddress );
            FenvaniaLink = new LinkViewModel(systemBrowser, () => new Uri("https://www.fenvania.se/"));
            Version = "Version " + ScreamerVersion.VersionString;

            if (DesignTimeConfiguration.IsInDesignMode == true)
            {
                return;
            }

            currentProcess = Process.GetCurrentProcess();
            // On every tick, Refresh runs before the two process properties are raised, because a
            // Process object caches its figures until refreshed.
            statsTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(1000), DispatcherPriority.SystemIdle,
                (sender, e) =>
                {
                    OnPropertyChanged(nameof(DotNetMemoryUsage));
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
            // This DispatcherTimer constructor starts the timer at once; stopping it here leaves
            // it idle until VisibilityChanged(true).
            statsTimer.Stop();
        }

        ~AboutViewModel()
        {
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The timer stops on both paths. The Process is disposed only on an explicit Dispose,
        /// because a finalizer should not touch other managed objects. The disposed flag turns
        /// repeat calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            statsTimer?.Stop();
            if (disposing == true)
            {
                currentProcess?.Dispose();
            }
            disposed = true;
        }

        /// <summary>
        /// Stats refresh only while the tab is shown: hiding the tab stops the timer and showing it
        /// starts the timer again.
        /// </summary>
        public void VisibilityChanged(bool visible)
        {
            if (visible == true)
            {
                statsTimer?.Start();
                return;
            }
            statsTimer?.Stop();
        }

        /// <summary>
        /// Uses the largest unit that reaches one and adds the next smaller unit: 3725 seconds
        /// gives 1 hours and 2 minutes, 45.9 gives 45 seconds, and anything under one second gives
        /// None.
        /// </summary>
        private static string SecondsToText(double seconds)
        {
            var span = TimeSpan.FromSeconds(seconds);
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
        /// Divides by 1024 while the value exceeds 1024, counting the steps to pick the prefix.
        /// 1536 gives 1.5 Kbytes, and 1048576 gives 1024.0 Kbytes because exactly 1024 ends the
        /// loop. Zero returns early as 0 bytes.
        /// </summary>
        private static string HumanReadableBytes(long size)
        {
            if (size == 0)
            {
                return "0 bytes";
            }
            string[] suffixes = ["", "K", "M", "G", "T", "P", "E", "Z", "Y"];
            var i = 0;
            double scaled = size;
            while (scaled > 1024)
            {
                scaled = scaled / 1024.0;
                i++;
            }
            if (i >= suffixes.Length)
            {
                return "unknown";
            }
            return $"{scaled:0.0} {suffixes[i]}bytes";
        }
    }
}
