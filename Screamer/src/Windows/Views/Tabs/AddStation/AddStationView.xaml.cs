/*
 * Code-behind for the add-station view; once the view has loaded, it moves keyboard focus to the
 * Title control so typing starts there.
 */
using System.Windows;
using System.Windows.Controls;

namespace Screamer.Windows.Views.Tabs.AddStation;

/// <summary>
/// Interaction logic for AddStationView.xaml
/// </summary>
public partial class AddStationView : UserControl
{
    public AddStationView()
    {
        this.InitializeComponent();
        this.Loaded += (sender, e) =>
        {
            this.Title.Focus();
        };
    }
}
