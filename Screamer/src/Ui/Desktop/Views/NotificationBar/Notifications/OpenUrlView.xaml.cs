/*
 * Focuses the Url box once the control has loaded, and passes each PreviewKeyDown event from that
 * box to the DataContext when it is an OpenUrlViewModel. Both subscriptions share one
 * CompositeDisposable, which Dispose releases.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Screamer.Ui.Desktop.Views.NotificationBar.Notifications;

public partial class OpenUrlView : UserControl, IDisposable
{
    private readonly CompositeDisposable subscriptions;
    private bool disposed;

    public OpenUrlView()
    {
        InitializeComponent();

        subscriptions = new (
            this.WhenLoaded()
                .ObserveOnSynchronizationContext()
                .Subscribe(_ =>
                {
                    Url.Focus();
                }),

            Observable.FromEventPattern<System.Windows.Input.KeyEventArgs>(Url, nameof(PreviewKeyDown))
            .ObserveOnSynchronizationContext()
            .Subscribe(e =>
            {
                // A key press is ignored when the DataContext is not an OpenUrlViewModel,
                // including when it is null.
                if (DataContext is OpenUrlViewModel viewModel)
                {
                    viewModel.PreviewKeyDown(e.EventArgs);
                }
            })
        );
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    
    protected virtual void Dispose(bool disposing)
    {
        // This guard makes a second Dispose call do nothing.
        if (disposed)
        {
            return;
        }

        if (disposing)
        {
            subscriptions.Dispose();
        }

        disposed = true;
    }
}
