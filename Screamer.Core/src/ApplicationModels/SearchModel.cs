/*
 * Keeps the current search query with back and forward history, runs station searches, and reports
 * changes. SearchQuery either applies a query at once or pushes it to queryChanged, while
 * SearchSubmit applies it and may then connect. SetQuery is the one place that changes
 * CurrentQuery, updates history and emits SearchQueryUpdated both on updatedSource and through the
 * dispatcher. Favorite and state events are forwarded unchanged to updatedSource. GetSearchResults
 * joins the station search with the favorites from settings and the session state of each open
 * stream context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Diagnostics;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Messages.Commands;
using Screamer.Core.Messages.Events;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Stations.Models;
using Screamer.Core.Services.Streaming;
using Screamer.Core.Services.Streaming.Commands;
using Screamer.Core.Services.Streaming.Events;

namespace Screamer.Core.ApplicationModels;

/// <inheritdoc cref="ISearchModel"/>
public sealed partial class SearchModel : ISearchModel,
    IExecute<SearchQuery>, IExecute<SearchSubmit>,
    IObserve<FavoriteAdded>, IObserve<FavoriteRemoved>, IObserve<StateChanged>
{
    private readonly IDisposable subscription;

    private readonly IDispatcher dispatcher;
    private readonly IStationProvider stations;
    private readonly IStreamContextFactory contexts;
    private readonly ISettings<UserSettings> settings;
    private readonly ILogger<SearchModel> logger;

    /// <summary>
    /// back holds earlier queries with the most recent on top. forward holds queries left by GoBack
    /// and is cleared whenever a newly recorded query is pushed onto back.
    /// </summary>
    private readonly Stack<string> back = new();
    private readonly Stack<string> forward = new();

    /// <summary>
    /// Receives the queries that SearchQuery does not apply immediately.
    /// </summary>
    private readonly Subject<string> queryChanged = new();
    private readonly Subject<IEvent> updatedSource = new();
    private bool isDisposed;

    /// <inheritdoc/>
    public string CurrentQuery { get; private set; } = string.Empty;

    /// <inheritdoc/>
    public bool ShowFavoritesOnly => this.settings.Value.UserInterface.ShowFavoritesOnly;

    /// <inheritdoc/>
    public IObservable<IEvent> WhenUpdated { get; }

    /// <inheritdoc/>
    public void Dispose()
    {
        if (this.isDisposed)
        {
            return;
        }

        this.subscription.Dispose();

        this.queryChanged.Dispose();
        this.updatedSource.Dispose();

        this.isDisposed = true;
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyList<SearchResult>> GetSearchResults(string query)
    {
        using var timer = TimedLogging.Measure(
            this.logger, elapsed => this.LogTimeSearch(query, elapsed.TotalMilliseconds));

        // Settings are read again for each search, so a favorite change is reflected on the next
        // call.
        var settings = await this.settings.ReadAsync();

        var hasQuery = !string.IsNullOrWhiteSpace(query);
        var favorites = new HashSet<string>(settings.Favorites);

        // A station without a context gets an empty group, and FirstOrDefault then yields the
        // enum's default state.
        var states = this.contexts.Contexts
            .ToLookup(c => c.Station.Uuid, c => c.Session.State);

        // With a blank query only favorites pass, and any Inactive result is dropped. Results are
        // ordered by state value, then non-favorites before favorites because false sorts first,
        // then by title.
        return this.stations.Stations.Search(query)
            .Select(s => (Station: s, IsFavorite: favorites.Contains(s.Uuid)))
            .Select(x => (x.Station, x.IsFavorite, State: states[x.Station.Uuid].FirstOrDefault()))
            .Where(x => (hasQuery || x.IsFavorite) && x.State != StreamSessionState.Inactive)
            .OrderBy(x => x.State).ThenBy(x => x.IsFavorite).ThenBy(x => x.Station.Title)
            .Select(x => new SearchResult(x.Station, x.IsFavorite, x.State))
            .ToList();
    }

    /// <inheritdoc/>
    public void GoBack()
    {
        // For example, starting from "" and setting "a" then "b", back holds "" and "a". GoBack
        // pushes "b" onto forward and restores "a" without recording it, leaving only "" on back.
        if (this.back.Count > 0)
        {
            this.forward.Push(this.CurrentQuery);
            this.SetQuery(this.back.Pop(), recordInHistory: false);
        }
    }

    /// <inheritdoc/>
    public void GoForward()
    {
        if (this.forward.Count > 0)
        {
            this.back.Push(this.CurrentQuery);
            this.SetQuery(this.forward.Pop(), recordInHistory: false);
        }
    }

    /// <inheritdoc/>
    public void SearchQuery(string query, bool immediate)
    {
        // An equal query is ignored before either path is chosen, so it emits nothing even when
        // not immediate.
        if (query == this.CurrentQuery)
        {
            return;
        }

        if (immediate)
        {
            this.SetQuery(query);
        }
        else
        {
            this.queryChanged.OnNext(query);
        }
    }

    /// <inheritdoc/>
    public async Task SearchSubmit(string query)
    {
        // The query is recorded before any connection attempt, so history and listeners see it
        // even if connecting fails.
        this.SetQuery(query);

        // Try to connect if the query contains a URI
        if (!string.IsNullOrWhiteSpace(query))
        {
            // An absolute URI that passes CanConnectTo is connected directly. Otherwise the search
            // runs, and a connection is made only when exactly one result comes back.
            if (Uri.TryCreate(query, UriKind.Absolute, out var uri) &&
                uri.CanConnectTo())
            {
                await this.dispatcher.Execute(new ConnectToUrl(new Uri(query)));
            }
            else if (await this.GetSearchResults(query) is { Count: 1 } results)
            {
                await this.dispatcher.Execute(new ConnectToStation(results[0].Station));
            }
        }
    }

    /// <inheritdoc/>
    public bool ToggleShowFavoritesOnly()
    {
        var result = false;
        // The lambda flips the flag and captures the new value, so result stays false unless
        // Modify runs the lambda before it returns.
        this.settings.Modify(s => result = s.UserInterface.ShowFavoritesOnly = !s.UserInterface.ShowFavoritesOnly);
        return result;
    }

    /// <inheritdoc/>
    public Task Handle(SearchQuery message)
    {
        this.SearchQuery(message.Query, message.Immediate);

        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task Handle(SearchSubmit message) => this.SearchSubmit(message.Query);

    /// <inheritdoc/>
    public Task Handle(FavoriteAdded message)
    {
        this.updatedSource.OnNext(message);

        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task Handle(FavoriteRemoved message)
    {
        this.updatedSource.OnNext(message);

        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task Handle(StateChanged message)
    {
        this.updatedSource.OnNext(message);

        return Task.CompletedTask;
    }

    private void SetQuery(string query, bool recordInHistory = true)
    {
        if (this.CurrentQuery == query)
        {
            return;
        }

        if (recordInHistory)
        {
            // The push is skipped when the top of back already equals the current query, which
            // avoids consecutive duplicates; forward is cleared only when a push happens.
            if (this.back.Count == 0 || this.back.Peek() != this.CurrentQuery)
            {
                this.back.Push(this.CurrentQuery);
                this.forward.Clear();
            }
        }

        this.CurrentQuery = query;
        // Local listeners are notified first, then a separate SearchQueryUpdated instance is
        // published through the dispatcher.
        this.updatedSource.OnNext(new SearchQueryUpdated(query));

        this.dispatcher.Publish(new SearchQueryUpdated(query));
    }

    [LoggerMessage(EventId = 0, Level = LogLevel.Information, Message = "Searched for '{query}' ({elapsed_ms:0.####} ms)")]
    private partial void LogTimeSearch(string query, double elapsed_ms);
}
