/*
 * Handles ConfirmAction commands by showing a notification with confirm and dismiss buttons that
 * runs the command's action.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Messages.Commands;

namespace Screamer.Windows.Core.ApplicationModels.NotificationProviders;

public class ConfirmActionNotificationProvider : IExecute<ConfirmAction>
{
    private readonly Guid id = Guid.NewGuid();
    private readonly INotificationModel notificationModel;

    public ConfirmActionNotificationProvider(INotificationModel notificationModel)
    {
        this.notificationModel = notificationModel;
    }
        
    public Task Handle(ConfirmAction message)
    {
        // Only this provider's ConfirmActionNotification entries are considered, so matching text
        // from another provider does not block.
        var existingNotifications = notificationModel.Notifications
            .Where(n => n.ProviderId == id)
            .OfType<ConfirmActionNotification>()
            .ToList();
        
        // Same text is skipped even if the action differs, so the first action shown stays in
        // effect.
        if (existingNotifications.Any(n => n.Message == message.Message))
        {
            return Task.CompletedTask;
        }
            
        notificationModel.AddNotification(new ConfirmActionNotification(
            id, 
            message.NotificationType, 
            message.Message, 
            message.ConfirmText, 
            message.DismissText,
            message.Action
        ));

        return Task.CompletedTask;
    }
}
