/*
 * Registers UI service handlers as singletons in the DI container, with six types listed in
 * AddStatically. IsMatch accepts concrete, non-interface types in a namespace beginning with
 * "Screamer.Core.Ui.Services" that are hosted services or dispatcher handlers.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Screamer.Core.Configuration;
using Screamer.Core.Services.Dispatcher;

namespace Screamer.Core.Ui.Configuration;

public class ScreamerCoreUiServices : StaticServiceRegistrator
{
    public override void AddStatically(IServiceCollection services)
    {
        AddService(services, typeof(Services.ErrorHandling.UiErrorHandler));
        AddService(services, typeof(Services.HealthHandler));
        AddService(services, typeof(Services.Migration.MigrationHandler));
        AddService(services, typeof(Services.PowerHandler));
        AddService(services, typeof(Services.RegistryHandler));
        AddService(services, typeof(Services.WorkspaceHandler));
    }

    protected override void AddService(IServiceCollection services, Type type)
    {
        services.AddSingleton(type);
    }

    protected override bool IsMatch(Type type)
    {
        // Rejecting a null namespace first keeps the StartsWith call below from running on null.
        if (type.Namespace is null || type.IsAbstract || type.IsInterface)
        {
            return false;
        }
        
        // This is a prefix test, so sub-namespaces such as Services.Migration and
        // Services.ErrorHandling pass.
        if (!type.Namespace.StartsWith("Screamer.Core.Ui.Services", StringComparison.Ordinal))
        {
            return false;
        }

        return typeof(IHostedService).IsAssignableFrom(type) || HandlerLocator.IsDispatcherHandler(type);
    }
}
