/*
 * Registers the UI application models in the service collection. AddStatically names each model
 * type explicitly. IsMatch gives the rule for picking model types by namespace and name.
 */
using Microsoft.Extensions.DependencyInjection;
using Screamer.Core.Configuration;
using System.Text.RegularExpressions;

namespace Screamer.Core.Ui.ApplicationModels;



public class ScreamerCoreUiApplicationModels : StaticServiceRegistrator
{
    private static readonly Regex ModelRegex = new("(Model)$");



    public override void AddStatically(IServiceCollection services)
    {
        AddService(services, typeof(AlbumArtModel));
        AddService(services, typeof(ApplicationModel));
        AddService(services, typeof(Audio.AudioModel));
        AddService(services, typeof(Autostop.AutostopModel));
        AddService(services, typeof(Favorites.FavoriteModel));
        AddService(services, typeof(LevelMeterModel));
        AddService(services, typeof(LogModel));
        AddService(services, typeof(Notifications.NotificationModel));
        AddService(services, typeof(Search.SearchModel));
        AddService(services, typeof(Streaming.StreamModel));
        AddService(services, typeof(Tabs.TabModel));
        AddService(services, typeof(UserStations.UserStationModel));
    }

    protected override void AddService(IServiceCollection services, Type type)
    {
        // As singletons, each model has one shared instance per container, so every consumer sees
        // the same state, such as one notification list.
        services.AddSingleton(type);
    }

    protected override bool IsMatch(Type type)
    {
        // The trailing dot in the prefix rejects types directly in
        // Screamer.Core.Ui.ApplicationModels but accepts
        // Screamer.Core.Ui.ApplicationModels.Search. A null namespace fails the equality check.
        // The regex is case-sensitive: SearchModel matches, while ModelCache and Searchmodel do
        // not.
        return type.IsClass && !type.IsAbstract
                            && type.Namespace?.StartsWith("Screamer.Core.Ui.ApplicationModels.", StringComparison.Ordinal) == true
                            && GetModelRegex().IsMatch(type.Name);
    }

    private static Regex GetModelRegex()
    {
        return ModelRegex;
    }
}
