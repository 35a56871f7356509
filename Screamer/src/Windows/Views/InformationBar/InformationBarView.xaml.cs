/*
 * Outside design mode, sets high-quality bitmap scaling on the album art image once the view has
 * loaded, and releases that load subscription on Dispose.
 */
namespace Screamer.Windows.Views.InformationBar;

/// <summary>
/// Interaction logic for InformationBarView.xaml
/// </summary>
public sealed partial class InformationBarView : IDisposable
{
    private readonly IDisposable disposables;

    public InformationBarView()
    {
        InitializeComponent();

        // Design mode skips the subscription and leaves disposables null, which Dispose tolerates.
        if (DesignTimeConfiguration.IsInDesignMode)
        {
            return;
        }

        disposables = new CompositeDisposable
        {
            this.WhenLoaded().Subscribe(_ =>
            {
                RenderOptions.SetBitmapScalingMode(AlbumArt, BitmapScalingMode.HighQuality);
            })
        };
    }

    public void Dispose()
    {
        disposables?.Dispose();
        GC.SuppressFinalize(this);
    }
}
