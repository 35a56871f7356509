/*
 * Code-behind for the control bar view; it only loads its XAML.
 */
namespace Screamer.Ui.Desktop.Views.ControlBar
{
    public partial class ControlBarView
    {
        public ControlBarView()
        {
            InitializeComponent();
        }
    }
}
