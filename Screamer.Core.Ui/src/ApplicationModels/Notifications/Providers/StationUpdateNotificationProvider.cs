/*
 * Shows the progress and outcome of station updates. A start event puts up a Loading stations
 * progress notification when the user asked for the update or no stations are loaded yet. The
 * completion event removes it, then reports the result only for user requests. Each step clears
 * this provider's notifications first, so at most one of its messages is on display.
 */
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
        // Progress is shown for user requests. Background updates show it only when there is no
        // station yet.
        if (message.RequestedByUser || _stationProvider.Stations.Count == 0)
        {
            _notificationModel.ClearNotifications(_guid);
            _notificationModel.AddNotification(new ProgressNotification(_guid, NotificationType.Neutral, "Loading stations"));
        }

        return Task.CompletedTask;
    }

    public Task Handle(StationUpdateCompleted message)
    {
        _notificationModel.ClearNotifications(_guid);

        // Background updates end silently, even a failed one whose progress was shown because the
        // station list was empty.
        if (!message.RequestedByUser)
            return Task.CompletedTask;

        // A result other than these three cases adds nothing, leaving this provider's
        // notifications cleared.
        switch (message.Result)
        {
            case StationUpdateResult.Failed:
                _notificationModel.AddNotification(new Notification(_guid, NotificationType.Warning, "Failed to update stations"));
                break;

            case StationUpdateResult.AlreadyUpToDate:
                _notificationModel.AddNotification(new Notification(_guid, NotificationType.Positive, "Resolved stations from cache"));
                break;

            case StationUpdateResult.Updated:
                _notificationModel.AddNotification(new Notification(_guid, NotificationType.Positive, "Loaded stations online"));
                break;
        }

        return Task.CompletedTask;
    }
}
