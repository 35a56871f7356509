/*
 * Supplies a do-nothing playback control: start, specific start, next and stop all return an
 * already completed task without touching any stream or session. One shared instance is exposed
 * through a static property.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Screamer.Core.Models.PlaybackControl;

/// <summary>
/// An implementation of <see cref="IPlaybackControlFeature"/> which does not actually do anything.
/// </summary>
public sealed class NullPlaybackControlFeature : IPlaybackControlFeature
{
    /// <summary>
    /// Private, so the static field holds the only instance and callers reach it through Instance.
    /// </summary>
    private NullPlaybackControlFeature()
    {
    }

    private static readonly IPlaybackControlFeature FeatureInstance = new NullPlaybackControlFeature();

    public static IPlaybackControlFeature Instance => FeatureInstance;

    public Task NextAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public Task StartSpecificAsync(Uri url, CancellationToken cancellationToken) => Task.CompletedTask;

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
