using System.Windows.Controls;

namespace Screamer.Windows.Views.Tabs.Welcome
{
    /// <summary>
    /// Interaction logic for WelcomeView.xaml
    /// </summary>
    public partial class WelcomeView : UserControl
    {
        /// <summary>
        /// The view binds to WelcomeViewModel.
        /// </summary>
        public WelcomeView()
        {
            InitializeComponent();
        }
    }
}
