/*
 * Adds a DI registration that exposes implementation-typed settings through an interface-typed
 * settings contract.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;

namespace Screamer.Core.Services.Settings;

public static partial class SettingWrapperExtensions
{
    public static void AddSettingWrapper<TInterface, TImplementation>(this IServiceCollection services)
        where TInterface : class, new()
        where TImplementation : class, TInterface, new()
    {
        // Each resolution builds a new wrapper, and ISettings<TImplementation> must already be
        // registered or GetRequiredService throws.
        services.AddTransient<ISettings<TInterface>>(provider =>
            new SettingsWrapper<TInterface, TImplementation>(provider.GetRequiredService<ISettings<TImplementation>>()));
    }
}
