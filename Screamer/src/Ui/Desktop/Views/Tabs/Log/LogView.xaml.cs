/*
 * Keeps the log list scrolled to the latest message and passes mouse clicks to the log view model.
 * The constructor that takes a log model and settings subscribes to two things. New messages
 * scroll the list to the top or bottom, depending on the reverse-list setting. Mouse-downs on the
 * scroll viewer clear the selection. Dispose releases both subscriptions together.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Services.Settings;
using Screamer.Core.Ui.ApplicationModels;

namespace Screamer.Ui.Desktop.Views.Tabs.Log;

/// <summary>
/// Interaction logic for LogView.xaml
/// </summary>
public sealed partial class LogView : IDisposable
{
    private readonly CompositeDisposable subscriptions;

    private bool disposed;

    /// <summary>
    /// This constructor leaves subscriptions null, which Dispose handles through the
    /// null-conditional call.
    /// </summary>
    public LogView()
    {
        InitializeComponent();
    }

    public LogView(ILogModel logModel, ISettings<UserSettings> userSettings)
    {
        InitializeComponent();

        subscriptions = new CompositeDisposable
        {
            logModel.WhenMessage
                .Delay(TimeSpan.FromMilliseconds(10))
                .ObserveOnSynchronizationContext()
                .Subscribe(_ =>
                {
                    // The setting is read on each message, so a change applies without
                    // resubscribing.
                    if (userSettings.Value.UserInterface.ReverseLogList)
                    {
                        ScrollViewer.ScrollToHome();
                    }
                    else
                    {
                        ScrollViewer.ScrollToEnd();
                    }
                }),
            Observable.FromEventPattern(ScrollViewer, "MouseDown")
                .ObserveOnSynchronizationContext()
                .Subscribe(_ =>
                {
                    (DataContext as LogViewModel)?.ClearSelectionCommand.Execute(null);
                })
        };
    }

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        subscriptions?.Dispose();

        disposed = true;
    }

    /// <summary>
    /// Forwards the click only when the original source's data context is a LogItem.
    /// </summary>
    private void Item_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (DataContext is LogViewModel viewModel)
        {
            if (e.OriginalSource is FrameworkElement element)
            {
                if (element.DataContext is LogItem logItem)
                {
                    viewModel.MouseDownOnItem(e, logItem);
                }
            }
        }
    }
}
