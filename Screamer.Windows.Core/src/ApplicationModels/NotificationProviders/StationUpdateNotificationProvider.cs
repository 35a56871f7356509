/*
 * Reports station list updates. A progress notification appears when an update starts, if the user
 * requested it or every known station is user-defined. On completion the progress notification is
 * always cleared, and a result notification follows only for user-requested updates.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Screamer.Core.Models;
using Screamer.Core.Configuration;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Stations.Models;
using Screamer.Core.Services.Stations.Events;

namespace Screamer.Windows.Core.ApplicationModels.NotificationProviders;

public class StationUpdateNotificationProvider : IObserve<StationUpdateStarted>, IObserve<StationUpdateCompleted>
{
    private readonly Guid id = Guid.NewGuid();
    private readonly INotificationModel notificationModel;
    private readonly IStationProvider stationProvider;

    public StationUpdateNotificationProvider(
        INotificationModel notificationModel,
        IStationProvider stationProvider)
    {
        this.notificationModel = notificationModel;
        this.stationProvider = stationProvider;
    }

    public Task Handle(StationUpdateStarted message)
    {
        // All returns true on an empty list, so with no stations at all the progress notification
        // is still shown.
        if (message.RequestedByUser || stationProvider.Stations.All(s => s.Source == StationSource.UserDefined))
        {
            notificationModel.ClearNotifications(id);
            notificationModel.AddNotification(new ProgressNotification(id, NotificationType.Information, Strings.NOTIFICATION_STATIONS_LOAD));
        }

        return Task.CompletedTask;
    }

    public Task Handle(StationUpdateCompleted message)
    {
        // Cleared before the RequestedByUser check so that progress shown for an automatic update
        // is removed as well.
        notificationModel.ClearNotifications(id);

        if (!message.RequestedByUser)
        {
            return Task.CompletedTask;
        }
            
        // A result other than these three cases adds nothing; Unavailable is reported with the
        // Success type.
        switch (message.Result)
        {
            case StationUpdateResult.Updated:
                notificationModel.AddNotification(new Notification(id, NotificationType.Success, Strings.NOTIFICATION_STATIONS_UPDATED, Strings.NOTIFICATION_DISMISS));
                break;
            case StationUpdateResult.Unavailable:
                notificationModel.AddNotification(new Notification(id, NotificationType.Success, Strings.NOTIFICATION_STATIONS_NO_UPDATE, Strings.NOTIFICATION_DISMISS));
                break;
            case StationUpdateResult.Failed:
                notificationModel.AddNotification(new Notification(id, NotificationType.Warning, Strings.NOTIFICATION_STATIONS_FAILED, Strings.NOTIFICATION_DISMISS));
                break;
        }

        return Task.CompletedTask;
    }
}
