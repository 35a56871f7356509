/*
 * Code-behind that passes mouse, key and category-click events to the SearchViewModel in
 * DataContext, and does nothing when DataContext is another type. When built with a dispatcher
 * observer, it also moves keyboard focus to the Items list each time a FocusSearchResults command
 * arrives.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Screamer.Core.Services.Dispatcher;
using Screamer.Ui.Desktop.ApplicationModels.Windowing.Commands;

namespace Screamer.Ui.Desktop.Views.Tabs.Search
{
	/// <summary>
	/// Interaction logic for SearchView.xaml
	/// </summary>
	public sealed partial class SearchView : UserControl, IDisposable
	{
		private readonly CompositeDisposable subscriptions;
		private bool disposed;

		/// <summary>
		/// This constructor leaves subscriptions null, which is why Dispose uses a null-conditional
		/// call.
		/// </summary>
		public SearchView()
		{
			InitializeComponent();
		}

		public SearchView(IDispatcherObserver dispatcherObserver)
		{
			InitializeComponent();

			// Items.Focus is a UI call, so the command stream is moved onto the synchronization
			// context before the subscriber runs.
			subscriptions = new CompositeDisposable(
				dispatcherObserver.WhenCommand<FocusSearchResults>()
					.ObserveOnSynchronizationContext()
					.Subscribe(_ => Items.Focus()));
		}

		public void Dispose()
		{
			// A second Dispose call returns here.
			if (disposed)
			{
				return;
			}

			subscriptions?.Dispose();

			disposed = true;
		}

		private void Items_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (DataContext is SearchViewModel viewModel)
			{
				viewModel.MouseDownOutsideItem(e);
			}
		}

		private void Items_KeyDown(object sender, KeyEventArgs e)
		{
			if (DataContext is SearchViewModel viewModel)
			{
				viewModel.KeyDown(e);
			}
		}

		private void Item_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// A press counts as on an item only when the element that raised it is bound to a
			// SearchItem.
			if (DataContext is SearchViewModel viewModel &&
				e.OriginalSource is System.Windows.FrameworkElement element &&
				element.DataContext is SearchItem)
			{
				viewModel.MouseDownOnItem(e);
			}
		}

		private void Category_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// The category name is taken from the clicked element's DataContext.
			if (DataContext is SearchViewModel viewModel &&
				e.OriginalSource is System.Windows.FrameworkElement element &&
				element.DataContext is string category)
			{
				viewModel.CategoryClicked(category);
			}
		}
	}
}
