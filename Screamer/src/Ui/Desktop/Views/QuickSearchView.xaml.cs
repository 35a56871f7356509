/*
 * Wires the search box to whatever QuickSearchViewModel sits in DataContext: text changes run its
 * search command, key presses go to its async key handler, and the box takes focus on load and on
 * each FocusSearch command from the dispatcher observer. Subscriptions are gathered so Dispose
 * ends them together.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Screamer.Ui.Desktop.ApplicationModels.Windowing.Commands;
using System.Reactive.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Screamer.Core.Services.Dispatcher;
using Screamer.Ui.Desktop.Configuration;

namespace Screamer.Ui.Desktop.Views;

public sealed partial class QuickSearchView : UserControl, IDisposable
{
    /// <summary>
    /// Holds each constructor subscription so a single Dispose releases them all.
    /// </summary>
    private readonly CompositeDisposable subscriptions = [];
    private bool disposed;

    public QuickSearchView()
    {
        InitializeComponent();

        // In the designer no handlers are attached and the service locator is never queried.
        if (DesignTimeConfiguration.IsInDesignMode)
        {
            return;
        }

        // Typing searches, Return submits, and a FocusSearch command (Ctrl+L) moves the focus here.
        SearchText.TextChanged += (_, _) => (DataContext as QuickSearchViewModel)?.SearchChangedCommand.Execute(null);
        subscriptions.Add(SearchText.WhenLoaded().Subscribe(WhenSearchTextLoaded));
        subscriptions.Add(SearchText.WhenKeyDown().SubscribeAsync(WhenSearchTextKeyDown));
        subscriptions.Add(Ioc.Default.GetRequiredService<IDispatcherObserver>()
            .WhenCommand<FocusSearch>()
            .ObserveOnSynchronizationContext()
            .Subscribe(WhenFocusSearchCommand));
    }

    public void Dispose()
    {
        // Later calls return early, so the subscriptions are disposed only once.
        if (disposed)
        {
            return;
        }

        subscriptions?.Dispose();
        disposed = true;
    }

    private void WhenFocusSearchCommand(FocusSearch _)
    {
        SearchText.Focus();
    }

    private void WhenSearchTextLoaded(EventPattern<System.Windows.RoutedEventArgs> _)
    {
        SearchText.Focus();
    }

    private Task WhenSearchTextKeyDown(EventPattern<KeyEventArgs> e)
    {
        // Without a QuickSearchViewModel, key presses are ignored through an already completed
        // task.
        return DataContext is QuickSearchViewModel viewModel
            ? viewModel.SearchKeyDown(e.EventArgs)
            : Task.CompletedTask;
    }
}
