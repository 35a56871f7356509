using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Diagnostics;

namespace Screamer.Core.Models;

/// <summary>
///     Extension methods for checking stream state on <see cref="StreamContext" />.
/// </summary>
public static class StreamContextExtensions
{
    /// <summary>
    ///     Determines whether the stream is currently active (playing audio).
    /// </summary>
    /// <param name="context">The stream context to check.</param>
    /// <returns><see langword="true" /> if the stream is active; otherwise, <see langword="false" />.</returns>
    public static bool IsActive(this StreamContext context)
    {
        // Guard.IsNotNull throws ArgumentNullException for a null context, so no check below
        // dereferences null.
        Guard.IsNotNull(context, nameof(context));
        return context.Session.State is StreamSessionState.Active;
    }

    /// <summary>
    ///     Determines whether the stream is inactive (never started or fully stopped).
    /// </summary>
    /// <param name="context">The stream context to check.</param>
    /// <returns><see langword="true" /> if the stream is inactive; otherwise, <see langword="false" />.</returns>
    public static bool IsInactive(this StreamContext context)
    {
        Guard.IsNotNull(context, nameof(context));
        return context.Session.State is StreamSessionState.Inactive;
    }

    /// <summary>
    ///     Determines whether the stream is in the process of aborting.
    /// </summary>
    /// <param name="context">The stream context to check.</param>
    /// <returns><see langword="true" /> if the stream is aborting; otherwise, <see langword="false" />.</returns>
    public static bool IsAborting(this StreamContext context)
    {
        Guard.IsNotNull(context, nameof(context));
        return context.Session.State is StreamSessionState.Aborting;
    }

    /// <summary>
    ///     Determines whether the stream is currently connecting to the source.
    /// </summary>
    /// <param name="context">The stream context to check.</param>
    /// <returns><see langword="true" /> if connecting; otherwise, <see langword="false" />.</returns>
    public static bool IsConnecting(this StreamContext context)
    {
        Guard.IsNotNull(context, nameof(context));
        return context.Session.State is StreamSessionState.Connecting;
    }

    /// <summary>
    ///     Determines whether the stream is connected to the source (any state other than inactive).
    /// </summary>
    /// <param name="context">The stream context to check.</param>
    /// <returns><see langword="true" /> if connected; otherwise, <see langword="false" />.</returns>
    public static bool IsConnected(this StreamContext context)
    {
        Guard.IsNotNull(context, nameof(context));
        // Only Inactive counts as disconnected, so this is also true while Connecting or Aborting,
        // not just when Active.
        return context.Session.State is not StreamSessionState.Inactive;
    }

    /// <summary>
    ///     Determines whether the stream is actively playing audio. Alias of <see cref="IsActive" />.
    /// </summary>
    /// <param name="context">The stream context to check.</param>
    /// <returns><see langword="true" /> if playing; otherwise, <see langword="false" />.</returns>
    public static bool IsPlaying(this StreamContext context)
    {
        Guard.IsNotNull(context, nameof(context));
        // Same test as IsActive; change both together so the two never disagree.
        return context.Session.State is StreamSessionState.Active;
    }

    /// <summary>
    ///     Determines whether the stream can be resumed from its current (stopped) state.
    /// </summary>
    /// <param name="context">The stream context to check.</param>
    /// <returns><see langword="true" /> if resumeable; otherwise, <see langword="false" />.</returns>
    public static bool IsResumeable(this StreamContext context)
    {
        Guard.IsNotNull(context, nameof(context));
        // A session that is Inactive but has no sources is not resumable. A fresh session with
        // zero sources gives false here even though IsInactive is true.
        return context.Session.State is StreamSessionState.Inactive && context.Session.Sources.Count > 0;
    }

    /// <summary>
    ///     Determines whether the stream is buffering (connecting or transitioning, but not yet playing).
    /// </summary>
    /// <param name="context">The stream context to check.</param>
    /// <returns><see langword="true" /> if buffering; otherwise, <see langword="false" />.</returns>
    public static bool IsBuffering(this StreamContext context)
    {
        Guard.IsNotNull(context, nameof(context));
        // Any state other than Inactive or Active counts as buffering, including Aborting. A state
        // added to StreamSessionState later will count here unless it is excluded.
        return context.Session.State is not StreamSessionState.Inactive
               and not StreamSessionState.Active;
    }

    /// <summary>
    ///     Determines whether the stream can be stopped (connected and not aborting).
    /// </summary>
    /// <param name="context">The stream context to check.</param>
    /// <returns><see langword="true" /> if the stream can be stopped; otherwise, <see langword="false" />.</returns>
    public static bool IsStoppable(this StreamContext context)
    {
        Guard.IsNotNull(context, nameof(context));
        // Aborting is excluded because the stream is already stopping. Any other non-inactive
        // state, including states added later, counts as stoppable.
        return context.Session.State is not StreamSessionState.Aborting
               and not StreamSessionState.Inactive;
    }

    /// <summary>
    ///     Stops all streams in the collection concurrently, waiting for all to complete.
    /// </summary>
    /// <param name="contexts">The list of stream contexts to stop.</param>
    /// <returns>A task that completes when all streams have stopped.</returns>
    public static Task StopAllAsync(this IReadOnlyList<StreamContext> contexts)
        => Task.WhenAll(contexts.Select(context => context.PlaybackControl.StopAsync(CancellationToken.None)));
}
