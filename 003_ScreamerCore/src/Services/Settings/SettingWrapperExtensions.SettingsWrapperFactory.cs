using System;
using Microsoft.Extensions.DependencyInjection;

namespace Screamer.Core.Services.Settings;

public static partial class SettingWrapperExtensions
{
    /// <summary>
    ///     Creates a <see cref="SettingsWrapper{TInterface,TImplementation}"/> from a service provider.
    /// </summary>
    private sealed class SettingsWrapperWrapper<T0, T1>
        where T0 : class, new()
        where T1 : class, T0, new()
    {
        /// <summary>
        /// One shared instance per closed T0/T1 pair; the type holds no state, so every caller can
        /// reuse it.
        /// </summary>
        internal static readonly SettingsWrapperWrapper<T0, T1> Instance = new SettingsWrapperWrapper<T0, T1>();

        internal ISettings<T0> CreateWrapper(IServiceProvider isp)
        {
            // Throws when no ISettings<T1> is registered; the wrapper exposes the T1 registration
            // as ISettings<T0>.
            return new SettingsWrapper<T0, T1>(isp.GetRequiredService<ISettings<T1>>());
        }
    }
}
