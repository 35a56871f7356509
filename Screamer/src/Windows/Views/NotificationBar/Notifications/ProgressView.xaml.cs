namespace Screamer.Windows.Views.NotificationBar.Notifications;

/// <summary>
/// Interaction logic for ProgressView.xaml
/// </summary>
public partial class ProgressView
{
    /// <summary>
    /// Parameterless constructor required for XAML instantiation.
    /// </summary>
    public ProgressView()
    {
        InitializeComponent();
    }
}
