using Microsoft.Extensions.DependencyInjection;

namespace Screamer.Core.Services.Settings
{
    /// <summary>
    /// Registers ISettings of a base type on top of the settings of a derived type.
    /// </summary>
    public static partial class SettingWrapperExtensions
    {
        public static IServiceCollection AddSettingsProxy<TInterface, TImplementation>(this IServiceCollection services)
            where TInterface : class, new()
            where TImplementation : class, TInterface, new()
        {
            // The wrapper reads the ISettings of TImplementation registered in the container, so
            // both interfaces share one source of settings.
            return services.AddSingleton(static provider => (ISettings<TInterface>)(new SettingsWrapper<TInterface, TImplementation>(provider.GetRequiredService<ISettings<TImplementation>>())));
        }
    }
}
