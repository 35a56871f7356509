/*
 * Adds an album-art feature to each stream context passed in, building it from that context and
 * the album-art provider and dispatcher injected once here.
 */
using System;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;

namespace Screamer.Core.Services.AlbumArt
{
    public class AlbumArtFeatureProvider : IStreamContextFeatureProvider
    {
        private readonly IAlbumArtProvider _albumArtProvider;
        private readonly IDispatcher _dispatcher;

        public AlbumArtFeatureProvider(IAlbumArtProvider albumArtProvider, IDispatcher dispatcher)
        {
            _albumArtProvider = albumArtProvider;
            _dispatcher = dispatcher;
        }

        public void AddFeatures(IServiceProvider serviceProvider, StreamContext streamContext)
        {
            // Registered under the IAlbumArtFeature interface; every call builds a fresh
            // AlbumArtFeature.
            streamContext.Features.SetFeature<IAlbumArtFeature>(new AlbumArtFeature(streamContext, _albumArtProvider, _dispatcher));
        }

        /// <summary>
        /// Nothing to set up; the factory is unused.
        /// </summary>
        public void Initialize(IStreamContextFactory streamContextFactory)
        {
        }
    }
}
