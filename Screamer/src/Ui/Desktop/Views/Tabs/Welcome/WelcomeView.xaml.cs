/*
 * Code-behind for the welcome tab; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Screamer.Ui.Desktop.Views.Tabs.Welcome;

public partial class WelcomeView : UserControl
{
    public WelcomeView()
    {
        InitializeComponent();
    }
}
