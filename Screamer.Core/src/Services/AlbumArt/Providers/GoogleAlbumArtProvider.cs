/*
 * Finds album art for a track by fetching an image-search results page for its artist and title
 * and scraping img tags from the HTML. GetAlbumArtAsync returns up to five references, and
 * ReadImageAsync downloads one of them, keeping it only if it has an image content type. Results
 * go into two in-memory caches, one for references per track and one for images per URL. HTTP
 * request failures are never cached, so later calls retry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Microsoft.Extensions.Configuration;
using Screamer.Core.Configuration;
using Screamer.Core.Services.Cache;
using Screamer.Core.Models;

namespace Screamer.Core.Services.AlbumArt.Providers
{
    public sealed class GoogleAlbumArtProvider : IAlbumArtProvider
    {
        private const string SearchAddress = "https://www.google.com/search?tbm=isch&q=";

        private readonly string _searchAddress;

        public GoogleAlbumArtProvider(GetDefaultHttpClient getHttpClient, IConfiguration configuration)
        {
            _getHttpClient = getHttpClient;
            // A configured address replaces the default. The escaped query is appended to it
            // directly, so the address must end where a query value starts, as the default does
            // with "q=".
            _searchAddress = configuration.GetValue(ScreamerVersionConfiguration.AlbumArtSearchAddressKey, SearchAddress)!;
        }

        /// <summary>
        /// Matches an img tag only when its class, src and alt attributes appear in that order;
        /// because . excludes newlines, a tag split across lines does not match.
        /// </summary>
        static readonly Regex imageTagRegex
            = new Regex("<img.+?class=\"(?<class>.*?)\".+?src=\"(?<src>.*?)\".*?alt=\"(?<alt>.*?)\".*?>");

        public async Task<IReadOnlyList<AlbumArtReference>> GetAlbumArtAsync(Track track)
        {
            // A cached empty list also counts as a hit, so a track with no matches skips the
            // network while it stays cached.
            if (_referenceCache.Get(track) is { } cached)
                return cached;

            if (!track.HasTitle())
                return Array.Empty<AlbumArtReference>();

            var query = "\"" + track.Artist + "\"" + " " + "\"" + track.Title;

            // EscapeDataString turns the quotes into %22 and the spaces into %20, so the whole
            // query stays one parameter value.
            var uri = new Uri(_searchAddress + Uri.EscapeDataString(query) + "&start=2");

            try
            {
                var html = await _getHttpClient().GetStringAsync(uri).ConfigureAwait(false);

                // A page with no img tag caches an empty list, unlike a failed request.
                if (!ImageTagRegex().IsMatch(html))
                {
                    IReadOnlyList<AlbumArtReference> empty = Array.Empty<AlbumArtReference>();
                    _referenceCache.Put(track, empty);
                    return empty;
                }

                IReadOnlyList<AlbumArtReference> references = ImageTagRegex()
                    .Matches(html)
                    .Cast<Match>()
                    .Where(m => m.Groups["src"].Value.Length != 0 && Uri.TryCreate(uri, m.Groups["src"].Value, out _))
                    .Select(m => new AlbumArtReference(
                        new Uri(uri, m.Groups["src"].Value),
                        m.Groups["alt"].Value))
                    .Take(5)
                    .ToList();

                _referenceCache.Put(track, references);
                return references;
            }
            catch (HttpRequestException)
            {
                // This result is not cached, so the next call for the track sends the request
                // again.
                return Array.Empty<AlbumArtReference>();
            }
        }

        public async Task<AlbumArtImage?> ReadImageAsync(AlbumArtReference reference)
        {
            if (_imageCache.Get(reference.Url) is { } cached)
                return cached;

            try
            {
                var response = await _getHttpClient().GetAsync(reference.Url).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                    return null;

                var mediaType = response.Content.Headers.ContentType?.ToString();
                // A missing Content-Type header is rejected too, since null != true. The full
                // header text, including any parameters, becomes the stored media type.
                if (mediaType?.StartsWith("image/", StringComparison.OrdinalIgnoreCase) != true)
                    return null;

                var data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);

                var image = new AlbumArtImage(reference.Url, reference.Description, mediaType, new ReadOnlyMemory<byte>(data));
                _imageCache.Put(reference.Url, image);
                return image;
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }

        private readonly GetDefaultHttpClient _getHttpClient;
        private readonly LimitedSizeCache<Uri, AlbumArtImage> _imageCache = new LimitedSizeCache<Uri, AlbumArtImage>(50);
        private readonly LimitedSizeCache<Track, IReadOnlyList<AlbumArtReference>> _referenceCache = new LimitedSizeCache<Track, IReadOnlyList<AlbumArtReference>>(20);

        private static Regex ImageTagRegex()
        {
            return imageTagRegex;
        }
    }
}
