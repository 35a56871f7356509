/*
 * Code-behind for the edit-station view; once the view has loaded, it moves keyboard focus to the
 * Title control so typing starts there.
 */
using System.Windows;
using System.Windows.Controls;

namespace Screamer.Windows.Views.Tabs.EditStation;

/// <summary>
/// Interaction logic for EditStationView.xaml
/// </summary>
public partial class EditStationView : UserControl
{
    public EditStationView()
    {
        this.InitializeComponent();
        this.Loaded += (sender, e) =>
        {
            this.Title.Focus();
        };
    }
}
