/*
 * Hosts the WPF application's lifetime: it creates one service scope at startup, and shows the
 * MainWindow with its view model from that scope. It disposes the scope on exit and records that
 * OnExit has run so other code can tell shutdown from startup failures.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.Windows;
using System.Windows.Threading;
using Screamer.Core;
using Screamer.Core.Configuration;
using Screamer.Core.Exceptions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Screamer.Core.Services.Dispatcher;
using Screamer.Ui.Desktop.Views;

namespace Screamer.Ui.Desktop
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private readonly ILogger? logger;
        private readonly IServiceScopeFactory? serviceScopeFactory;
        private IServiceScope? serviceScope;

        public static bool HasReachedOnExit { get; private set; }

        /// <summary>
        /// Leaves serviceScopeFactory null, so an instance built this way fails in
        /// Application_Startup.
        /// </summary>
        public App()
        {
            logger = NullLogger.Instance;
        }

        public App(IServiceScopeFactory serviceScopeFactory, ILogger<App> logger)
        {
            this.serviceScopeFactory = serviceScopeFactory;
            this.logger = logger;

            // Marking the exception handled keeps the dispatcher running instead of terminating
            // the app; the error is only logged.
            DispatcherUnhandledException += (sender, e) =>
            {
                LogDispatcherError(e.Exception);
                e.Handled = true;
            };
        }

        [LoggerMessage(0, LogLevel.Error, "Unhandled dispatcher exception")]
        private partial void LogDispatcherError(Exception exception);

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (serviceScopeFactory == null)
                throw new InvalidOperationException("IServiceScopeFactory is missing");

            // The scope lives until Application_Exit. Window and view model are resolved from it
            // so they share scoped services.
            serviceScope = serviceScopeFactory.CreateScope();
            var view = serviceScope.ServiceProvider.GetRequiredService<MainWindow>();
            view.DataContext = serviceScope.ServiceProvider.GetRequiredService<MainWindowViewModel>();
            view.Show();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // The window is hidden before the scope is disposed, so it is not left visible while
            // the services it uses are being disposed.
            MainWindow?.Hide();
            serviceScope?.Dispose();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (logger != null)
            {
                LogExit(e.ApplicationExitCode);
            }
            // Set after the exit log. ErrorFallback reads this flag to treat later errors as
            // shutdown errors.
            HasReachedOnExit = true;

            base.OnExit(e);
        }

        [LoggerMessage(1, LogLevel.Information, "OnExit called with exit code {exit_code}")]
        partial void LogExit(int exit_code);
    }
}
