/*
 * Gives the designer an audio model with fixed answers: one device, a volume of 0.4, never muted,
 * compressor off and a separation of 1. Every setter and command does nothing. WhenUpdated
 * completes at once without any event, so nothing the designer binds is ever updated.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Screamer.Core.Models;
using Screamer.Core.Services.Audio;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.ApplicationModels.Audio;

/// <summary>
/// Audio model of the designer: fixed example values, no sound and no events.
/// </summary>
public class DesignerAudioModel : IAudioModel
{
    public IReadOnlyList<AudioDevice> Devices { get; } = new[] { new AudioDevice("default", "Speakers") };

    /// <summary>
    /// Each read builds a new item for the single device, always marked as selected.
    /// </summary>
    public IReadOnlyList<AudioDeviceMenuItem> DeviceMenuItems => new[] { new AudioDeviceMenuItem(this, Devices[0], true) };

    public bool CompressorEnabled => false;

    public bool IsInitialized => true;

    public float StereoSeparation => 1;

    public IObservable<IEvent> WhenUpdated { get; } = Observable.Empty<IEvent>();

    /// <summary>
    /// Volume changes report 0.4 whatever the context or delta, and ToggleMute reports unmuted.
    /// </summary>
    public double ChangeVolume(double delta) => 0.4;

    public double ChangeVolume(StreamContext context, double delta) => 0.4;

    public double GetVolume(StreamContext? context = null) => 0.4;

    public bool IsMuted(StreamContext? context = null) => false;

    public Task ResetAudioSubsystem() => Task.CompletedTask;

    public void SetStereoSeparation(float separation) { }

    public void SetVolume(double volume) { }

    public void SetVolume(StreamContext context, double volume) { }

    public Task SwitchOutputDevice(string deviceId) => Task.CompletedTask;

    public bool ToggleCompressor() => false;

    public bool ToggleMute(StreamContext? context = null) => false;
}
