/*
 * Plain notification view model that exposes the notification's message and dismiss text, with
 * dismissal through the inherited command. The parameterless constructor supplies an error-type
 * sample for the designer.
 */
namespace Screamer.Windows.Views.NotificationBar.Notifications;

public class NotificationViewModel : NotificationObject
{
    public NotificationViewModel() : base(new DesignerNotificationModel(), new Notification(
        Guid.NewGuid(),
        NotificationType.Error,
        "Something, something, notification",
        "Dismiss"))
    {
    }

    public NotificationViewModel(INotificationModel notificationModel, Notification notification) : base(notificationModel, notification)
    {
    }

    public string Message => Notification.Message;

    public string DismissText => Notification.DismissText;
}
