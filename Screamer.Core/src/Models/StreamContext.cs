/*
 * Ties one playback attempt for a station to its current StreamSession, its feature collection and
 * any extra objects whose lifetime should end with it. The constructor builds the features and a
 * first session over the station's sources. CreateSession later swaps in a fresh session, and
 * Dispose tears everything down in a fixed order. Copies made with a with expression share the
 * same id, features and session, and start with the same dependency list.
 */
using CommunityToolkit.Diagnostics;
using Screamer.Core.Models.ChannelLevels;
using Screamer.Core.Models.PlaybackControl;
using Screamer.Core.Models.VolumeControl;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;

namespace Screamer.Core.Models
{
    public record StreamContext : IDisposable
    {
        private readonly StreamContextFeatureCollection _features;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Supplied by the creator and evaluated on every read of IsLatest, so the answer can
        /// change after construction.
        /// </summary>
        private readonly Func<StreamContext, bool> _checkIsLatest;
        private bool _disposed = false;
        private StreamSession _session;
        private ImmutableList<object> _dependencies = ImmutableList<object>.Empty;
        private readonly Guid _id = Guid.NewGuid();
        private readonly Station _station = Station.Empty;

        public StreamContext(IServiceProvider serviceProvider, Station station, Func<StreamContext, bool> checkIsLatest)
        {
            Guard.IsNotNull(serviceProvider);
            Guard.IsNotNull(station);

            _serviceProvider = serviceProvider;
            _checkIsLatest = checkIsLatest;
            _features = new StreamContextFeatureCollection(serviceProvider, this);

            // The sources are passed in directly because _station is assigned only after this
            // line; until then, Station still reads Station.Empty.
            SetStreamSession(new StreamSession(serviceProvider, this, station.Sources));

            _station = station;
        }

        /// <summary>
        /// Each copy keeps its own _disposed flag but points at the same shared objects, so
        /// disposing a copy also disposes what the original uses.
        /// </summary>
        protected StreamContext(StreamContext original)
        {
            _features = original._features;
            _serviceProvider = original._serviceProvider;
            _checkIsLatest = original._checkIsLatest;
            _disposed = original._disposed;
            _dependencies = original._dependencies;
            _id = original._id;
            _station = original._station;
            _session = original._session;
        }

        public Guid Id => _id;

        public bool IsEmpty => Station.IsEmpty;

        public bool IsLatest => _checkIsLatest(this);

        public Station Station => _station;

        public StreamSession Session => _session;

        private void SetStreamSession(StreamSession session) => _session = session;

        public IFeatureCollection Features => _features;

        public IChannelLevelsFeature ChannelLevels
            => _features.GetRequiredFeature<IChannelLevelsFeature>();

        public IPlaybackControlFeature PlaybackControl
            => _features.GetRequiredFeature<IPlaybackControlFeature>();

        public IVolumeControlFeature VolumeControl
            => _features.GetRequiredFeature<IVolumeControlFeature>();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The session is marked Inactive first, then the features are disposed, then disposable
        /// dependencies in insertion order, and the session itself last. A second call returns
        /// immediately.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                Session.SetState(StreamSessionState.Inactive);
                _features.Dispose();

                foreach (var dependency in _dependencies.OfType<IDisposable>())
                {
                    dependency.Dispose();
                }

                Session.Dispose();
            }

            _disposed = true;
        }

        /// <summary>
        /// Any object is accepted, but only those implementing IDisposable are disposed with the
        /// context.
        /// </summary>
        public void AddDependency(object dependency)
        {
            _dependencies = _dependencies.Add(dependency);
        }

        /// <summary>
        /// The new session is installed before the old one is disposed, so Session never returns
        /// the disposed instance afterwards. Null sources mean the station's own list, and the
        /// returned task is the new session's change notification.
        /// </summary>
        public Task CreateSession(IReadOnlyList<Uri>? sources = default)
        {
            var session = Session;
            SetStreamSession(new StreamSession(_serviceProvider, this, sources ?? Station.Sources));
            session.Dispose();

            return Session.NotifyChanged();
        }
    }
}
