/*
 * Code-behind that only builds the autostop control's XAML-defined content on construction.
 */
using System.Windows.Controls;

namespace Screamer.Ui.Desktop.Views.NotificationBar.Notifications;

public partial class AutostopView : UserControl
{
    public AutostopView()
    {
        InitializeComponent();
    }
}
