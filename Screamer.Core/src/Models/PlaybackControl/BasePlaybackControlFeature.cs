using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Core.Services.Streaming.Exceptions;

namespace Screamer.Core.Models.PlaybackControl;

/// <summary>
/// Represents the core actions that can be performed on a radio stream.
/// </summary>
public abstract class BasePlaybackControlFeature : IPlaybackControlFeature
{
    /// <summary>
    /// Shared with the session, the source stack and the volume control; this class never replaces
    /// it, it only calls into it.
    /// </summary>
    private readonly StreamContext _context;
    private readonly IDispatcher _dispatcher;

    /// <summary>
    /// Initializes a new instance of the <see cref="BasePlaybackControlFeature"/> class.
    /// </summary>
    /// <param name="serviceProvider">The <see cref="System.IServiceProvider"/> used to retrieve services.</param>
    /// <param name="context">The <see cref="StreamContext"/> to associate with this playback control feature.</param>
    protected BasePlaybackControlFeature(IServiceProvider serviceProvider, StreamContext context)
    {
        _context = context;
        _dispatcher = serviceProvider.GetRequiredService<IDispatcher>();
    }

    /// <summary>
    /// Releases all resource used by the <see cref="BasePlaybackControlFeature"/> object.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the unmanaged resources used by the <see cref="BasePlaybackControlFeature"/>
    /// and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // The session must exist before the event is published, because handlers receive the
        // context that holds it.
        await _context.CreateSession().ConfigureAwait(false);
        await _dispatcher.Publish(new ConnectingToStation(_context)).ConfigureAwait(false);
        await NextAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Restricts the new session to this one source, so a failed connect is not followed by the
    /// station's other sources.
    /// </summary>
    public async Task StartSpecificAsync(Uri url, CancellationToken cancellationToken)
    {
        // The url must be one of the station's own sources, by Uri equality; anything else throws
        // before a session is created.
        if (!_context.Station.Sources.Contains(url))
        {
            throw new ArgumentException(
                $"The specified url {url} is not part of the station source list {_context.Station.Title}",
                nameof(url));
        }

        await _context.CreateSession(new[] { url }.ToImmutableArray()).ConfigureAwait(false);
        await _dispatcher.Publish(new ConnectingToStation(_context)).ConfigureAwait(false);
        await NextAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Moves on to the next untried source of the current session, so it needs a session created by
    /// StartAsync or StartSpecificAsync.
    /// </summary>
    public async Task NextAsync(CancellationToken cancellationToken)
    {
        // StopAsync reads this Connecting state to flag Aborting instead of stopping a stream that
        // is not running yet.
        await _context.Session.SetState(StreamSessionState.Connecting).ConfigureAwait(false);

        try
        {
            SourceStack sourceStack = _context.Session.SourceStack;
            ResolvedEndpoint endpoint;

            // A null endpoint means every source has been tried, and the loop ends in the
            // could-not-connect reporting below.
            while ((endpoint = await sourceStack
                .GetNextEndpointAsync(_context, cancellationToken)
                .ConfigureAwait(false)) != null)
            {
                // The session records the url before the connect attempt, so it shows the source
                // being tried.
                await _context.Session.UpdateUrl(endpoint.Url).ConfigureAwait(false);

                if (await ConnectToEndpointAsync(endpoint).ConfigureAwait(false))
                {
                    sourceStack.MarkSuccessful();

                    await _context.Session.SetState(StreamSessionState.Active).ConfigureAwait(false);
                    await _dispatcher.Publish(new ConnectionSucceeded(_context)).ConfigureAwait(false);

                    // Sound is unmuted only after the stream is marked active and the success
                    // event is published.
                    if (_context.VolumeControl.Muted)
                    {
                        _context.VolumeControl.ToggleMute(false);
                    }

                    return;
                }

                sourceStack.MarkFailed();
            }
        }
        catch (ConnectionFailedException)
        {
            // This path reports a fixed "Failed to connect" reason and returns, skipping the
            // station's could-not-connect message below.
            await _context.Session.SetState(StreamSessionState.Inactive).ConfigureAwait(false);
            await _dispatcher.Publish(new ConnectionFailed(_context)).ConfigureAwait(false);
            await _dispatcher.Publish(new StoppedPlayback(_context, "Failed to connect")).ConfigureAwait(false);
            return;
        }
        catch (ConnectionAbortedException)
        {
        }

        // An aborted connection and running out of sources both end here and report the same
        // events.
        await _context.Session.SetState(StreamSessionState.Inactive).ConfigureAwait(false);
        await _dispatcher.Publish(new ConnectionFailed(_context)).ConfigureAwait(false);
        await _dispatcher.Publish(new StoppedPlayback(_context, _context.Station.GetCouldNotConnectMessage()))
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Stops the radio stream.
    /// </summary>
    /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
    public async Task StopAsync(CancellationToken cancellationToken)
    {
        if (_context.IsStoppable())
        {
            // Only the state is set while connecting: StopStreamingAsync is not called and
            // Inactive is not set on this branch.
            if (_context.Session.State == StreamSessionState.Connecting)
            {
                await _context.Session.SetState(StreamSessionState.Aborting).ConfigureAwait(false);
            }
            else
            {
                await StopStreamingAsync(cancellationToken).ConfigureAwait(false);

                await _context.Session.SetState(StreamSessionState.Inactive).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Asynchronously stops the streaming of audio.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation.</returns>
    protected virtual Task StopStreamingAsync(CancellationToken cancellationToken)
    {
        // The default has no stream to stop; derived classes override this.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Asynchronously tries to connect to a source and starts serving.
    /// </summary>
    /// <param name="endpoint">The endpoint to try connecting with.</param>
    /// <returns>
    /// A <see cref="T:System.Threading.Tasks.Task" /> that represents the asynchronous operation.
    /// If the task completes with <c>true</c>, this indicates that the source was connected succesfully.
    /// Otherwise, a fatal error has occurred, as all possible sources (<see cref="Radio.Sources" />) have been tried.
    /// </returns>
    protected abstract Task<bool> ConnectToEndpointAsync(ResolvedEndpoint endpoint);
}
