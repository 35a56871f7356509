/*
 * Code-behind for the notification bar view; its constructor only loads the XAML-defined
 * components.
 */
using System.Windows.Controls;

namespace Screamer.Windows.Views.NotificationBar
{
    public partial class NotificationBarView : UserControl
    {
        public NotificationBarView()
        {
            InitializeComponent();
        }
    }
}
