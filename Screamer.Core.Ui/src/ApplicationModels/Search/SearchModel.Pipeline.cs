using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Microsoft.Extensions.Logging;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Stations.Models;

namespace Screamer.Core.Ui.ApplicationModels.Search;

public sealed partial class SearchModel
{
    /// <summary>
    /// Typing settles for this long before a query is searched.
    /// </summary>
    private static readonly TimeSpan QueryDelay = TimeSpan.FromMilliseconds(300);

    public SearchModel(
        IDispatcher dispatcher,
        IStationProvider stationProvider,
        IStreamContextFactory streamContextFactory,
        ISettings<UserSettings> settings,
        ILogger<SearchModel> logger)
    {
        this.dispatcher = dispatcher;
        this.stationProvider = stationProvider;
        this.streamContextFactory = streamContextFactory;
        this.settings = settings;
        this.logger = logger;
        this.backHistory = new Stack<string>();
        this.forwardHistory = new Stack<string>();
        this.querySubject = new Subject<string>();
        this.eventSubject = new Subject<IEvent>();
        this.currentQuery = string.Empty;
        this.whenUpdated = this.eventSubject.AsObservable();

        // A query that is still the current one after the pause is not recorded again. New
        // stations and settings, such as the favourites filter, are relayed so results refresh.
        this.disposables = new CompositeDisposable(
            this.querySubject.Throttle(QueryDelay).Where(this.IsNewQuery).Subscribe(this.RecordQuery),
            stationProvider.WhenStationsUpdated.Subscribe(this.eventSubject.OnNext),
            settings.WhenUpdated.Subscribe(this.eventSubject.OnNext));
    }
}
