/*
 * Code-behind for the open-URL notification: once loaded it focuses the Url text box, and it
 * forwards the box's PreviewKeyDown events to the OpenUrlViewModel in DataContext, which handles
 * Return and Escape. Both subscriptions are observed on the synchronization context and released
 * on Dispose.
 */
namespace Screamer.Windows.Views.NotificationBar.Notifications;

/// <summary>
/// Interaction logic for OpenUrlView.xaml
/// </summary>
public partial class OpenUrlView : IDisposable
{
    private readonly IDisposable disposables;

    public OpenUrlView()
    {
        InitializeComponent();

        disposables = new CompositeDisposable
        {
            this.WhenLoaded()
                .ObserveOnSynchronizationContext()
                .Subscribe(_ => Url.Focus()),

            Observable.FromEventPattern<KeyEventArgs>(Url, "PreviewKeyDown")
                .ObserveOnSynchronizationContext()
                .Subscribe(e =>
                {
                    // Key events arriving while DataContext holds some other object are ignored.
                    if (DataContext is OpenUrlViewModel viewModel)
                    {
                        viewModel.PreviewKeyDown(e.EventArgs);
                    }
                })
        };
    }

    #region IDisposable

    private bool disposed;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls no-ops.
        if (disposed) return;

        if (disposing)
        {
            disposables.Dispose();
        }

        disposed = true;
    }

    #endregion
}
