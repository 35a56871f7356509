/*
 * WPF user control code-behind; its visual layout comes entirely from the paired markup.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using H.NotifyIcon;
using CommunityToolkit.Mvvm.Input;

namespace Screamer.Ui.Desktop.Views
{
    public partial class MenuView : UserControl
    {
        public MenuView()
        {
            // Loads the markup-defined child elements, which stay unavailable until this call.
            InitializeComponent();
        }
    }
}
