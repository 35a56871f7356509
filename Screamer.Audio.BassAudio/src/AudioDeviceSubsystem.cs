/*
 * Manages the audio engine's output devices. Initialize and Reset both prepare the engine, set up
 * the no-sound device, mark the subsystem initialized and then initialize and activate the device
 * named by OutputDeviceId. A settings subscription reruns Initialize only when the updated
 * OutputDeviceId differs from the one last requested, and Dispose deactivates the device, drops
 * that subscription and uninitializes every device.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Services.Audio;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Settings;

internal sealed partial class AudioDeviceSubsystem : IDisposable, IAudioSubsystem
{
    private static readonly System.Version _MinBassVersion = new(2, 4);

    private readonly object _deviceLock = new();
    private readonly ISettings<DeviceSettings> _settings;
    private readonly CompositeDisposable _subscriptions;
    private ImmutableHashSet<int> _initializedDeviceIds = [];
    private bool _initialized;
    private string? _requestedDeviceId;
    private bool _disposed;
    private bool _engineConfigured;

    public bool IsInitialized
    {
        get
        {
            // True only when device binding is supported and at least one device id has been
            // initialized; _initialized alone does not make this true.
            return _IsDeviceBindingSupported() && !_initializedDeviceIds.IsEmpty;
        }
    }

    public AudioDeviceSubsystem(
        ISettings<DeviceSettings> settings,
        IStreamContextFactory streamContextFactory,
        IUiMarshaler uiMarshaler)
    {
        _settings = settings;

        // Initialize stores the id it read in _requestedDeviceId, so a later update carrying that
        // same id is filtered out.
        _subscriptions = new CompositeDisposable(
            settings.WhenUpdated.Where(evt =>
                    !EqualityComparer<string?>.Default.Equals(_requestedDeviceId,
                        evt.Value.OutputDeviceId))
                .SubscribeAsync(async _ => await Initialize())
        );
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _ActivateDevice(false);

        // The subscription is disposed before devices are uninitialized, so later settings updates
        // no longer start Initialize.
        _subscriptions.Dispose();
        _UninitializeAllDevices();

        _disposed = true;
    }

    public void Reset()
    {
        // Cleared first so GetDevices returns only its placeholder while devices are torn down and
        // rebuilt.
        _initialized = false;

        _UninitializeCurrentDevice();
        _UninitializeAllDevices();
        _PrepareEngine();

        _InitializeNoSoundDevice();

        _initialized = true;

        _ActivateDevice(_InitializeDevice(_settings.Value.OutputDeviceId));
    }

    public async Task Initialize()
    {
        _PrepareEngine();
        _InitializeNoSoundDevice();

        _initialized = true;

        var settings = await _settings.ReadAsync();
        _requestedDeviceId = settings.OutputDeviceId;

        _ActivateDevice(_InitializeDevice(settings.OutputDeviceId));
    }

    public IReadOnlyList<AudioDevice> GetDevices() =>
        !_initialized
            ? ImmutableArray.Create(new AudioDevice(null, ""))
            : _GetDevices().Skip(1).ToImmutableArray();
}
