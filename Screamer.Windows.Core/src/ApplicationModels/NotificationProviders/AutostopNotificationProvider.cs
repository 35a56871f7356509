/*
 * Keeps at most one autostop notification: enabling replaces it with one showing the stop time,
 * and disabling removes it.
 */
using System;
using System.Threading.Tasks;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Windows.Core.Messages.Events;

namespace Screamer.Windows.Core.ApplicationModels.NotificationProviders;

public class AutostopNotificationProvider : IObserve<AutostopEnabled>, IObserve<AutostopDisabled>
{
    private readonly Guid id = Guid.NewGuid();
    private readonly INotificationModel notificationModel;

    public AutostopNotificationProvider(INotificationModel notificationModel)
    {
        this.notificationModel = notificationModel;
    }
        
    public Task Handle(AutostopEnabled message)
    {
        notificationModel.ClearNotifications(id);
        // The stop time is passed through from the message unchanged.
        notificationModel.AddNotification(new AutoStopNotification(id, message.AtTime));
        return Task.CompletedTask;
    }

    public Task Handle(AutostopDisabled message)
    {
        notificationModel.ClearNotifications(id);
        return Task.CompletedTask;
    }
}
