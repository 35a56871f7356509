/*
 * Connects the user interface to the audio subsystem and the settings. Volume and mute calls go to
 * the volume control of a stream context, either the one given or the factory's latest. The output
 * device, compressor and stereo separation are only written to the settings. Starting, resetting
 * and switching devices all run through InitializeAsync, which turns the outcome into an
 * AudioInitialized or AudioInitializationFailed event. Every event goes to the WhenUpdated
 * subject, together with user settings updates and relayed VolumeChanged messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Models.VolumeControl;
using Screamer.Core.Models.VolumeControl.Commands;
using Screamer.Core.Models.VolumeControl.Events;
using Screamer.Core.Resources;
using Screamer.Core.Services.Audio;
using Screamer.Core.Services.Audio.Exceptions;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Tasks;
using Screamer.Core.Ui.ApplicationModels.Audio.Events;

namespace Screamer.Core.Ui.ApplicationModels.Audio;

/// <summary>
/// Volume and mute of the streams, the output devices, and the compressor and stereo separation
/// of the user's settings. The audio subsystem is initialized when the program starts. A null
/// context means the latest one.
/// </summary>
public sealed class AudioModel : IAudioModel, IDisposable, IHostedService,
    IObserve<VolumeChanged>, IExecute<ChangeVolume>, IExecute<SetVolume>
{
    private readonly IAudioSubsystem _audioSubsystem;
    private readonly IStreamContextFactory _streamContextFactory;
    private readonly ISettings<DeviceSettings> _deviceSettings;
    private readonly ISettings<UserSettings> _userSettings;
    private readonly IDispatcher _dispatcher;
    private readonly ILogger<AudioModel> _logger;
    /// <summary>
    /// The one stream behind WhenUpdated. It merges user settings updates, relayed VolumeChanged
    /// messages and the results of initialization.
    /// </summary>
    private readonly Subject<IEvent> _whenUpdated = new();
    /// <summary>
    /// The forwarding from the user settings into _whenUpdated is made in the constructor, so it
    /// runs for the whole life of the model until Dispose.
    /// </summary>
    private readonly IDisposable _subscription;

    public AudioModel(
        IAudioSubsystem audioSubsystem,
        IStreamContextFactory streamContextFactory,
        ISettings<DeviceSettings> deviceSettings,
        ISettings<UserSettings> userSettings,
        IDispatcher dispatcher,
        ILogger<AudioModel> logger)
    {
        _audioSubsystem = audioSubsystem;
        _streamContextFactory = streamContextFactory;
        _deviceSettings = deviceSettings;
        _userSettings = userSettings;
        _dispatcher = dispatcher;
        _logger = logger;
        // Compressor and separation live in the user settings, so their changes are announced too.
        _subscription = userSettings.WhenUpdated.Subscribe(_whenUpdated.OnNext);
    }

    /// <summary>
    /// Asked of the subsystem on every read, so the list is never cached here.
    /// </summary>
    public IReadOnlyList<AudioDevice> Devices => _audioSubsystem.GetDevices();

    /// <summary>
    /// Each read builds new items and marks the device whose Id equals the OutputDeviceId in the
    /// device settings; if the stored id matches no device, no item is marked.
    /// </summary>
    public IReadOnlyList<AudioDeviceMenuItem> DeviceMenuItems =>
        Devices.Select(device => new AudioDeviceMenuItem(this, device, device.Id == _deviceSettings.Value.OutputDeviceId)).ToList();

    public bool CompressorEnabled => _userSettings.Value.Audio.CompressorEnabled;

    public bool IsInitialized => _audioSubsystem.IsInitialized;

    public float StereoSeparation => _userSettings.Value.Audio.StereoSeparation;

    public IObservable<IEvent> WhenUpdated => _whenUpdated.AsObservable();

    /// <summary>
    /// The subscription is ended before the subject is disposed, so no settings update is forwarded
    /// into a disposed subject.
    /// </summary>
    public void Dispose()
    {
        _subscription.Dispose();
        _whenUpdated.Dispose();
    }

    /// <summary>
    /// Completes when the audio is initialized, so the models started after it play on the
    /// chosen device.
    /// </summary>
    public Task StartAsync(CancellationToken cancellationToken) =>
        SafeTask.Run(() => InitializeAsync(_audioSubsystem.Initialize), _logger);

    /// <summary>
    /// Nothing is released on host stop; the audio subsystem is not shut down here.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    /// <summary>
    /// The overloads without a context pass null, which Latest turns into the factory's latest
    /// stream context.
    /// </summary>
    public double ChangeVolume(double delta) => ChangeVolume(null, delta);

    public double ChangeVolume(StreamContext context, double delta) => Latest(context).VolumeControl.ChangeVolume(delta);

    public double GetVolume(StreamContext context = null) => Latest(context).VolumeControl.Volume;

    public bool IsMuted(StreamContext context = null) => Latest(context).VolumeControl.Muted;

    public void SetVolume(double volume) => SetVolume(null, volume);

    public void SetVolume(StreamContext context, double volume) => Latest(context).VolumeControl.SetVolume(volume);

    public bool ToggleMute(StreamContext context = null) => Latest(context).VolumeControl.ToggleMute();

    /// <summary>
    /// Reset runs inside InitializeAsync, so an AudioInitializationException from it is reported as
    /// a failure event, as it would be at start. A successful reset announces AudioInitialized.
    /// </summary>
    public Task ResetAudioSubsystem() => InitializeAsync(() =>
    {
        _audioSubsystem.Reset();
        return Task.CompletedTask;
    });

    /// <summary>
    /// Keeps the device in the settings; the audio subsystem then moves to it.
    /// </summary>
    public async Task SwitchOutputDevice(string deviceId)
    {
        // The setting is written before Initialize runs; the subsystem is given no device id
        // directly.
        _deviceSettings.Modify(settings => settings.OutputDeviceId = deviceId);
        await InitializeAsync(_audioSubsystem.Initialize).ConfigureAwait(false);
    }

    /// <summary>
    /// Only the setting is written; listeners hear of it through the user settings' WhenUpdated,
    /// which the constructor forwards.
    /// </summary>
    public void SetStereoSeparation(float separation) =>
        _userSettings.Modify(settings => settings.Audio.StereoSeparation = separation);

    public bool ToggleCompressor()
    {
        var enabled = false;
        // The lambda flips the flag and captures the new value, so the method returns the state
        // after the toggle, for example true when the compressor was off.
        _userSettings.Modify(settings => enabled = settings.Audio.CompressorEnabled = !settings.Audio.CompressorEnabled);
        return enabled;
    }

    /// <summary>
    /// Only relayed to WhenUpdated; the message is not published to the dispatcher again.
    /// </summary>
    public Task Handle(VolumeChanged message)
    {
        _whenUpdated.OnNext(message);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Dispatcher commands carry no context, so they act on the latest stream, and the volume that
    /// ChangeVolume returns is dropped.
    /// </summary>
    public Task Handle(ChangeVolume message)
    {
        ChangeVolume(message.Delta);
        return Task.CompletedTask;
    }

    public Task Handle(SetVolume message)
    {
        SetVolume(message.Volume);
        return Task.CompletedTask;
    }

    private StreamContext Latest(StreamContext context) => context ?? _streamContextFactory.Latest;

    /// <summary>
    /// Runs the initialization and tells whether the audio is ready, or why not.
    /// </summary>
    private async Task InitializeAsync(Func<Task> initialize)
    {
        // Only AudioInitializationException becomes an event; any other exception leaves this
        // method without either event being sent. A synchronous throw from initialize is caught
        // too, because the call itself sits inside the try.
        try
        {
            await initialize().ConfigureAwait(false);
        }
        catch (AudioInitializationException exception)
        {
            // The error code becomes a localized message through Describe. The event goes to
            // WhenUpdated first and then to the dispatcher, and the return skips the success
            // event.
            var failed = new AudioInitializationFailed(Describe(exception.Error));
            _whenUpdated.OnNext(failed);
            await _dispatcher.Publish(failed).ConfigureAwait(false);
            return;
        }

        // Reached only when initialize completed without throwing.
        var initialized = new AudioInitialized();
        _whenUpdated.OnNext(initialized);
        await _dispatcher.Publish(initialized).ConfigureAwait(false);
    }

    /// <summary>
    /// Any error value not listed maps to AudioFailedOther.
    /// </summary>
    private static string Describe(AudioInitializationError error) => error switch
    {
        AudioInitializationError.DeviceBusy => ErrorMessages.AudioFailedDeviceBusy,
        AudioInitializationError.DeviceDriver => ErrorMessages.AudioFailedDeviceDriver,
        AudioInitializationError.DeviceInvalid => ErrorMessages.AudioFailedDeviceInvalid,
        AudioInitializationError.DirectX => ErrorMessages.AudioFailedDirectX,
        AudioInitializationError.NativeLibrary => ErrorMessages.AudioFailedNativeLibrary,
        AudioInitializationError.NoOutputDevice => ErrorMessages.AudioFailedNoOutputDevice,
        AudioInitializationError.OutOfMemory => ErrorMessages.AudioFailedOutOfMemory,
        _ => ErrorMessages.AudioFailedOther,
    };
}
