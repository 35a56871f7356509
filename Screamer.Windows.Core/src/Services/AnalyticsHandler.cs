/*
 * Turns application messages about hosting, streaming, stations, links and features into analytics
 * page views and events sent through a SimpleTracker built in the constructor. Most handlers hand
 * a category, action, label and value to TrackEvent, and host startup also adds one page view
 * through TrackPage. Both helpers log every request, then send it only when the user allows
 * analytics, the startup count is not 1 and a tracker exists; otherwise they return a completed
 * task. The nested session fills the visitor id, visit times and session count from the stored
 * Statistics, and Dispose releases the tracker.
 */
using GoogleAnalyticsTracker.Core;
using GoogleAnalyticsTracker.Core.Interface;
using GoogleAnalyticsTracker.Core.TrackerParameters;
using GoogleAnalyticsTracker.Core.TrackerParameters.Interface;
using GoogleAnalyticsTracker.Simple;
using Microsoft.Extensions.Logging;
using Screamer.Core.Configuration;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Messages.Commands;
using Screamer.Core.Messages.Events;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Hosting.Events;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Statistics;
using Screamer.Core.Services.Stations.Models;
using Screamer.Core.Services.Stations.Providers.UserStations.Events;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Windows.Core.Configuration;
using Screamer.Windows.Core.Messages.Events;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Screamer.Windows.Core.Services
{
    public partial class AnalyticsHandler : IDisposable,
        IObserve<HostStarted>,
        IObserve<HostStopping>,
        IObserve<AutostopEnabled>,
        IObserve<ConnectingToStation>,
        IObserve<ConnectionFailed>,
        IObserve<FavoriteAdded>,
        IObserve<UserStationAdded>,
        IObserve<LinkOpened>

    {
        /// <summary>
        /// The tracker is created only when this constant is not blank or whitespace.
        /// </summary>
        private const string GoogleAnalyticsKey = "YOUR_GOOGLE_ANALYTICS_KEY";

        private readonly ISettings<Statistics> statisticsStore;
        private readonly ISettings<UserSettings> userSettings;
        private readonly IStationProvider stationProvider;
        private readonly ILogger logger;
        /// <summary>
        /// Null when no tracker was created; TrackPage and TrackEvent check this before sending.
        /// </summary>
        private readonly SimpleTracker? tracker;

        /// <summary>
        /// Makes Dispose(bool) idempotent, so the tracker is disposed at most once.
        /// </summary>
        private bool disposed;

        public AnalyticsHandler(ISettings<Statistics> statisticsStore, ISettings<UserSettings> userSettings, IStationProvider stationProvider, ILogger<AnalyticsHandler> logger)
        {
            this.statisticsStore = statisticsStore;
            this.userSettings = userSettings;
            this.stationProvider = stationProvider;
            this.logger = logger;

            if (!string.IsNullOrWhiteSpace(GoogleAnalyticsKey))
            {
                // The session keeps the Statistics instance returned here and reads it each time
                // the tracker asks for visitor or visit data.
                var session = new StatisticsAnalyticsSession(statisticsStore.Value);
                // Reports the OS platform name, its version number and its full version string to
                // the tracker.
                var environment = new SimpleTrackerEnvironment(Environment.OSVersion.Platform.ToString(), Environment.OSVersion.Version.ToString(), Environment.OSVersion.VersionString);
                tracker = new SimpleTracker(GoogleAnalyticsKey, session, environment)
                {
                    UserAgent = ScreamerVersion.UserAgent
                };
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            // The tracker is released only on an explicit Dispose call, but the disposed flag is
            // set on either path.
            if (disposing)
            {
                tracker?.Dispose();
            }

            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public Task Handle(HostStarted message)
        {
            // Each Track call starts its send when it is enqueued; WhenAll completes when all have
            // finished and faults if any of them fails.
            var queue = new Queue<Task>();

            queue.Enqueue(TrackPage(ReleaseString, "/startup"));

            // A value of 0 marks events that carry no numeric measure.
            queue.Enqueue(TrackEvent("Telemetry", "Deployment", EnvironmentHelper.DeploymentType, 0));
            queue.Enqueue(TrackEvent("Telemetry", "Startup", ReleaseString, this.statisticsStore.Value.ApplicationStartups));
            // Milliseconds from process start to this handler, truncated to int; a process started
            // 2.5 seconds ago reports 2500.
            queue.Enqueue(TrackEvent("Telemetry", "TimeToStart", ReleaseString, (int)(DateTime.UtcNow - Process.GetCurrentProcess().StartTime.ToUniversalTime()).TotalMilliseconds));
            queue.Enqueue(TrackEvent("Runtime", "Framework", FrameworkInfo.Type + " " + FrameworkInfo.VersionString, 0));

            return Task.WhenAll(queue);
        }

        public Task Handle(HostStopping message)
        {
            // Whole seconds the process has run; after one hour this reports 3600.
            return TrackEvent("Telemetry", "Shutdown", ReleaseString, (int)(DateTime.UtcNow - Process.GetCurrentProcess().StartTime.ToUniversalTime()).TotalSeconds);
        }

        /// <summary>
        /// A VersionString of 1.2.3 gives "/1.2.3", which serves as both a page title and an event
        /// label.
        /// </summary>
        private static string ReleaseString
        {
            get { return "/" + ScreamerVersion.VersionString; }
        }

        public Task Handle(AutostopEnabled message)
        {
            return TrackEvent("Feature", "AutostopEnabled", string.Empty, 0);
        }

        public Task Handle(ConnectingToStation message)
        {
            return TrackEvent("Stream", "Connecting", message.Context.Station.Title, 0);
        }

        public Task Handle(ConnectionFailed message)
        {
            return TrackEvent("Stream", "ConnectFailed", message.Context.Station.Title, 0);
        }

        public Task Handle(FavoriteAdded message)
        {
            // An unknown station id returns at once, so nothing is logged or tracked for it.
            var station = stationProvider.Stations.FirstOrDefault(x => x.Id == message.StationId);
            if (station == null)
            {
                return Task.CompletedTask;
            }

            return TrackEvent("Stream", "Favorited", station.Title, 0);
        }

        public Task Handle(UserStationAdded message)
        {
            return TrackEvent("Feature", "AddStation", string.Empty, 0);
        }

        public Task Handle(LinkOpened message)
        {
            // OriginalString sends the URL as it was given, not in a normalised form.
            return TrackEvent("Feature", "OpenLink", message.Url.OriginalString, 0);
        }

        /// <summary>
        /// Logs first, so the request shows in the log even when consent, the first-run rule or a
        /// missing tracker stop the send.
        /// </summary>
        private Task TrackPage(string title, string url)
        {
            LogPageView(title, url);
            if (!ShouldTrack())
            {
                return Task.CompletedTask;
            }

            if (tracker == null)
            {
                return Task.CompletedTask;
            }

            // AnonymizeIp asks the service to shorten the sender's IP, and the host name is fixed
            // for every hit.
            var parameters = new PageView
            {
                AnonymizeIp = true,
                DocumentHostName = "screamer.app.example",
                DocumentTitle = title,
                DocumentLocationUrl = url
            };

            return tracker.TrackAsync(parameters);
        }

        /// <summary>
        /// Same gating as TrackPage; the label and the integer value are passed to the event
        /// unchanged.
        /// </summary>
        private Task TrackEvent(string category, string action, string label, int value)
        {
            LogEvent(category, action, label, value);
            if (!ShouldTrack())
            {
                return Task.CompletedTask;
            }

            if (tracker == null)
            {
                return Task.CompletedTask;
            }

            var parameters = new EventTracking
            {
                AnonymizeIp = true,
                DocumentHostName = "screamer.app.example",
                Category = category,
                Action = action,
                Label = label,
                Value = value
            };

            return tracker.TrackAsync(parameters);
        }

        /// <summary>
        /// Read on every call, so a change to the privacy setting takes effect on the next tracked
        /// message.
        /// </summary>
        private bool ShouldTrack()
        {
            if (!this.userSettings.Value.Privacy.AllowAnalytics)
            {
                return false;
            }

            // Suppresses tracking during the first startup: a count of 1 returns false, and 2 or
            // more returns true.
            if (this.statisticsStore.Value.ApplicationStartups == 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The logging body is source-generated from this attribute and writes through the class's
        /// logger field.
        /// </summary>
        [LoggerMessage(EventId = 0, Level = LogLevel.Information, Message = "TrackPageView {page_title}, {page_url}")]
        private partial void LogPageView(string page_title, string page_url);

        [LoggerMessage(EventId = 1, Level = LogLevel.Information, Message = "TrackEvent {event_category}, {event_action}, {event_label}, {event_value}")]
        private partial void LogEvent(string event_category, string event_action, string event_label, int event_value);

        /// <summary>
        /// Adapts the stored Statistics to the session the tracker queries for visitor identity and
        /// visit timing.
        /// </summary>
        private sealed class StatisticsAnalyticsSession : AnalyticsSession
        {
            private readonly Statistics statistics;

            public StatisticsAnalyticsSession(Statistics statistics)
            {
                this.statistics = statistics;
            }

            /// <summary>
            /// Uses the stored ClientId when a GoogleAnalytics section exists, otherwise the base
            /// session's default id.
            /// </summary>
            protected override string GetUniqueVisitorId()
            {
                if (statistics.GoogleAnalytics == null)
                {
                    return base.GetUniqueVisitorId();
                }

                return statistics.GoogleAnalytics.ClientId;
            }

            /// <summary>
            /// The first visit is the recorded first start of the application, converted to Unix
            /// seconds.
            /// </summary>
            protected override int GetFirstVisitTime()
            {
                return statistics.FirstStarted.ToUnixTime();
            }

            protected override int GetPreviousVisitTime()
            {
                // if only one startup, previous and current visit is same
                if (statistics.LastStartups.Count <= 1)
                {
                    return GetCurrentVisitTime();
                }

                // Index 1 is taken as the previous visit, so for startups [t3, t2, t1] this
                // returns t2.
                return statistics.LastStartups.Skip(1).First().ToUnixTime();
            }

            protected override int GetCurrentVisitTime()
            {
                // With no recorded startups the base session supplies the current time.
                if (statistics.LastStartups.Count <= 0)
                {
                    return base.GetCurrentVisitTime();
                }

                // Index 0 is treated as the current visit, matching GetPreviousVisitTime's use of
                // index 1.
                return statistics.LastStartups[0].ToUnixTime();
            }

            /// <summary>
            /// Every application startup counts as one session.
            /// </summary>
            protected override int GetSessionCount()
            {
                return statistics.ApplicationStartups;
            }
        }
    }
}
