/*
 * Presents a confirm-or-cancel notification whose message and button texts are read live from the
 * notification; confirming runs the notification's action and then removes it through the
 * inherited Dismiss.
 */
namespace Screamer.Windows.Views.NotificationBar.Notifications;

public class ConfirmActionViewModel : NotificationObject
{
    private readonly ConfirmActionNotification notification;

    public IRelayCommand ConfirmCommand { get; }

    public LinkViewModel Link { get; }

    public string Message => notification.Message;

    public string ConfirmText => notification.ConfirmText;

    public string CancelText => notification.DismissText;

    public ConfirmActionViewModel()
        : this(new DesignerNotificationModel(), new ConfirmActionNotification(Guid.NewGuid(), NotificationType.Information, "Do you want to perform some type of action?", "Hell yes", "Naw, I'm cool", () => { }).WithLink("Read more", () => { }))
    {
    }

    public ConfirmActionViewModel(INotificationModel notificationModel, ConfirmActionNotification notification)
        : base(notificationModel, notification)
    {
        this.notification = notification;

        ConfirmCommand = new RelayCommand(Confirm);

        // The lambdas defer reading the link text and invoking the link action until LinkViewModel
        // calls them.
        Link = new LinkViewModel(() => notification.LinkText, () => notification.LinkAction());
    }

    /// <summary>
    /// The action runs before dismissal, so an exception from it leaves the notification in place.
    /// </summary>
    private void Confirm()
    {
        notification.Action.Invoke();
        Dismiss();
    }
}
