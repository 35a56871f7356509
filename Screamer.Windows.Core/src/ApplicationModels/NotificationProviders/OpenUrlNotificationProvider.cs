/*
 * Shows one open-URL notification for this provider instance when requested.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Windows.Core.Messages.Commands;

namespace Screamer.Windows.Core.ApplicationModels.NotificationProviders;

public class OpenUrlNotificationProvider : IExecute<ShowOpenUrlNotification>
{
    private readonly Guid id = Guid.NewGuid();
    private readonly INotificationModel notificationModel;

    public OpenUrlNotificationProvider(INotificationModel notificationModel)
    {
        this.notificationModel = notificationModel;
    }
        
    public Task Handle(ShowOpenUrlNotification message)
    {
        // Any entry with this provider's id blocks a new one, so repeated commands do not stack;
        // once that entry is removed, the next command adds one again.
        if (notificationModel.Notifications.Any(IsOpenUrlNotification))
        {
            return Task.CompletedTask;
        }
            
        notificationModel.AddNotification(new OpenUrlNotification(id));

        return Task.CompletedTask;
    }
        
    private bool IsOpenUrlNotification(Notification notification)
    {
        return notification.ProviderId == id;
    }
}
