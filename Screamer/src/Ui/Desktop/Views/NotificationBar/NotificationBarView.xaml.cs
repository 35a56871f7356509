/*
 * Code-behind for the notification bar view, which only loads its markup.
 */
using System.Windows.Controls;

namespace Screamer.Ui.Desktop.Views.NotificationBar;

public partial class NotificationBarView : UserControl
{
    public NotificationBarView()
    {
        InitializeComponent();
    }
}
