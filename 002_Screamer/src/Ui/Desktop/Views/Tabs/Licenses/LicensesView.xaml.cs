using Screamer.Core.Services.Injectables;

namespace Screamer.Ui.Desktop.Views.Tabs.Licenses;

/// <summary>
/// Interaction logic for LicensesView.xaml
/// </summary>
[RegisterSingleton(typeof(LicensesView))]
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
