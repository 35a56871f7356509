/*
 * Code-behind that only builds the notification control's XAML-defined content on construction.
 */
using System.Windows.Controls;

namespace Screamer.Ui.Desktop.Views.NotificationBar.Notifications;

public partial class NotificationView : UserControl
{
    public NotificationView()
    {
        InitializeComponent();
    }
}
