using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Screamer.Core.Services.Dispatcher;
using Screamer.Windows.Core.ApplicationModels;
using Screamer.Windows.Core.Messages.Commands;

namespace Screamer.Windows.Views;

/// <summary>
/// Interaction logic for QuickSearchView.xaml
/// </summary>
public sealed partial class QuickSearchView : UserControl, IDisposable
{
    private readonly IDisposable? disposables;

    private bool disposed;

    /// <summary>
    /// For the designer; it subscribes to nothing, so Dispose has nothing to release.
    /// </summary>
    public QuickSearchView()
    {
        InitializeComponent();
    }

    public QuickSearchView(IDispatcher dispatcher)
    {
        InitializeComponent();

        // Return and the arrow keys go to the view model; the focus button and a FocusSearch
        // command move the focus to the search box.
        disposables = new CompositeDisposable
        {
            SearchText.WhenKeyDown().SubscribeAsync(OnSearchKeyDown),
            Observable.FromEventPattern<RoutedEventArgs>(FocusSearch, nameof(Button.Click)).Subscribe(OnFocusSearchClick),
            dispatcher.WhenCommand<Screamer.Windows.Core.Messages.Commands.FocusSearch>()
                .ObserveOnSynchronizationContext()
                .Subscribe(OnFocusSearchCommand),
        };
    }

    public void Dispose()
    {
        // The disposed flag makes repeated Dispose calls a no-op.
        if (disposed)
        {
            return;
        }

        disposables?.Dispose();

        disposed = true;
    }

    private void OnFocusSearchCommand(Screamer.Windows.Core.Messages.Commands.FocusSearch command)
    {
        SearchText.Focus();
    }

    private void OnFocusSearchClick(EventPattern<RoutedEventArgs> eventPattern)
    {
        SearchText.Focus();
    }

    /// <summary>
    /// Only forwards the key when the DataContext is a QuickSearchViewModel; otherwise a completed
    /// task is returned so the caller can always await the result.
    /// </summary>
    private Task OnSearchKeyDown(EventPattern<KeyEventArgs> eventPattern)
    {
        if (DataContext is QuickSearchViewModel viewModel)
        {
            return viewModel.SearchKeyDown(eventPattern.EventArgs);
        }

        return Task.CompletedTask;
    }
}
