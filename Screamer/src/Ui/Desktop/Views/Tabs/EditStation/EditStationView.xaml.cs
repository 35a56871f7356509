/*
 * Code-behind for the station editing view that puts keyboard focus on the Title element once the
 * view has loaded.
 */
using System.Windows;

namespace Screamer.Ui.Desktop.Views.Tabs.EditStation;

/// <summary>
/// Interaction logic for EditStationView.xaml
/// </summary>
public partial class EditStationView
{
    public EditStationView()
    {
        InitializeComponent();

        Loaded += EditStationView_Loaded;
    }

    /// <summary>
    /// Focus is set in the Loaded handler, after the element is part of the visual tree.
    /// </summary>
    private void EditStationView_Loaded(object sender, RoutedEventArgs e)
    {
        Title.Focus();
    }
}
