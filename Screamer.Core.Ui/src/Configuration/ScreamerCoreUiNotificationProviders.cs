/*
 * Registers the UI notification provider classes as singletons in the DI container. AddStatically
 * lists eight provider types by hand. IsMatch gives the rule such a type must meet: a concrete
 * class in the Providers namespace whose name ends with "NotificationProvider".
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Screamer.Core.Configuration;
using Screamer.Core.Ui.ApplicationModels.Notifications.Providers;

namespace Screamer.Core.Ui.Configuration;

public class ScreamerCoreUiNotificationProviders : StaticServiceRegistrator
{
    public override void AddStatically(IServiceCollection services)
    {
        AddService(services, typeof(AddStationNotificationProvider));
        AddService(services, typeof(ApplicationNotificationProvider));
        AddService(services, typeof(AudioInitializationNotificationProvider));
        AddService(services, typeof(AutostopNotificationProvider));
        AddService(services, typeof(ConfirmActionNotificationProvider));
        AddService(services, typeof(OpenUrlNotificationProvider));
        AddService(services, typeof(StationUpdateNotificationProvider));
        AddService(services, typeof(StoppedPlaybackNotificationProvider));
    }

    protected override void AddService(IServiceCollection services, Type type)
    {
        // Registered under its own concrete type, so a container hands out one shared instance per
        // provider type.
        services.AddSingleton(type);
    }

    protected override bool IsMatch(Type type)
    {
        // The namespace must match exactly, so classes in sub-namespaces fail. The name suffix is
        // compared ordinally, so the check is case-sensitive.
        return type
            is {
                IsClass: true,
                IsAbstract: false,
                Namespace: "Screamer.Core.Ui.ApplicationModels.Notifications.Providers"
            } && type.Name.EndsWith("NotificationProvider", StringComparison.Ordinal);
    }
}
