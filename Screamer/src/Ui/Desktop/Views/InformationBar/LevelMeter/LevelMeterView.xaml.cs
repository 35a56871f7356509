/*
 * Draws a two-bar level meter into a 31 by 78 pixel GDI+ bitmap. The matching InteropBitmap shown
 * by the LevelMeters image is refreshed with Invalidate after each paint. Loaded creates both
 * bitmaps and the Graphics, then calls UpdateTimers, which also runs on every model update. While
 * the model's visualization is active, UpdateTimers replaces and starts a SamplingLevelMeter whose
 * reported levels are painted on the dispatcher. Otherwise it drops the sampler and paints only
 * the background.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Ui.ApplicationModels;

using Color = System.Drawing.Color;
using LinearGradientBrush = System.Drawing.Drawing2D.LinearGradientBrush;
using Point = System.Drawing.Point;
using Visibility = System.Windows.Visibility;

namespace Screamer.Ui.Desktop.Views.InformationBar.LevelMeter;

public partial class LevelMeterView : UserControl, IDisposable
{
    /// <summary>
    /// Two 15-pixel bars at x 0 and x 16 fill this 31-pixel width with a one-pixel gap between
    /// them.
    /// </summary>
    private const int ImageHeight = 78;
    private const int ImageWidth = 31;

    private readonly CompositeDisposable subscriptions;

    private readonly ILevelMeterModel levelMeterModel;

    private readonly SolidBrush backgroundBrush = new SolidBrush(Color.FromArgb(255, 32, 32, 32));
    private readonly Color barTopColor          = Color.FromArgb(255, 246, 244, 216);
    private readonly Color barBottomColor       = Color.FromArgb(255, 238, 170, 25);

    private bool disposed;

    private InteropBitmap interopBitmap;

    private Bitmap bitmap;

    private Graphics graphics;

    private SamplingLevelMeter levelMeter;

    /// <summary>
    /// This constructor uses a designer model and attaches no Loaded handler or subscription, so
    /// nothing is drawn and subscriptions stays null.
    /// </summary>
    public LevelMeterView()
    {
        this.levelMeterModel = new DesignerLevelMeterModel();

        this.InitializeComponent();
    }

    public LevelMeterView(ILevelMeterModel levelMeterModel)
    {
        this.levelMeterModel = levelMeterModel;

        this.InitializeComponent();
        this.Loaded += this.LevelMeterView_Loaded;

        // Update notifications are moved onto the captured synchronization context before
        // UpdateTimers runs.
        this.subscriptions = new CompositeDisposable
        {
            levelMeterModel
                .WhenUpdated
                .ObserveOnSynchronizationContext()
                .Subscribe(
                    _ =>
                    {
                        this.UpdateTimers();
                    }),
        };
    }

    #region IDisposable

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual
    void Dispose(bool disposing)
    {
        // Calls after the first one do nothing.
        if (this.disposed)
        {
            return;
        }

        if (disposing)
        {
            this.subscriptions?.Dispose();
            this.levelMeter?.Dispose();
            this.graphics?.Dispose();
            this.bitmap?.Dispose();
            this.backgroundBrush?.Dispose();
        }

        this.disposed = true;
    }

    #endregion

    #region Control Event Handlers

    /// <summary>
    /// The bitmaps and graphics exist only after this handler runs. Until then, painting through
    /// the null-conditional graphics draws nothing.
    /// </summary>
    private
    void LevelMeterView_Loaded(object sender, RoutedEventArgs e)
    {
        (this.interopBitmap, this.bitmap) = BitmapHelper.CreateBitmaps(
            ImageWidth,
            ImageHeight,
            System.Windows.Media.PixelFormats.Pbgra32,
            System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

        this.graphics = Graphics.FromImage(this.bitmap);
        this.LevelMeters.Source = this.interopBitmap;

        this.UpdateTimers();
    }

    #endregion

    private
    void UpdateTimers()
    {
        if (this.disposed)
        {
            return;
        }

        int visualizationFrequency = this.levelMeterModel.VisualizationFrequency;
        // A frequency of zero or below collapses the control, and any positive value shows it.
        var visibility = visualizationFrequency > 0 ? Visibility.Visible : Visibility.Collapsed;

        if (this.levelMeterModel.VisualizationActive)
        {
            // Any running sampler is disposed before a new one replaces it, so only one sampler
            // feeds this bitmap.
            this.levelMeter?.Dispose();
            this.levelMeter = new SamplingLevelMeter(
                this.levelMeterModel,
                levels =>
                {
                    // Levels reported after Dispose are ignored instead of being painted.
                    if (this.disposed)
                    {
                        return;
                    }

                    // Painting and Invalidate run through the dispatcher, so drawing and the
                    // refresh of the shown image happen together.
                    this.Dispatcher.SafeInvoke(() =>
                    {
                        this.PaintBackground();
                        this.PaintMeters(levels);

                        this.interopBitmap?.Invalidate();
                    });
                });
            this.levelMeter.Start();
        }
        else
        {
            this.levelMeter?.Dispose();
            this.levelMeter = null;
            // With no active visualization, the bitmap is cleared to the background colour.
            this.PaintBackground();
            this.Dispatcher.SafeInvoke(() => { this.interopBitmap?.Invalidate(); });
        }

        // The visibility is assigned only when it changes.
        if (this.Visibility != visibility)
        {
            this.Dispatcher.SafeInvoke(() => { this.Visibility = visibility; });
        }
    }

    private
    void PaintBackground()
    {
        this.graphics?.FillRectangle(
            this.backgroundBrush,
            0, 0, ImageWidth, ImageHeight);
    }

    private
    void PaintMeters(float[] levels)
    {
        // Each level is a fraction of full height, and only the first two entries are read. For
        // example, 0.5 gives (int)(78 * 0.5) = 39 pixels.
        this.PaintMeter(
            x: 0,
            height: (int)(ImageHeight * levels[0]));

        this.PaintMeter(
            x: 16,
            height: (int)(ImageHeight * levels[1]));
    }

    private
    void PaintMeter(int x, int height)
    {
        // Levels below 1/78 truncate to a height of zero, and nothing is drawn for them.
        if (height == 0)
        {
            return;
        }

        // Gradient spans only the bar height, so each bar runs from barTopColor at its top to
        // barBottomColor at the bottom.
        using var linearGradientBrush = new LinearGradientBrush(
            new Point(0, ImageHeight - height),
            new Point(0, ImageHeight),
            this.barTopColor,
            this.barBottomColor);

        // Each bar is 15 pixels wide and starts at ImageHeight - height. For example, a height of
        // 39 puts its top edge at y 39.
        this.graphics?.FillRectangle(
            linearGradientBrush,
            x, ImageHeight - height, 15, ImageHeight);
    }
}
