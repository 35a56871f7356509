/*
 * Registers the desktop app's services with the dependency injection container: views and view
 * models first, then the App, its windowing, tray, upgrade, hot-key and inter-process services as
 * singletons. It also wires dispatching so that marked commands and events travel over a named IPC
 * channel.
 */
using Screamer.Core.Configuration;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Ui.Services.SystemServices;
using Screamer.Ui.Desktop;
using Screamer.Ui.Desktop.ApplicationModels.Windowing;
using Screamer.Ui.Desktop.Services;
using Screamer.Ui.Desktop.Services.InterProcess;
using Screamer.Ui.Desktop.Services.SystemServices;
using Screamer.Ui.Desktop.Services.Upgrades;
using TinyHotKey;
using TinyIpc.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ScreamerWindowsConfiguration
    {
        public static IServiceCollection AddScreamerWindows(this IServiceCollection services)
        {
            services.AddViews();
            services.AddViewModels();

            services.AddSingleton<App>();
            services.AddSingletonWithInterfaces(typeof(ScreamerTrayIcon));
            services.AddSingletonWithInterfaces(typeof(SingleInstanceHandler));
            services.AddSingletonWithInterfaces(typeof(UpgradeService));
            services.AddSingletonWithInterfaces(typeof(ResourceUriHandler));
            services.AddSingletonWithInterfaces(typeof(WindowModel));
            services.AddSingletonWithInterfaces(typeof(HotKeyService));
            services.AddSingletonWithInterfaces(typeof(InterProcessMessageHub));

            services.AddSingleton<IUiMarshaler, WpfUiMarshaler>();
            services.AddSingleton<ISystemBrowser, WindowsSystemBrowser>();
            // Commands and events marked for the system also go to the other running copies.
            services.AddSingleton<IInnerDispatcher, BroadcastDispatcher>();
            // The channel name includes ScreamerVersion.Version, so only processes whose version
            // string matches share this multicast channel.
            services.AddSingleton<ITinyIpcFactory>(new TinyIpcFactory($"{ScreamerVersion.Version}.ipc-multicast-message-channel"));
            services.AddSingleton<ITinyHotKey, TinyHotKeyInstance>();
            // Transient, so every resolution of StartupIpc yields a new instance rather than a
            // shared one.
            services.AddTransient<StartupIpc>();

            return services;
        }
    }
}
