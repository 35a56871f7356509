/*
 * Code-behind for the About tab view, which only loads its markup.
 */
using System.Windows.Controls;

namespace Screamer.Ui.Desktop.Views.Tabs.About;

public partial class AboutView : UserControl
{
    public AboutView()
    {
        InitializeComponent();
    }
}
