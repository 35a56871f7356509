
namespace Screamer.Ui.Desktop.Views.Tabs.Licenses;

/// <summary>
/// Interaction logic for LicensesView.xaml
/// </summary>
public partial class LicensesView
{
    /// <summary>
    /// Builds the licences tab; it has no behaviour beyond its markup.
    /// </summary>
    public LicensesView()
    {
        InitializeComponent();
    }
}
