/*
 * Code-behind for the add-station view; once the control has loaded, it moves keyboard focus to
 * the element named Title.
 */
using System.Windows;
using System.Windows.Controls;

namespace Screamer.Ui.Desktop.Views.Tabs.AddStation;

public partial class AddStationView : UserControl
{
    public AddStationView()
    {
        InitializeComponent();

        Loaded += AddStationView_Loaded;
    }

    private void AddStationView_Loaded(object sender, RoutedEventArgs e)
    {
        Title.Focus();
    }
}
