namespace Screamer.Windows.Views.NotificationBar.Notifications;

/// <summary>
/// Interaction logic for NotificationView.xaml
/// </summary>
public partial class NotificationView
{
    /// <summary>
    /// Parameterless constructor required for XAML instantiation.
    /// </summary>
    public NotificationView()
    {
        InitializeComponent();
    }
}
