/*
 * Handles ShowApplicationNotification by adding a dismissable notification with the command's type
 * and text.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Windows.Core.Messages.Commands;
using Screamer.Core.Configuration;

namespace Screamer.Windows.Core.ApplicationModels.NotificationProviders;

public class ApplicationNotificationProvider : IExecute<ShowApplicationNotification>
{
    private readonly Guid id = Guid.NewGuid();
    private readonly INotificationModel notificationModel;

    public ApplicationNotificationProvider(INotificationModel notificationModel)
    {
        this.notificationModel = notificationModel;
    }

    public Task Handle(ShowApplicationNotification message)
    {
        // Skips when this provider already shows the same text; only the message is compared, so
        // the same text with another type also counts as a duplicate.
        if (notificationModel.Notifications.Any(n => n.ProviderId == id && n.Message == message.Message))
        {
            return Task.CompletedTask;
        }

        notificationModel.AddNotification(new Notification(
                id, 
                message.NotificationType, 
                message.Message,
                Strings.NOTIFICATION_DISMISS
        ));
        return Task.CompletedTask;
    }
}
