using Screamer.Core.Infrastructure.Logging.Fenvania;
using Screamer.Windows.Views.NotificationBar.Notifications.Upgrades;
using Screamer.Windows.Views.Tabs.About;
using Polly;
using Polly.Extensions.Http;
using Screamer.Core;
using Screamer.Core.Configuration;
using Screamer.Core.Desktop.Services.Upgrades;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Logging;
using Screamer.Core.Services.Logging.Fenvania;
using Screamer.Core.Services.Serializing;
using Screamer.Core.Services.Tasks;
using Screamer.Windows;
using Screamer.Windows.Configuration;
using Screamer.Windows.Core.Services;
using Screamer.Windows.Core.Services.ErrorHandling;
using Screamer.Windows.Core.Services.Logging;
using Screamer.Windows.Services;
using Screamer.Windows.Services.Upgrades;
using Screamer.Windows.Views.NotificationBar;
using Screamer.Windows.Views.Tabs.AddStation;
using Screamer.Windows.Views.Tabs.Settings;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ScreamerWindowsConfiguration
    {
        public static IServiceCollection AddScreamerWindows(this IServiceCollection services)
        {
            services.AddViews();
            services.AddViewModels();

            services.AddSingleton<App>();
            // Each singleton is resolved once and the same instance is handed out for its
            // implemented interfaces.
            services.AddSingleton<TrayIcon>(r => r.AddImplementedInterfaces());
            services.AddSingleton<SingleInstanceHandler>(r => r.AddImplementedInterfaces());
            services.AddSingleton<UpgradeService>(r => r.AddImplementedInterfaces());

            services.AddSingleton<IUiMarshaler, WpfUiMarshaler>();
            // Transient, so Program gets a fresh instance each time it resolves one.
            services.AddTransient<StartupIpc>();

            // Registered as a hosted service, so it starts and stops with the host.
            services.AddHostedService<AppDomainExceptionHandler>();

            return services;
        }
    }
}
