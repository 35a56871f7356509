using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Stations.Events;
using Screamer.Core.Services.Stations.Models;

namespace Screamer.Core.Ui.ApplicationModels.Notifications.Providers;



public class StationUpdateNotificationProvider(INotificationModel notificationModel, IStationProvider stationProvider) : IObserve<StationUpdateStarted>,
                                                                                                                          IObserve<StationUpdateCompleted>
{
    private readonly INotificationModel _notificationModel = notificationModel;
    private readonly IStationProvider _stationProvider = stationProvider;

    private readonly Guid _guid = Guid.NewGuid();



    public Task Handle(StationUpdateStarted message)
    {
        // Progress is shown for user requests. Background updates show it only when no station has
        // ever been updated, which also holds for an empty station list.
        if (message.RequestedByUser || _stationProvider.Stations.All(x => x.DateUpdated == null))
        {
            _notificationModel.ClearNotifications(_guid);
            _notificationModel.AddNotification(new ProgressNotification(_guid, NotificationType.Neutral, "Loading stations"));
        }

        return Task.CompletedTask;
    }

    public Task Handle(StationUpdateCompleted message)
    {
        // Always cleared, even after background updates that never showed progress.
        _notificationModel.ClearNotifications(_guid);

        // Background updates end silently. Only user requests report their result.
        if (!message.RequestedByUser)
            return Task.CompletedTask;

        // Results not listed here leave no notification.
        switch (message.Result)
        {
            case StationUpdateResult.Error:
                _notificationModel.AddNotification(new Notification(_guid, NotificationType.Warning, "Failed to update stations", Notification.DefaultIcon));
                break;

            case StationUpdateResult.Cached:
                _notificationModel.AddNotification(new Notification(_guid, NotificationType.Positive, "Resolved stations from cache", Notification.DefaultIcon));
                break;

            case StationUpdateResult.Online:
                _notificationModel.AddNotification(new Notification(_guid, NotificationType.Positive, "Loaded stations online", Notification.DefaultIcon));
                break;
        }

        return Task.CompletedTask;
    }
}
