/*
 * Code-behind that relays tab strip events to TabViewModel: a mouse-up on a tab goes to TabMouseUp
 * and a tab selection goes to ActivateSelectedTab, each only when DataContext is a TabViewModel.
 * Mouse wheel events over the content are marked handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Screamer.Windows.Views.Tabs
{
    /// <summary>
    /// Interaction logic for TabView.xaml
    /// </summary>
    public partial class TabView : UserControl
    {
        public TabView()
        {
            InitializeComponent();
        }

        private void Tab_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is TabViewModel dataContext)
            {
                // The tab view model comes from the clicked element's own DataContext, not from
                // this view's. Clicks that land on elements without one are ignored.
                if (e.OriginalSource is FrameworkElement element)
                {
                    if (element.DataContext is ITabViewModel viewModel)
                    {
                        dataContext.TabMouseUp(viewModel, e);
                    }
                }
            }
        }

        private void Items_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is TabViewModel dataContext)
            {
                // Only detect SelectionChanges from the Tab Control, not the Content Control (see Child Pane)
                if (e.OriginalSource == Items)
                {
                    if (Items.SelectedItem is ITabViewModel viewModel)
                    {
                        dataContext.ActivateSelectedTab(viewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Marking the event handled stops the wheel event from bubbling up to the content's
        /// ancestors.
        /// </summary>
        private void Content_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }
    }
}
