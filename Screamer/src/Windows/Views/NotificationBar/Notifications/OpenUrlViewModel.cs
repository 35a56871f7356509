/*
 * Lets the user type a stream URL and open it. Url is validated on every set against Required and
 * StreamUrl, and validation changes refresh whether OpenCommand can run. Opening, by command or by
 * the Return key, connects the stream model to the URL and dismisses the notification, while
 * Escape dismisses without connecting.
 */
namespace Screamer.Windows.Views.NotificationBar.Notifications;

public class OpenUrlViewModel : NotificationObject
{
    private readonly IStreamModel streamModel;

    public IAsyncRelayCommand OpenCommand { get; }

    [Required(AllowEmptyStrings = false)]
    [StreamUrl]
    public string Url
    {
        get => url;
        // Passing true validates on each assignment, which raises ErrorsChanged.
        set => SetProperty(ref url, value, true);
    }

    public OpenUrlViewModel() : this(
        new DesignerNotificationModel(),
        new DesignerStreamModel(),
        new OpenUrlNotification(Guid.NewGuid()))
    {
        Url = "https://www.friskyradio.com/frisky.m3u";
    }

    private string url = string.Empty;

    public OpenUrlViewModel(
        INotificationModel notificationModel,
        IStreamModel streamModel,
        OpenUrlNotification notification)
        : base(notificationModel, notification)
    {
        this.streamModel = streamModel;

        OpenCommand = new AsyncRelayCommand(Open, () => StreamUrlAttribute.ValidUrl(Url));
        ErrorsChanged += (_, _) => OpenCommand.NotifyCanExecuteChanged();
    }

    private Task Open()
    {
        // If the URL does not parse as an absolute URI or fails CanConnectTo, nothing happens and
        // a completed task is returned.
        if (Uri.TryCreate(Url, UriKind.Absolute, out var uri) && uri.CanConnectTo())
        {
            Dismiss();
            return streamModel.ConnectToUrl(uri);
        }

        return Task.CompletedTask;
    }

    public void PreviewKeyDown(KeyEventArgs eventArgs)
    {
        Guard.IsNotNull(eventArgs);

        if (eventArgs.Key == Key.Return && Uri.TryCreate(Url, UriKind.Absolute, out var uri))
        {
            if (uri.CanConnectTo())
            {
                streamModel.ConnectToUrl(uri);
                Dismiss();
            }
        }

        if (eventArgs.Key == Key.Escape)
        {
            Dismiss();
        }
    }
}
