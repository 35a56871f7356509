/*
 * Shows an application message on a ShowApplicationNotification command. It does this only when no
 * message from this provider is on display. Later messages are dropped, not queued, until the
 * shown one is removed.
 */
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Ui.ApplicationModels.Notifications.Commands;

namespace Screamer.Core.Ui.ApplicationModels.Notifications.Providers;



public class ApplicationNotificationProvider(INotificationModel notificationModel)
    : IExecute<ShowApplicationNotification>
{
    private readonly INotificationModel _notificationModel = notificationModel;

    private readonly Guid _guid = Guid.NewGuid();



    public Task Handle(ShowApplicationNotification message)
    {
        if (_notificationModel.Notifications.Any(x => x.ProviderId == _guid))
            return Task.CompletedTask;

        _notificationModel.AddNotification(new Notification(_guid, message.NotificationType, message.Message));

        return Task.CompletedTask;
    }
}
