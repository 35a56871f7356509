/*
 * Mirrors autostop as a notification: enabling shows one carrying the stop time, and disabling
 * removes it. Clearing before adding means enabling again with a new time leaves one notification,
 * not two.
 */
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Ui.ApplicationModels.Autostop.Events;

namespace Screamer.Core.Ui.ApplicationModels.Notifications.Providers;



public class AutostopNotificationProvider(INotificationModel notificationModel)
    : IObserve<AutostopEnabled>,
      IObserve<AutostopDisabled>
{
    private readonly INotificationModel _notificationModel = notificationModel;

    private readonly Guid _guid = Guid.NewGuid();



    public Task Handle(AutostopEnabled message)
    {
        _notificationModel.ClearNotifications(_guid);
        _notificationModel.AddNotification(new AutoStopNotification(_guid, message.AtTime));

        return Task.CompletedTask;
    }

    public Task Handle(AutostopDisabled message)
    {
        _notificationModel.ClearNotifications(_guid);

        return Task.CompletedTask;
    }
}
