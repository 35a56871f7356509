/*
 * Base for notification-bar view models: it keeps the notification and the model that owns the
 * notification list, offers a DismissCommand that removes the notification from that model, and
 * picks a fixed gradient background from the notification type.
 */
namespace Screamer.Windows.Views.NotificationBar.Notifications;

public abstract class NotificationObject : ObservableValidator
{
    private readonly INotificationModel notificationModel;

    protected NotificationObject(INotificationModel notificationModel, Notification notification)
    {
        this.notificationModel = notificationModel;

        DismissCommand = new RelayCommand(Dismiss);

        Background = GetBackGroundBrush(notification.NotificationType);
        Notification = notification;
    }

    public IRelayCommand DismissCommand { get; }

    public LinearGradientBrush Background { get; }

    public Notification Notification { get; }

    /// <summary>
    /// Removal is keyed by the Notification instance passed to the constructor.
    /// </summary>
    public virtual void Dismiss()
    {
        notificationModel.RemoveNotification(Notification);
    }

    /// <summary>
    /// Each listed type maps to a vertical gradient (angle 90) between two fixed shades; any other
    /// type, including None, falls back to grey.
    /// </summary>
    private static LinearGradientBrush GetBackGroundBrush(NotificationType notificationType)
    {
        return notificationType switch
        {
            NotificationType.Error => new LinearGradientBrush(GetColor("#A31B1B"), GetColor("#5F1515"), 90),
            NotificationType.Warning => new LinearGradientBrush(GetColor("#916528"), GetColor("#5E4420"), 90),
            NotificationType.Information => new LinearGradientBrush(GetColor("#3C873A"), GetColor("#32592F"), 90),
            _ => new LinearGradientBrush(GetColor("#626262"), GetColor("#313131"), 90)
        };
    }

    private static Color GetColor(string hex)
        => (Color)ColorConverter.ConvertFromString(hex);
}
