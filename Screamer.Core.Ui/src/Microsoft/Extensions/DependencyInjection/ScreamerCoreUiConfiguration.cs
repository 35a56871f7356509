/*
 * Registers the UI layer's services into a dependency-injection container. `AddScreamerCoreUi`
 * adds the clipboard singleton, then the application models and notification providers, then the
 * UI services, each group coming from a generated static registration type. Settings are
 * registered by a separate call, so a host must call both methods to get models plus settings.
 */
using Microsoft.Extensions.DependencyInjection;

using Screamer.Core.Ui.ApplicationModels;
using Screamer.Core.Ui.Configuration;
using Screamer.Core.Ui.Configuration.Settings;
using Screamer.Core.Ui.Services;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Ui.Services.SystemServices;
using Screamer.Core.Services.Settings;

namespace Microsoft.Extensions.DependencyInjection;

public static class ScreamerCoreUiConfiguration {

    public static IServiceCollection AddScreamerCoreUi(this IServiceCollection services) {

        _ = services.AddSingleton<ISystemClipboard, TextCopySystemClipboard>();

        _ = services
            .AddScreamerCoreUiStaticServices()
            .AddStaticServices();

        return services;
    }

    /// <summary>
    /// Registers the local settings file with its serializer context first, then the device
    /// settings built on top of it.
    /// </summary>
    public static IServiceCollection AddScreamerCoreUiSettings(this IServiceCollection services) {
        _ = services.AddSettingsFile<LocalAppSettings>(LocalAppSettingsContext.Default);
        _ = services.AddBaseSettings<DeviceSettings, LocalAppSettings>();

        return services;
    }

    static IServiceCollection AddScreamerCoreUiStaticServices(this IServiceCollection services) {
        // Each generic argument names a type whose services are added in one batch.
        services.AddServicesStatically<ScreamerCoreUiApplicationModels>();
        services.AddServicesStatically<ScreamerCoreUiNotificationProviders>();
        return services;
    }

    static IServiceCollection AddStaticServices(this IServiceCollection services) {
        services.AddServicesStatically<ScreamerCoreUiServices>();
        return services;
    }
}
