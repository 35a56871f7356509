using Microsoft.Extensions.DependencyInjection;

namespace Screamer.Core.Services.Settings
{
    /// <summary>
    /// Registers ISettings of a base type on top of the settings of a derived type.
    /// </summary>
    public static partial class SettingWrapperExtensions
    {
        public static IServiceCollection AddSettingsProxy<T0, T1>(this IServiceCollection services)
            where T0 : class, new()
            where T1 : class, T0, new()
        {
            // The wrapper reads the ISettings of T1 registered in the container, so both
            // interfaces share one source of settings.
            return services.AddSingleton(static provider => (ISettings<T0>)(new SettingsWrapper<T0, T1>(provider.GetRequiredService<ISettings<T1>>())));
        }
    }
}
