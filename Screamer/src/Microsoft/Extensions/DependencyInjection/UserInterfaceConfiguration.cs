/*
 * Registers every view and view model type found by the resolvers as transient, plus a view model
 * factory, so that windows can be resolved from a service scope.
 */
using System;
using Screamer.Ui.Desktop.Configuration;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class UserInterfaceConfiguration
    {
        public static IServiceCollection AddViews(this IServiceCollection services)
        {
            // Each resolved type gets a fresh instance per request.
            foreach (Type type in new ViewResolver().ResolveStatically())
            {
                services.AddTransient(type);
            }

            return services;
        }

        public static IServiceCollection AddViewModels(this IServiceCollection services)
        {
            foreach (Type type in new ViewModelResolver().ResolveStatically())
            {
                services.AddTransient(type);
            }

            // Scoped means one factory per scope. App creates one scope at startup, so the main
            // window's services share it.
            services.AddScoped<IViewModelFactory, ViewModelFactory>();

            return services;
        }
    }
}
