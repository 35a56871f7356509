/*
 * Registers each type from ApplicationModelResolver.ResolveStatically as a singleton, so one
 * shared instance serves the whole container.
 */
using Screamer.Core.Configuration;

// ReSharper disable once CheckNamespace
namespace Microsoft.Extensions.DependencyInjection
{
    public static class ApplicationModelsConfiguration
    {
        public static IServiceCollection AddCoreApplicationModels(this IServiceCollection services)
        {
            foreach (var type in new ApplicationModelResolver().ResolveStatically())
            {
                // Registered under the concrete type itself, not under its interfaces.
                services.AddSingleton(type);
            }

            return services;
        }
    }
}
