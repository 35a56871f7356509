/*
 * Sets high-quality bitmap scaling on the AlbumArt image when the control's load notification
 * arrives, and skips all of this setup in the designer. Disposing the control ends that load
 * subscription.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Screamer.Ui.Desktop.Configuration;

namespace Screamer.Ui.Desktop.Views.InformationBar;

public sealed partial class InformationBarView : UserControl, IDisposable
{
    private readonly CompositeDisposable subscriptions;

    public InformationBarView()
    {
        InitializeComponent();
        
        if (DesignTimeConfiguration.IsInDesignMode)
        {
            return;
        }
        
        subscriptions = new CompositeDisposable
        {
            this
                .WhenLoaded()
                .Subscribe(
                    _ =>
                    {
                        RenderOptions.SetBitmapScalingMode(AlbumArt, BitmapScalingMode.HighQuality);
                    }),
        };
    }

    #region IDisposable

    public void Dispose()
    {
        // In design mode the constructor returns before subscriptions is assigned, so it stays
        // null and the null-conditional call is needed here.
        subscriptions?.Dispose();
        GC.SuppressFinalize(this);
    }

    #endregion

}
