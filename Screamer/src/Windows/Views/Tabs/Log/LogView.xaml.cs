/*
 * Log tab control that keeps the list scrolled to the newest end whenever the log model reports a
 * message, and clears the view model's selection when the empty scroll area is clicked. Both
 * subscriptions are created only by the model-taking constructor and are released together by
 * Dispose. The parameterless constructor leaves disposables null, which Dispose tolerates. Clicks
 * on rows are forwarded to LogViewModel with the LogItem under the pointer.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Screamer.Core.ApplicationModels;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Settings;
using Screamer.Windows.Views.Tabs.Log;

namespace Screamer.Windows.Views.Tabs.Log
{
    public sealed partial class LogView : UserControl, IDisposable
    {
        private readonly IDisposable? disposables;
        private bool disposed;

        public LogView() => InitializeComponent();

        public LogView(ILogModel logModel, ISettings<UserSettings> userSettings)
        {
            InitializeComponent();

            // The scroll direction is read from the settings on every message, so a change to
            // ReverseLogList takes effect at the next message; the scroll runs 10 ms after the
            // message, on the synchronization context.
            disposables = new CompositeDisposable(
                logModel.WhenMessage
                        .Delay(TimeSpan.FromMilliseconds(10))
                        .ObserveOnSynchronizationContext()
                        .Subscribe(_ =>
                        {
                            if (userSettings.Value.UserInterface.ReverseLogList)
                                ScrollViewer.ScrollToHome();
                            else
                                ScrollViewer.ScrollToEnd();
                        }),
                Observable
                        .FromEventPattern(ScrollViewer, "MouseDown")
                        .ObserveOnSynchronizationContext()
                        .Subscribe(_ =>
                        {
                            // Nothing happens unless the DataContext is a LogViewModel.
                            if (DataContext is LogViewModel viewModel)
                                viewModel.ClearSelectionCommand.Execute(null);
                        })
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

        /// <summary>
        /// OriginalSource is the innermost element clicked; its DataContext is the row's LogItem
        /// wherever inside the row the click lands, so any child element resolves to the same item.
        /// </summary>
        private void Item_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is LogViewModel viewModel)
            {
                if (e.OriginalSource is FrameworkElement element)
                {
                    if (element.DataContext is LogItem item)
                        viewModel.MouseDownOnItem(e, item);
                }
            }
        }
    }
}
