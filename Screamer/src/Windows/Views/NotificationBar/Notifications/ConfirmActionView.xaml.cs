/*
 * Code-behind for the confirm action notification view; its constructor only loads the
 * XAML-defined components.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace Screamer.Windows.Views.NotificationBar.Notifications
{
    public partial class ConfirmActionView : UserControl
    {
        public ConfirmActionView()
        {
            InitializeComponent();
        }
    }
}
