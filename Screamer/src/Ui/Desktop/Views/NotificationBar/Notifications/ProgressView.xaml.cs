/*
 * Code-behind that only builds the progress control's XAML-defined content on construction.
 */
using System.Windows.Controls;

namespace Screamer.Ui.Desktop.Views.NotificationBar.Notifications;

public partial class ProgressView : UserControl
{
    public ProgressView()
    {
        InitializeComponent();
    }
}
