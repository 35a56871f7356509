/*
 * Search tab control that forwards list mouse and key events, and category clicks, to the
 * SearchViewModel when it is the DataContext. It also moves keyboard focus to the results list
 * whenever a FocusSearchResults command is dispatched. That subscription exists only when the
 * dispatcher constructor is used, and Dispose releases it once.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Screamer.Core.Services.Dispatcher;
using Screamer.Windows.Views.Tabs.Search;

namespace Screamer.Windows.Views.Tabs.Search
{
    public sealed partial class SearchView : UserControl, IDisposable
    {
        private readonly IDisposable? disposables;
        private bool disposed;

        public SearchView() => InitializeComponent();

        public SearchView(IDispatcher dispatcher)
        {
            InitializeComponent();

            // Focus is a UI operation, so the command is observed on the synchronization context
            // before Items.Focus runs.
            disposables = new CompositeDisposable(
                dispatcher.WhenCommand<Core.Messages.Commands.FocusSearchResults>()
                          .ObserveOnSynchronizationContext()
                          .Subscribe(_ => Items.Focus())
            );
        }

        public void Dispose()
        {
            if (disposed)
                return;

            disposables?.Dispose();
            // The flag makes repeated Dispose calls no-ops.
            disposed = true;
        }

        private void Items_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is SearchViewModel viewModel)
                viewModel.MouseDownOutsideItem(e);
        }

        private void Items_KeyDown(object sender, KeyEventArgs e)
        {
            if (DataContext is SearchViewModel viewModel)
                viewModel.KeyDown(e);
        }

        /// <summary>
        /// Only the type of the clicked row's data is checked. The item is not passed on, and the
        /// view model acts on its SelectedItem instead.
        /// </summary>
        private void Item_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is SearchViewModel viewModel)
            {
                if (e.OriginalSource is FrameworkElement element)
                {
                    if (element.DataContext is SearchItem)
                        viewModel.MouseDownOnItem(e);
                }
            }
        }

        /// <summary>
        /// A category element's DataContext is the category text itself; a null or non-string
        /// context is ignored.
        /// </summary>
        private void Category_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is SearchViewModel viewModel)
            {
                if (e.OriginalSource is FrameworkElement element)
                {
                    if (element.DataContext is string category)
                        viewModel.CategoryClicked(category);
                }
            }
        }
    }
}
