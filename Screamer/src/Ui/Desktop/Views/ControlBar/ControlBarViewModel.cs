/*
 * View model for the playback control bar. It exposes resume, stop and mute commands plus
 * visibility, icon and label properties that are recomputed from the audio and stream models on
 * each read. Outside the designer it subscribes to both models' update streams on the
 * synchronization context, raising change notifications so bindings re-read the properties and
 * commands re-query CanExecute. Dispose ends those subscriptions.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Screamer.Core.Ui.ApplicationModels.Audio;
using Screamer.Core.Ui.ApplicationModels.Streaming;
using Screamer.Ui.Desktop.Assets.Fonts;
using Screamer.Ui.Desktop.Configuration;
using Screamer.Ui.Desktop.Views.ControlBar.VolumeControl;

namespace Screamer.Ui.Desktop.Views.ControlBar;

public sealed class ControlBarViewModel : ObservableObject, IDisposable
{
    private readonly CompositeDisposable subscriptions;
    private readonly IAudioModel audioModel;
    private readonly IStreamModel streamModel;
    private bool disposed;

    public VolumeControlViewModel VolumeControl { get; }

    public AsyncRelayCommand ResumeCommand { get; }

    public AsyncRelayCommand StopCommand { get; }

    public RelayCommand ToggleMuteCommand { get; }

    public Visibility ShowResume => streamModel.CanResume().ToVisibility();

    public Visibility ShowStop => (!streamModel.CanResume()).ToVisibility();

    public string IconMute => audioModel.IsMuted() ? IcoMoon.VolumeMute2 : IcoMoon.VolumeMedium;

    public string TextMute => audioModel.IsMuted() ? "Unmute" : "Mute";

    /// <summary>
    /// Parameterless constructor that wires in the Designer audio and stream models, such as for
    /// XAML design-time instances.
    /// </summary>
    public ControlBarViewModel()
        : this(new DesignerAudioModel(), new DesignerStreamModel(), new VolumeControlViewModel())
    {
    }

    public ControlBarViewModel(IAudioModel audioModel, IStreamModel streamModel, VolumeControlViewModel volumeControl)
    {
        this.audioModel = audioModel;
        this.streamModel = streamModel;
        VolumeControl = volumeControl;

        ResumeCommand = new AsyncRelayCommand(() => streamModel.Resume(), () => streamModel.CanResume());
        StopCommand = new AsyncRelayCommand(() => streamModel.Stop(), () => streamModel.CanStop());
        ToggleMuteCommand = new RelayCommand(() => audioModel.ToggleMute());

        // In design mode no subscriptions are made and subscriptions stays null, which Dispose
        // handles with its null-conditional call.
        if (DesignTimeConfiguration.IsInDesignMode)
        {
            return;
        }

        // Stream updates refresh the Resume/Stop visibility and command enablement, and audio
        // updates refresh the mute icon and text. Observing on the synchronization context raises
        // these notifications on the context captured there.
        subscriptions = new CompositeDisposable
        {
            streamModel.WhenUpdated.ObserveOnSynchronizationContext().Subscribe(_ =>
            {
                OnPropertyChanged(nameof(ShowStop));
                OnPropertyChanged(nameof(ShowResume));
                ResumeCommand.NotifyCanExecuteChanged();
                StopCommand.NotifyCanExecuteChanged();
            }),
            audioModel.WhenUpdated.ObserveOnSynchronizationContext().Subscribe(_ =>
            {
                OnPropertyChanged(nameof(IconMute));
                OnPropertyChanged(nameof(TextMute));
            })
        };
    }

    public void Dispose()
    {
        // Repeated Dispose calls return early.
        if (disposed)
        {
            return;
        }

        subscriptions?.Dispose();
        disposed = true;
    }
}
