using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace Screamer.Core.Models;

/// <summary>
///     Default factory that creates and manages a collection of <see cref="StreamContext" /> instances,
///     each representing an independent audio stream pipeline.
/// </summary>
public class StreamContextFactory
    : IStreamContextFactory
{
    private readonly IReadOnlyList<IStreamContextFeatureProvider> _featureProviders;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly object _syncRoot = new();
    /// <summary>
    /// Always swapped for a new immutable list and never changed in place, so a list returned by
    /// Contexts stays a stable snapshot.
    /// </summary>
    private IReadOnlyList<StreamContext> _contexts = [];
    private StreamContext? _latestContext;
    /// <summary>
    /// Read without the lock on the fast path of EnsureInitialized and rechecked inside the lock.
    /// </summary>
    private bool _initialized;

    /// <summary>
    ///     Initializes a new instance of the <see cref="StreamContextFactory" /> class.
    /// </summary>
    /// <param name="serviceScopeFactory">The service scope factory for creating per-stream DI scopes.</param>
    /// <param name="featureProviders">The feature providers to attach to each new context.</param>
    public StreamContextFactory(IServiceScopeFactory serviceScopeFactory, IEnumerable<IStreamContextFeatureProvider> featureProviders)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _featureProviders = featureProviders.ToList();
    }

    /// <summary>
    ///     Gets all currently active stream contexts.
    /// </summary>
    public IReadOnlyList<StreamContext> Contexts
    {
        get
        {
            EnsureInitialized();
            return _contexts;
        }
    }

    /// <summary>
    ///     Gets the most recently created stream context.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when no stream context has been created yet.</exception>
    public StreamContext Latest
    {
        get
        {
            EnsureInitialized();
            // EnsureInitialized always sets _latestContext, and nothing resets it to null, so this
            // throw is not reached once that call returns.
            return _latestContext ?? throw new InvalidOperationException("No context found.");
        }
    }

    /// <summary>
    ///     Creates a new stream context for the specified station, registers it in the active set,
    ///     and disposes any previous contexts. The placeholder (empty station) context is retained.
    /// </summary>
    /// <param name="station">The station whose stream to create.</param>
    /// <returns>The newly created stream context.</returns>
    public StreamContext Create(Station station)
    {
        EnsureInitialized();

        // Built outside the lock, so feature providers run without holding _syncRoot.
        var context = CreateContext(station);
        StreamContext[] previousStationContexts = [];

        lock (_syncRoot)
        {
            // Contexts calls EnsureInitialized, which takes the same lock again; Monitor locks are
            // reentrant, so this cannot deadlock.
            previousStationContexts = Contexts.Where(existing => existing.Station != Station.Empty).ToArray();

            // Placeholders are kept, and every station context is replaced by the new one. For
            // example, [placeholder, A] becomes [placeholder, B], and A is disposed below.
            _contexts = Contexts
                .Where(existing => existing.Station == Station.Empty)
                .Concat(new[] { context })
                .ToImmutableArray();

            _latestContext = context;
        }

        // Disposed after the lock is released, when _contexts no longer lists these contexts.
        foreach (var previousContext in previousStationContexts)
        {
            previousContext.Dispose();
        }

        return context;
    }

    /// <summary>
    ///     Replaces all active contexts with a fresh placeholder context (empty station).
    ///     Disposes all existing contexts and their underlying streams.
    /// </summary>
    public void DisposeAll()
    {
        // Every listed context is disposed, including the old placeholder, and the new placeholder
        // becomes the only entry.
        IReadOnlyList<StreamContext> previousContexts = Contexts;
        StreamContext placeholderContext;

        lock (_syncRoot)
        {
            // Placeholders get no feature providers and keep only the collection's defaults.
            placeholderContext = CreateContext();
            _contexts = ImmutableArray.Create(placeholderContext);
            _latestContext = placeholderContext;
        }

        foreach (var context in previousContexts)
        {
            context.Dispose();
        }
    }

    private StreamContext CreateContext(Station station)
    {
        EnsureInitialized();

        var scope = _serviceScopeFactory.CreateScope();
        var streamContext = new StreamContext(scope.ServiceProvider, station, IsPreviousStationContext);
        // The scope is attached to the context instead of being disposed here, because the
        // context's service provider comes from it.
        streamContext.AddDependency(scope);

        foreach (var featureProvider in _featureProviders)
        {
            // Each provider adds features using this context's own scoped provider.
            featureProvider.AddFeatures(scope.ServiceProvider, streamContext);
        }

        return streamContext;
    }

    private StreamContext CreateContext()
    {
        var scope = _serviceScopeFactory.CreateScope();
        var streamContext = new StreamContext(scope.ServiceProvider, Station.Empty, IsStationContext);
        streamContext.AddDependency(scope);

        return streamContext;
    }

    private void EnsureInitialized()
    {
        if (_initialized)
        {
            return;
        }

        lock (_syncRoot)
        {
            if (_initialized)
            {
                return;
            }

            var placeholderContext = CreateContext();
            _contexts = ImmutableArray.Create(placeholderContext);
            _latestContext = placeholderContext;
            _initialized = true;

            foreach (var featureProvider in _featureProviders)
            {
                // _initialized is already true here. A provider that calls back into Contexts,
                // Latest or Create therefore returns early from EnsureInitialized instead of
                // initializing again.
                featureProvider.Initialize(this);
            }
        }
    }

    /// <summary>
    /// True only while this context is the latest one.
    /// </summary>
    private bool IsPreviousStationContext(StreamContext context)
        => context == _latestContext;

    private bool IsStationContext(StreamContext context)
        => context == _latestContext;
}
