/*
 * Entry point of the desktop program. It prints a banner, builds the host with all service groups
 * and loggers, then hands the arguments to StartupIpc. If that call returns true, the process ends
 * at once. Otherwise the host starts and the WPF App runs until it closes. After that the host
 * stops and the program waits for any work started through SafeTask. A failure in that sequence
 * shuts the App down and goes to ErrorFallback.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.DependencyInjection;
using Screamer.Core;
using Screamer.Core.Configuration;
using Screamer.Core.Desktop.Services.Storage;
using Screamer.Core.Services.Tasks;
using System;
using System.Windows;

namespace Screamer.Ui.Desktop
{
    public static class Program
    {
        private const string logo = @"
  ___                                  ___         _ _
 / __| __ _ _ ___ __ _ _ __  ___ _ _  | _ \__ _ __| (_)___
 \__ \/ _| '_/ -_) _` | '  \/ -_) '_| |   / _` / _` | / _ \
 |___/\__|_| \___\__,_|_|_|_\___|_|   |_|_\__,_\__,_|_\___/

";

        /// <summary>
        /// WPF needs its UI thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            Console.WriteLine(logo);

            using (var host = new HostBuilder()
                .UseContentRoot(HostConfiguration.GetContentRoot())
                .ConfigureHostConfiguration(builder => builder
                    .AddConfiguration(new ScreamerVersionConfiguration()))
                .UseDefaultServiceProvider((context, options) =>
                {
                }).ConfigureServices(services =>
                {
                    services.AddScreamerCoreSettings();
                    services.AddScreamerCore(args);
                    services.AddScreamerCoreUiSettings();
                    services.AddScreamerCoreUi();
                    services.AddBassAudio();
                    services.AddScreamerCoreDesktop();
                    services.AddScreamerWindows();
                })
                .ConfigureLogging(logging =>
                {
                    logging.SetCommandLineOptions(args);
                    logging.AddDesktopTinyLogger(Environment.UserInteractive);
                    logging.AddUiLogger();
                })
                .TimedBuild())
            {
                // Blocks on the result; when it is true, the program exits with 0 and no UI is
                // built.
                if (host.Services.GetRequiredService<StartupIpc>().Handle(args).Result)
                {
                    return 0;
                }

                App? app = null;
                try
                {
                    // Starts the hosted services, such as the statistics, without waiting on the
                    // returned task.
                    host.LogEnvironment().StartAsync();
                    // Gives the toolkit's Ioc.Default the same provider, so code that resolves
                    // through it gets the same services.
                    Ioc.Default.ConfigureServices(host.Services);
                    app = host.Services.GetRequiredService<App>();
                    app.InitializeComponent();
                    // Blocks until the application shuts down.
                    app.Run();
                    host.StopAsync().Wait();
                    // Lets background tasks started through SafeTask end before the process exits.
                    SafeTask.WhenAll().Wait();
                }
                catch (Exception ex)
                {
                    // app is still null when the failure came before the App was resolved.
                    app?.Shutdown();
                    ErrorFallback.CriticalErrorFallback(host.Services, ex);
                }

                // Returns 0 on every path, after a critical error too.
                return 0;
            }
        }
    }
}
