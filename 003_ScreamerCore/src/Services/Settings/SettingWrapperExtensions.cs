using Microsoft.Extensions.DependencyInjection;

namespace Screamer.Core.Services.Settings {
    public static class SettingWrapperExtensions
    {
        public static IServiceCollection AddBaseSettings<TBase, TActual>(this IServiceCollection services) where TBase : class, new() where TActual : class, TBase, new()
        {
            // Settings<TActual> must be registered separately, or GetRequiredService throws on
            // first resolution. As a singleton, the factory runs once per container.
            services.AddSingleton<ISettings<TBase>>(s => 
                new Settings<TActual>(s.GetRequiredService<Settings<TActual>>()));

            return services;
        }
    }
}
