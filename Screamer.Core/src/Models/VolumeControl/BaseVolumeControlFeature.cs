/*
 * Base class for stream volume control: subclasses supply ApplyVolume to push a level to the
 * output. This class tracks the mute flag and the volume to restore on unmute. Mute and unmute
 * fade in a background task, and each stepped value goes through UpdateVolume, which stores it,
 * applies it and publishes VolumeChanged through the dispatcher.
 */
using CommunityToolkit.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Screamer.Core.Models.VolumeControl.Events;
using Screamer.Core.Services;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Tasks;

namespace Screamer.Core.Models.VolumeControl;

public abstract partial class BaseVolumeControlFeature : IVolumeControlFeature
{
    public const double DefaultVolume = 0.4;

    private readonly StreamContext _context;
    private readonly IDispatcher _dispatcher;
    private readonly ILogger _logger;
    private bool _muted;
    private double? _previousVolume;

    protected abstract void ApplyVolume(double volume);

    protected BaseVolumeControlFeature(IServiceProvider serviceProvider, StreamContext context, bool muted, double volume)
    {
        Guard.IsNotNull(context);

        _context = context;
        _dispatcher = serviceProvider.GetRequiredService<IDispatcher>();
        _logger = serviceProvider.GetRequiredService<ILogger<BaseVolumeControlFeature>>();
        _muted = muted;
        // Setting the property directly neither calls ApplyVolume nor publishes an event.
        Volume = volume;
    }

    /// <summary>
    /// A volume of zero counts as muted even when the flag is clear.
    /// </summary>
    public bool Muted => _muted || MathEx.Equals(Volume, 0);
    public double Volume { get; private set; }

    public void SetVolume(double volume)
    {
        LogSetVolume(volume);
        _muted = false;
        // The remembered volume is dropped, so after SetVolume(0) a later unmute restores
        // DefaultVolume, 0.4.
        _previousVolume = null;
        UpdateVolume(volume);
    }

    public bool ToggleMute(bool? mute = null)
    {
        bool muted = _muted || MathEx.Equals(Volume, 0);
        // A null argument toggles the state, while true or false forces it.
        if (mute ?? !muted)
        {
            LogMute();
            _muted = true;
            _previousVolume = Volume;
            // The fade is not awaited, so the returned flag shows the target state before the fade
            // ends.
            SafeTask.Run(() => Fade(0, UpdateVolume), _logger);
        }
        else
        {
            double previousVolume = _previousVolume ?? DefaultVolume;
            LogUnmute();
            _muted = false;
            _previousVolume = null;
            SafeTask.Run(() => Fade(previousVolume, UpdateVolume), _logger);
        }

        return _muted;
    }

    /// <summary>
    /// Only the output fades; Volume keeps its value and no VolumeChanged is published.
    /// </summary>
    public Task FadeOutAsync() => Fade(0, ApplyVolume);

    private Task Fade(double targetVolume, Action<double> updateVolume) => Easing.SlideValueAsync(Volume, targetVolume, duration: 200, updateVolume);

    private void UpdateVolume(double volume)
    {
        // Limit(0, 1) keeps the stored and published value within range.
        volume = volume.Limit(0, 1);
        Volume = volume;
        ApplyVolume(volume);

        _dispatcher.Publish(new VolumeChanged(_context, volume));
    }

    [LoggerMessage(0, LogLevel.Information, "Setting volume to {volume}")]
    private partial void LogSetVolume(double volume);

    [LoggerMessage(1, LogLevel.Information, "Muting volume")]
    private partial void LogMute();

    [LoggerMessage(2, LogLevel.Information, "Unmuting volume")]
    private partial void LogUnmute();
}
