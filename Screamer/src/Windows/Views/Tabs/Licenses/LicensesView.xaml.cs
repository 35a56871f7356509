using System.Windows.Controls;

namespace Screamer.Windows.Views.Tabs.Licenses;

/// <summary>
/// Interaction logic for LicensesView.xaml
/// </summary>
public partial class LicensesView : UserControl
{
    /// <summary>
    /// Standard XAML initialisation; no code-behind logic.
    /// </summary>
    public LicensesView()
    {
        this.InitializeComponent();
    }
}
