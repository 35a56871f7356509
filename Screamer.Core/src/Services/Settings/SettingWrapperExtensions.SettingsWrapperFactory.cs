using System;
using Microsoft.Extensions.DependencyInjection;

namespace Screamer.Core.Services.Settings;

public static partial class SettingWrapperExtensions
{
    /// <summary>
    ///     Creates a <see cref="SettingsWrapper{TInterface,TImplementation}"/> from a service provider.
    /// </summary>
    private sealed class SettingsWrapperFactory<TInterface, TImplementation>
        where TInterface : class, new()
        where TImplementation : class, TInterface, new()
    {
        /// <summary>
        /// One shared instance per closed TInterface/TImplementation pair; the type holds no state,
        /// so every caller can reuse it.
        /// </summary>
        internal static readonly SettingsWrapperFactory<TInterface, TImplementation> Instance = new SettingsWrapperFactory<TInterface, TImplementation>();

        internal ISettings<TInterface> CreateWrapper(IServiceProvider serviceProvider)
        {
            // Throws when no ISettings<TImplementation> is registered; the wrapper exposes the
            // TImplementation registration as ISettings<TInterface>.
            return new SettingsWrapper<TInterface, TImplementation>(serviceProvider.GetRequiredService<ISettings<TImplementation>>());
        }
    }
}
