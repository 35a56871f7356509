using System.Collections.Generic;
using System.Linq;
using ManagedBass;
using Screamer.Core.Configuration;
using Screamer.Core.Services.Audio;
using Screamer.Core.Services.Audio.Exceptions;

internal sealed partial class AudioDeviceSubsystem
{
    /// <summary>BASS device of decoding streams, which play nowhere.</summary>
    private const int NoSoundDevice = 0;

    /// <summary>BASS device index of the output; "No sound" until a device is initialized.</summary>
    private int _currentDeviceId = NoSoundDevice;
    private int _activeDeviceId = NoSoundDevice;

    /// <summary>
    /// The BASS device that new streams play on.
    /// </summary>
    public int GetDeviceId()
    {
        lock (_deviceLock)
        {
            return _activeDeviceId;
        }
    }

    private static bool _IsDeviceBindingSupported() => true;

    /// <summary>
    /// Checks the BASS version and configures its network use from the device settings, once.
    /// </summary>
    private void _PrepareEngine()
    {
        if (_engineConfigured)
        {
            return;
        }

        if (Bass.Version < _MinBassVersion)
        {
            throw new AudioInitializationException($"BASS {Bass.Version} is older than {_MinBassVersion}")
                .WithError(AudioInitializationError.NativeLibrary);
        }

        var network = _settings.Value.Network;
        Bass.Configure(Configuration.NetAgent, ScreamerVersion.StreamingUserAgent);
        if (network is not null)
        {
            Bass.Configure(Configuration.NetBufferLength, network.BufferSize);
            Bass.Configure(Configuration.NetProxy, network.ProxyEnabled && !string.IsNullOrWhiteSpace(network.Proxy) ? network.Proxy : null);
        }

        _engineConfigured = true;
    }

    /// <summary>
    /// Initializes the "No sound" device, on which the decoding streams live.
    /// </summary>
    private void _InitializeNoSoundDevice()
    {
        lock (_deviceLock)
        {
            if (!_initializedDeviceIds.Contains(NoSoundDevice) && Bass.Init(NoSoundDevice))
            {
                _initializedDeviceIds = _initializedDeviceIds.Add(NoSoundDevice);
            }
        }
    }

    /// <summary>
    /// Initializes the device with the given id, or the default device when there is no such
    /// device or none is asked for; false when no device could be initialized.
    /// </summary>
    private bool _InitializeDevice(string? deviceId)
    {
        lock (_deviceLock)
        {
            var devices = _GetDeviceIndexes();
            var index = deviceId is not null && devices.TryGetValue(deviceId, out var found) ? found : -1;
            if (index > NoSoundDevice && TryInitialize(index))
            {
                _currentDeviceId = index;
                return true;
            }

            // The default device, then any other that initializes.
            var candidates = devices.Values.Where(candidate => candidate > NoSoundDevice)
                .OrderByDescending(candidate => Bass.GetDeviceInfo(candidate, out var info) && info.IsDefault);
            foreach (var candidate in candidates)
            {
                if (TryInitialize(candidate))
                {
                    _currentDeviceId = candidate;
                    return true;
                }
            }

            _currentDeviceId = NoSoundDevice;
            return false;
        }
    }

    /// <summary>
    /// Makes the initialized device the one new streams play on, or none.
    /// </summary>
    private void _ActivateDevice(bool initialized)
    {
        lock (_deviceLock)
        {
            _activeDeviceId = initialized ? _currentDeviceId : NoSoundDevice;
            if (initialized)
            {
                Bass.CurrentDevice = _activeDeviceId;
            }
        }
    }

    private void _UninitializeCurrentDevice()
    {
        lock (_deviceLock)
        {
            if (_currentDeviceId != NoSoundDevice && _initializedDeviceIds.Contains(_currentDeviceId))
            {
                Bass.CurrentDevice = _currentDeviceId;
                Bass.Free();
                _initializedDeviceIds = _initializedDeviceIds.Remove(_currentDeviceId);
            }

            _currentDeviceId = NoSoundDevice;
            _activeDeviceId = NoSoundDevice;
        }
    }

    private void _UninitializeAllDevices()
    {
        lock (_deviceLock)
        {
            foreach (var device in _initializedDeviceIds)
            {
                Bass.CurrentDevice = device;
                Bass.Free();
            }

            _initializedDeviceIds = _initializedDeviceIds.Clear();
        }
    }

    /// <summary>
    /// Every BASS device, "No sound" first; the id of a device is its driver.
    /// </summary>
    private IEnumerable<AudioDevice> _GetDevices()
    {
        for (var index = 0; Bass.GetDeviceInfo(index, out var info); index++)
        {
            yield return new AudioDevice(info.Driver ?? string.Empty, info.Name);
        }
    }

    private Dictionary<string, int> _GetDeviceIndexes()
    {
        var indexes = new Dictionary<string, int>();
        for (var index = 0; Bass.GetDeviceInfo(index, out var info); index++)
        {
            if (info.Driver is { } driver && !indexes.ContainsKey(driver))
            {
                indexes[driver] = index;
            }
        }

        return indexes;
    }

    private bool TryInitialize(int device)
    {
        if (_initializedDeviceIds.Contains(device))
        {
            return true;
        }

        if (Bass.Init(device) || Bass.LastError == Errors.Already)
        {
            _initializedDeviceIds = _initializedDeviceIds.Add(device);
            return true;
        }

        return false;
    }
}
