using Microsoft.Extensions.DependencyInjection;

namespace Screamer.Core.Services.Settings {
    public static partial class SettingWrapperExtensions
    {
        public static IServiceCollection AddBaseSettings<TBase, TActual>(this IServiceCollection services) where TBase : class, new() where TActual : class, TBase, new()
        {
            // ISettings<TActual> must be registered separately, or GetRequiredService throws on
            // first resolution. As a singleton, the factory runs once per container.
            services.AddSingleton<ISettings<TBase>>(s => 
                new SettingsWrapper<TBase, TActual>(s.GetRequiredService<ISettings<TActual>>()));

            return services;
        }
    }
}
