/*
 * Holds the search box state for the UI: the current query, a back/forward history of queries, and
 * the stations that match a query. Dispatcher commands (SearchQuery, SearchSubmit) call the same
 * public methods the UI uses. Every query change goes through UpdateQuery, which records history
 * and announces SearchQueryUpdated on the local event subject and through the dispatcher.
 * Favourite and streaming state events are relayed onto that same subject. GetSearchResults joins
 * the station provider, the user's favourites and the live stream contexts into one list sorted by
 * title, and SearchSubmit can connect straight to a URL or to a single match.
 */
using Microsoft.Extensions.Logging;
using Polly;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Stations.Models;
using Screamer.Core.Ui.ApplicationModels.Favorites.Events;
using Screamer.Core.Ui.ApplicationModels.Search.Commands;
using Screamer.Core.Ui.ApplicationModels.Search.Events;
using Screamer.Core.Ui.ApplicationModels.Streaming.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Screamer.Core.Ui.ApplicationModels.Search;

public sealed partial class SearchModel : ISearchModel,
    IExecute<SearchQuery>,
    IExecute<SearchSubmit>,
    IObserve<FavoriteAdded>,
    IObserve<FavoriteRemoved>,
    IObserve<Screamer.Core.Services.Streaming.Events.StateChanged>
{
    private readonly CompositeDisposable disposables;
    private readonly IDispatcher dispatcher;
    private readonly IStationProvider stationProvider;
    private readonly IStreamContextFactory streamContextFactory;
    private readonly ISettings<UserSettings> settings;
    private readonly ILogger<SearchModel> logger;
    // Back: previous queries
    private readonly Stack<string> backHistory;
    // Forward: next queries
    private readonly Stack<string> forwardHistory;

    private readonly Subject<string> querySubject;
    private readonly Subject<IEvent> eventSubject;

    /// <summary>
    /// Set only at the end of Dispose, so a second call returns early.
    /// </summary>
    private bool disposed;
    private string currentQuery;

    public string CurrentQuery
    {
        get => this.currentQuery;
        private set => this.currentQuery = value;
    }

    public bool ShowFavoritesOnly
        => this.settings.Value.UserInterface.ShowFavoritesOnly;

    private readonly IObservable<IEvent> whenUpdated;
    public IObservable<IEvent> WhenUpdated
        => this.whenUpdated;

    public void Dispose()
    {
        if (this.disposed)
        {
            return;
        }

        // Subscriptions are released first and then both subjects; calling OnNext on a disposed Rx
        // subject throws ObjectDisposedException.
        this.disposables.Dispose();

        this.querySubject.Dispose();
        this.eventSubject.Dispose();

        this.disposed = true;
    }

    public async Task<IReadOnlyList<SearchResult>> GetSearchResults(string query)
    {
        // The callback logs the query and the elapsed milliseconds when this scope is disposed at
        // the end of the method, so the timing includes the settings read.
        using var _ = TimedLogging.Measure(this.logger, elapsed =>
        {
            this.LogSearch(query, elapsed.TotalMilliseconds);
        });

        var userSettings = await this.settings.ReadAsync();

        // The filter below applies the same test twice. When ShowFavoritesOnly is set, or when the
        // query is blank, a station is kept only if it is a favourite or its chosen state is not
        // Inactive. When neither holds, every match is kept. For example, a blank query with the
        // setting off still drops a non-favourite whose state is Inactive.
        var isBlankQuery = string.IsNullOrWhiteSpace(query);
        // Favourites and contexts are both matched on the station id.
        var favorites = new HashSet<string>(userSettings.Favorites);
        // This is a lookup rather than a dictionary because several contexts can share one
        // station. A station with no context gives an empty sequence, not an exception.
        var lookup = this.streamContextFactory.Contexts
            .ToLookup(context => context.Station.Id, context
                => context.Session.State);

        // Each station is paired with its favourite flag and with its first session state that is
        // neither Aborting nor Inactive. A station with no such session gets the enum's default
        // state. A blank query lists the favourites and the stations playing.
        return this.stationProvider.Stations
            .Search(query)
            .Select(station => (station, isFavorite: favorites.Contains(station.Id)))
            .Select(item => (item.station, item.isFavorite, state: lookup[item.station.Id].FirstOrDefault(sessionState
                => sessionState is not StreamSessionState.Aborting and not StreamSessionState.Inactive)))
            .OrderBy(item => item.station.Title)
            .Where(item => (!userSettings.UserInterface.ShowFavoritesOnly || item.isFavorite || item.state is not StreamSessionState.Inactive)
                && (!isBlankQuery || item.isFavorite || item.state is not StreamSessionState.Inactive))
            .Select(item => new SearchResult(item.station, item.isFavorite, item.state))
            .ToList();
    }

    /// <summary>
    /// With record false, UpdateQuery neither pushes onto backHistory nor clears forwardHistory.
    /// Example: with current "c" and back holding "a" under "b", GoBack makes "b" current, leaves
    /// "a" in back and puts "c" in forward.
    /// </summary>
    public void GoBack()
    {
        if (this.backHistory.Count > 0)
        {
            this.forwardHistory.Push(this.CurrentQuery);
            this.UpdateQuery(this.backHistory.Pop(), record: false);
        }
    }

    /// <summary>
    /// Mirror of GoBack; does nothing when there is nothing ahead.
    /// </summary>
    public void GoForward()
    {
        if (this.forwardHistory.Count > 0)
        {
            this.backHistory.Push(this.CurrentQuery);
            this.UpdateQuery(this.forwardHistory.Pop(), record: false);
        }
    }

    /// <summary>
    /// A query equal to the current one is dropped before either path. An immediate query is
    /// applied and recorded at once; otherwise it is only emitted on querySubject, and CurrentQuery
    /// is left unchanged here.
    /// </summary>
    public void SearchQuery(string query, bool immediate)
    {
        if (query == this.CurrentQuery)
        {
            return;
        }

        if (immediate)
        {
            this.UpdateQuery(query, record: true);
            return;
        }

        this.querySubject.OnNext(query);
    }

    public async Task SearchSubmit(string query)
    {
        // The query is recorded first, even when it is blank or turns out to be a URL.
        this.UpdateQuery(query, record: true);
        if (!string.IsNullOrWhiteSpace(query))
        {
            // Text that parses as an absolute URI and passes CanConnectTo is treated as a stream
            // address, and no station search runs.
            if (Uri.TryCreate(query, UriKind.Absolute, out var uri) && uri.CanConnectTo())
            {
                await this.dispatcher.Execute(new ConnectToUrl(new Uri(query)));
                return;
            }

            var results = await this.GetSearchResults(query);
            // Only an exact single match connects; zero or several matches do nothing more.
            if (results.Count == 1)
            {
                await this.dispatcher.Execute(new ConnectToStation(results[0].Station));
            }
        }
    }

    public bool ToggleShowFavoritesOnly()
    {
        // The value is copied out of the lambda, so it stays false unless Modify runs the callback
        // before returning.
        var result = false;
        this.settings.Modify(userSettings =>
        {
            userSettings.UserInterface.ShowFavoritesOnly = !userSettings.UserInterface.ShowFavoritesOnly;
            result = userSettings.UserInterface.ShowFavoritesOnly;
        });

        return result;
    }

    public Task Handle(SearchQuery message)
    {
        this.SearchQuery(message.Query, message.Immediate);
        return Task.CompletedTask;
    }

    public Task Handle(SearchSubmit message)
        => this.SearchSubmit(message.Query);

    /// <summary>
    /// Favourite and stream state events go unchanged onto eventSubject, alongside the
    /// SearchQueryUpdated events from UpdateQuery.
    /// </summary>
    public Task Handle(FavoriteAdded message)
    {
        this.eventSubject.OnNext(message);
        return Task.CompletedTask;
    }

    public Task Handle(FavoriteRemoved message)
    {
        this.eventSubject.OnNext(message);
        return Task.CompletedTask;
    }

    public Task Handle(Screamer.Core.Services.Streaming.Events.StateChanged message)
    {
        this.eventSubject.OnNext(message);
        return Task.CompletedTask;
    }

    private void UpdateQuery(string query, bool record)
    {
        if (this.CurrentQuery == query)
        {
            return;
        }

        if (record)
        {
            // The current query is pushed only if it differs from the top of backHistory, so
            // repeated records do not stack duplicates. A push also clears forwardHistory,
            // dropping the queries that were ahead.
            if (this.backHistory.Count == 0 || this.backHistory.Peek() != this.CurrentQuery)
            {
                this.backHistory.Push(this.CurrentQuery);
                this.forwardHistory.Clear();
            }
        }

        this.CurrentQuery = query;
        // The same event type goes both to the local subject and out through the dispatcher.
        this.eventSubject.OnNext(new SearchQueryUpdated(query));
        this.dispatcher.Publish(new SearchQueryUpdated(query));
    }

    /// <summary>
    /// The LoggerMessage attribute makes the source generator supply this partial method's body;
    /// elapsed is printed with up to four decimals.
    /// </summary>
    [LoggerMessage(EventId = 0, Level = LogLevel.Information, Message = "Searched for '{query}' ({elapsed_ms:0.####} ms)")]
    private partial void LogSearch(string query, double elapsed_ms);

    private bool IsNewQuery(string query) => query != this.CurrentQuery;

    /// <summary>
    /// Same as the immediate path of SearchQuery, minus its early equality check, which UpdateQuery
    /// repeats anyway.
    /// </summary>
    private void RecordQuery(string query) => this.UpdateQuery(query, record: true);
}
