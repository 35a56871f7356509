/*
 * Code-behind for the view of an automatic stop notification; its constructor only loads the
 * XAML-defined components.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Screamer.Windows.Configuration;

namespace Screamer.Windows.Views.NotificationBar.Notifications
{
    public partial class AutostopView : UserControl
    {
        public AutostopView()
        {
            InitializeComponent();
        }
    }
}
