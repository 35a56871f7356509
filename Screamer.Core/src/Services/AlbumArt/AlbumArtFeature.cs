/*
 * Manages album art for one stream. It keeps art lists for up to ten tracks in a cache, fetches a
 * list from the provider on a miss, and publishes AlbumArtUpdated whenever the cached art changes.
 * ReadImageAsync prefers image data already embedded in a reference, falls back to the provider,
 * and then stores the result back on the reference.
 */
using System.Collections.Immutable;
using Screamer.Core.Models;
using Screamer.Core.Services.AlbumArt.Events;
using Screamer.Core.Services.Cache;
using Screamer.Core.Services.Dispatcher;

namespace Screamer.Core.Services.AlbumArt;

public partial class AlbumArtFeature : IAlbumArtFeature
{
    private readonly StreamContext _streamContext;
    private readonly IAlbumArtProvider _albumArtProvider;
    private readonly IDispatcher _dispatcher;
    /// <summary>
    /// Track is a record, so keys compare by artist and title: separate Track instances with equal
    /// names share one entry.
    /// </summary>
    private readonly LimitedSizeCache<Track, TrackAlbumArt> _albumArtCache = new(maxItems: 10);

    public AlbumArtFeature(StreamContext streamContext, IAlbumArtProvider albumArtProvider, IDispatcher dispatcher)
    {
        _streamContext = streamContext;
        _albumArtProvider = albumArtProvider;
        _dispatcher = dispatcher;
    }

    /// <summary>
    /// Returns null when the session's current track has no cached entry.
    /// </summary>
    public AlbumArtReference? LastAlbumArt => _albumArtCache.Get(_streamContext.Session.Track)?.CurrentAlbumArt;

    public bool CycleAlbumArt(Track track)
    {
        if (_albumArtCache.Get(track)?.Next() == true)
        {
            // The publish is not awaited here or in InsertAlbumArt, unlike GetCurrentAlbumArt.
            _dispatcher.Publish(new AlbumArtUpdated(_streamContext));
            return true;
        }

        return false;
    }

    public async Task<AlbumArtReference?> GetCurrentAlbumArt(Track track)
    {
        var trackAlbumArt = _albumArtCache.Get(track);
        if (trackAlbumArt != null)
        {
            return trackAlbumArt.CurrentAlbumArt;
        }

        var albumArtReferences = await _albumArtProvider.GetAlbumArtAsync(track);
        trackAlbumArt = new TrackAlbumArt(albumArtReferences);
        // The provider's result is cached even when it is empty, so later calls return from the
        // cache without asking again.
        _albumArtCache.Put(track, trackAlbumArt);
        await _dispatcher.Publish(new AlbumArtUpdated(_streamContext));
        return trackAlbumArt.CurrentAlbumArt;
    }

    public void InsertAlbumArt(Track track, AlbumArtReference reference)
    {
        // A new empty entry is stored only if Insert accepts the reference.
        var trackAlbumArt = _albumArtCache.Get(track) ?? new TrackAlbumArt();

        if (trackAlbumArt.Insert(reference))
        {
            _albumArtCache.Put(track, trackAlbumArt);
            _dispatcher.Publish(new AlbumArtUpdated(_streamContext));
        }
    }

    public async Task<AlbumArtImage?> ReadImageAsync(AlbumArtReference reference)
    {
        var dataImage = reference.GetDataImage();
        if (dataImage != null)
        {
            return dataImage;
        }

        dataImage = await _albumArtProvider.ReadImageAsync(reference);
        if (dataImage != null)
        {
            // The reference instance is changed in place, so copies held in the cache also return
            // the data without another provider call.
            reference.TryAddDataUrl(dataImage);
        }

        return dataImage;
    }

    private sealed partial class TrackAlbumArt
    {
        private int _currentIndex;
        private ImmutableList<AlbumArtReference> _albumArtList;

        public TrackAlbumArt() : this(ImmutableList<AlbumArtReference>.Empty) { }

        public TrackAlbumArt(IReadOnlyList<AlbumArtReference> albumArtList)
        {
            // ToImmutableList copies the list, so later changes to the caller's list do not reach
            // this entry.
            Update(albumArtList.ToImmutableList());
        }
    }
}
