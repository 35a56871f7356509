/*
 * View model that draws the volume level as a polygon whose points are rebuilt from the audio
 * model's volume each time Points is read. Outside design mode, audio model updates raise a Points
 * change notification on the synchronization context so the shape is redrawn. Dispose ends that
 * subscription.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Screamer.Core.Ui.ApplicationModels.Audio;
using Screamer.Ui.Desktop.Configuration;

namespace Screamer.Ui.Desktop.Views.ControlBar.VolumeControl;

public sealed class VolumeControlViewModel : ObservableObject, IDisposable
{
    private readonly CompositeDisposable subscriptions;
    private readonly IAudioModel audioModel;
    private bool disposed;

    public PointCollection Points => GetPointCollection(audioModel.GetVolume());

    public VolumeControlViewModel()
        : this(new DesignerAudioModel())
    {
    }

    public VolumeControlViewModel(IAudioModel audioModel)
    {
        this.audioModel = audioModel;

        if (DesignTimeConfiguration.IsInDesignMode)
        {
            return;
        }

        subscriptions = new CompositeDisposable
        {
            audioModel.WhenUpdated.ObserveOnSynchronizationContext().Subscribe(_ => OnPropertyChanged(nameof(Points))),
        };
    }

    /// <summary>
    /// Builds a quadrilateral with its bottom edge on y=20 spanning volume*100, and its right edge
    /// rising to 15 - 15*volume. For example, volume 0.5 gives (0,20), (50,20), (50,7.5), (0,15).
    /// </summary>
    private static PointCollection GetPointCollection(double volume)
    {
        return new PointCollection
        {
            new Point(0, 20),
            new Point(volume * 100, 20),
            new Point(volume * 100, 15 - (volume * 15)),
            new Point(0, 15)
        };
    }

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        // Null-conditional because design mode leaves subscriptions unset.
        subscriptions?.Dispose();
        disposed = true;
    }
}
