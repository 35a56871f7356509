/*
 * Shows a progress notification's message and adds no command of its own, so the inherited
 * DismissCommand is its only action. The parameterless constructor gives the designer a sample.
 */
namespace Screamer.Windows.Views.NotificationBar.Notifications;

public class ProgressViewModel : NotificationObject
{
    private readonly ProgressNotification notification;

    public ProgressViewModel() : this(
        new DesignerNotificationModel(),
        new ProgressNotification(Guid.NewGuid(), NotificationType.None, "Doing something really important dude.."))
    {
    }

    public ProgressViewModel(INotificationModel notificationModel, ProgressNotification notification) : base(notificationModel, notification)
    {
        this.notification = notification;
    }

    public string Message => notification.Message;
}
