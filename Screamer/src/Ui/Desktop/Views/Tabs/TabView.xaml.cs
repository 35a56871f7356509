/*
 * Code-behind for the tab strip. It sends mouse-up and selection events to the TabViewModel in its
 * DataContext, along with the tab view model bound to the clicked element or selected item. It
 * also swallows mouse wheel events over the content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Screamer.Ui.Desktop.Views;

namespace Screamer.Ui.Desktop.Views.Tabs;

public partial class TabView : UserControl
{
    public TabView()
    {
        InitializeComponent();
    }

    private void Tab_MouseUp(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is TabViewModel model)
        {
            if (e.OriginalSource is FrameworkElement element)
            {
                if (element.DataContext is ITabViewModel tab)
                {
                    model.TabMouseUp(tab, e);
                }
            }
        }
    }

    private void Items_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (DataContext is TabViewModel model)
        {
            // SelectionChanged bubbles up from nested selectors, so only a change raised by Items
            // itself activates a tab.
            if (e.OriginalSource == Items)
            {
                if (Items.SelectedItem is ITabViewModel tab)
                {
                    model.ActivateSelectedTab(tab);
                }
            }
        }
    }

    // https://stackoverflow.com/a/1555156
    private void Content_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Marking the wheel event handled stops it from bubbling any further.
        e.Handled = true;
    }
}
