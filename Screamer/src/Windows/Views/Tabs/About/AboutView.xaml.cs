/*
 * Code-behind for the About tab view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Screamer.Windows.Views.Tabs.About
{
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
