/*
 * Exposes a notification's message and dismiss text for binding, reading both from the
 * Notification held by the NotificationObject base.
 */
using System;
using Screamer.Core.Ui.ApplicationModels.Notifications;

namespace Screamer.Ui.Desktop.Views.NotificationBar.Notifications;

public class NotificationViewModel : NotificationObject
{
    public string Message => Notification.Message;
    public string DismissText => Notification.DismissText;

    /// <summary>
    /// The parameterless constructor pairs a DesignerNotificationModel with a sample Danger
    /// notification that gets a fresh Guid.
    /// </summary>
    public NotificationViewModel() : base(new DesignerNotificationModel(), new Notification(Guid.NewGuid(), NotificationType.Danger, "Something, something, notification", "Dismiss"))
    {
    }

    public NotificationViewModel(INotificationModel notificationModel, Notification notification)
        : base(notificationModel, notification)
    {
    }
}
