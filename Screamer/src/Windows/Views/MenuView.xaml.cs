using System.Windows.Controls;

namespace Screamer.Windows.Views
{
    /// <summary>
    ///     Interaction logic for MenuView.xaml
    /// </summary>
    public partial class MenuView : UserControl
    {
        /// <summary>
        /// The menu content itself lives in the view model; this view only hosts the XAML.
        /// </summary>
        public MenuView()
        {
            InitializeComponent();
        }
    }
}
