/*
 * Works out how a stream URL should be played. Non-HTTP URLs come back unchanged with an empty
 * content type. HTTP URLs are requested, then sorted in this order: as direct audio by
 * Icecast/ICY-style headers or an audio media type, as a playlist by running each parser over the
 * body text, or by a content type pulled from the body. Each call first publishes its context and
 * URL on WhenResolvingEndpoint. ICY servers whose replies the HTTP stack rejects are recognised by
 * exception message and treated as audio; other failures surface as ConnectionFailedException
 * carrying the context.
 */
using CommunityToolkit.Diagnostics;
using Microsoft.Extensions.Logging;
using Screamer.Core.Models;
using Screamer.Core.Services.Playlists;
using Screamer.Core.Services.Playlists.Parsers;
using Screamer.Core.Services.Streaming.Exceptions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Screamer.Core.Services.Endpoints
{
    public sealed partial class EndpointResolver : IEndpointResolver
    {
        /// <summary>
        /// Buffer size handed to the ReadAsStringAsync call that reads the body when the headers
        /// did not identify audio.
        /// </summary>
        private const int ReadBufferSize = 32768;

        /// <summary>
        /// Invoked once per HTTP resolve to obtain the client for that request.
        /// </summary>
        private readonly GetDefaultHttpClient getHttpClient;
        private readonly ILogger<EndpointResolver> logger;
        /// <summary>
        /// Parsers are tried in list order and the first whose Parse reports success wins, so order
        /// sets priority and the regex parser only gets content the format-specific ones rejected.
        /// </summary>
        private readonly List<IPlaylistParser> playlistParsers = new List<IPlaylistParser>
        {
            new PlsPlaylistParser(),
            new ExtM3UPlaylistParser(),
            new AsxPlaylistParser(),
            new RegexPlaylistParser()
        };

        /// <summary>
        /// Backs WhenResolvingEndpoint and is disposed in Dispose.
        /// </summary>
        private readonly Subject<(StreamContext context, Uri url)> whenResolvingEndpoint = new Subject<(StreamContext context, Uri url)>();
        private bool disposed;

        public EndpointResolver(GetDefaultHttpClient getHttpClient, ILogger<EndpointResolver> logger)
        {
            this.getHttpClient = getHttpClient;
            this.logger = logger;
            // Wrapped with AsObservable so subscribers cannot push values into or complete the
            // subject.
            this.WhenResolvingEndpoint = whenResolvingEndpoint.AsObservable();
        }

        /// <summary>
        /// Raised at the start of every ResolveAsync, after the argument guards and before the
        /// scheme check, so non-HTTP URLs are reported too.
        /// </summary>
        public IObservable<(StreamContext Context, Uri OriginalUrl)> WhenResolvingEndpoint { get; }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            whenResolvingEndpoint.Dispose();
            disposed = true;
        }

        /// <summary>
        /// Returns the original URL with a content type, which may be empty, plus the parsed
        /// sources when the body is a playlist; a non-success status or any unexpected error
        /// becomes ConnectionFailedException.
        /// </summary>
        public async Task<ResolvedEndpoint> ResolveAsync(StreamContext context, Uri url, CancellationToken cancellationToken)
        {
            // Guard arguments.
            Guard.IsNotNull(context, nameof(context));
            Guard.IsNotNull(url, nameof(url));

            // Subject.OnNext calls observers synchronously, so a subscriber that throws ends the
            // resolve before any request is made.
            whenResolvingEndpoint.OnNext((context, url));

            if (!IsHttp(url))
            {
                LogNotHttpScheme(url);
                return new ResolvedEndpoint(url, string.Empty);
            }

            try
            {
                LogRequestUrl(url);

                // ResponseHeadersRead lets the headers be checked before the body is read, which
                // matters for endless audio streams; the using disposes the response on every
                // return path.
                using var response = await getHttpClient().GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
                                                           .ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    LogRequestFailed(url, (int)response.StatusCode);
                    // The dedicated catch below rethrows this unchanged, so the generic handler
                    // does not log and wrap it a second time.
                    throw new ConnectionFailedException().WithContext(context);
                }

                // A missing Content-Type header gives an empty string, so IsAudio and
                // ResolvedEndpoint never see null.
                var contentType = response.Content.Headers.ContentType?.MediaType ?? string.Empty;
                var headers = ToHeaders(response);

                LogHeadersReceived(headers);

                // Check for the headers we normally associate with an audio stream.
                if (HasAudioMediaHeaders(headers)
                    || IsAudio(contentType))
                {
                    LogResolvedAudioEndpointWithContentType(contentType);
                    return new ResolvedEndpoint(url, contentType);
                }

                // Headers were no good, so check the content of the response to determine type.

                var content = await response.Content.ReadAsStringAsync(ReadBufferSize, cancellationToken)
                                                    .ConfigureAwait(false);

                // Only text that passes IsValidString is offered to the parsers; binary or HTML
                // bodies skip them but still reach TryExtractContentType.
                if (IsValidString(content))
                {
                    foreach (var parser in playlistParsers)
                    {
                        var (success, sources) = parser.Parse(content);

                        if (success)
                        {
                            LogResolvedPlaylistWithContentType(contentType, sources);
                            return new ResolvedEndpoint(url, contentType, sources);
                        }
                    }
                }

                // Fallback on the body text, e.g. a URL match ending in ".aac" yields audio/aac.
                if (TryExtractContentType(content, out var extractedContentType))
                {
                    LogResolvedAudioEndpointByExtractingContentTypeFromContent(extractedContentType);

                    return new ResolvedEndpoint(url, extractedContentType);
                }

                LogUnknownEndpointTypeTryingAsAudio(contentType);

                // Last resort returns the header content type, possibly empty, so the caller still
                // attempts playback.
                return new ResolvedEndpoint(url, contentType);
            }
            // Want to support ICY-URL's which ultimately are 
            // not compliant with HTTP spec response format.
            catch (HttpRequestException ex) when (ex.Message.Contains("Invalid Response: 200 OK"))
            {
                LogResolvedIcyEndpointReceivedIcy200OkResponse();

                return new ResolvedEndpoint(url, string.Empty);
            }
            catch (HttpRequestException ex) when (ex.InnerException?.Message.Contains("Invalid Protocol") ?? false)
            {
                LogResolvedIcyEndpointReceivedInvalidProtocol();

                return new ResolvedEndpoint(url, string.Empty);
            }
            catch (ConnectionFailedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogErrorWhenResolvingUrl(ex, url);
                throw new ConnectionFailedException().WithContext(context);
            }
        }
        /// <summary>
        /// Merges response and content headers into a lookup where each name maps to all its
        /// values, e.g. a header with values a and b gives two entries under one key; OrderBy makes
        /// the groups appear sorted by name, as in the debug log.
        /// </summary>
        private static ILookup<string, string> ToHeaders(HttpResponseMessage response)
        {
            return response.Headers
                    .Concat(response.Content.Headers)
                    .OrderBy(kvp => kvp.Key)
                    .SelectMany(kvp => kvp.Value.Select(val => (key: kvp.Key, val)))
                    .ToLookup(kvp => kvp.key, kvp => kvp.val);
        }
        private static bool HasAudioMediaHeaders(ILookup<string, string> headers)
        {
            // iceXX and icy-vers are common headers for Icecast,
            // and are likely to be standard for alot of stream types.
            return headers.Any(h => h.Key == "icy-name"
                || h.Key == "icy-url"
                || h.Key.StartsWith("ice", StringComparison.InvariantCulture)
                || h.Key.StartsWith("icy-", StringComparison.InvariantCulture));
        }
        /// <summary>
        /// The caller passes MediaType, which carries no parameters, so an exact match works after
        /// trimming and lower-casing: " Audio/MPEG " matches, "audio/x-mpegurl" does not.
        /// </summary>
        private static bool IsAudio(String contentType)
        {
            switch (contentType.Trim().ToLower(CultureInfo.InvariantCulture))
            {
                case "audio/mpeg": return true;
                case "audio/aac": return true;
                case "audio/aacp": return true;
                case "audio/ogg": return true;

                default: return false;
            }
        }
        private static bool IsHttp(Uri url)
        {
            return string.Equals(url.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)
                || string.Equals(url.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Accepts text that starts with an http, https or MMS URL outright; otherwise rejects
        /// empty or whitespace text, text containing a NUL or U+00FE character, and text mentioning
        /// HTML, HEAD or BODY in any case.
        /// </summary>
        private static bool IsValidString(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return false;
            }

            // Check if plain text url
            if (s.StartsWith("http://", StringComparison.InvariantCulture) ||
                s.StartsWith("https://", StringComparison.InvariantCulture) ||
                s.ToUpperInvariant().StartsWith("MMS://", StringComparison.InvariantCulture))
            {
                return true;
            }
            else
            {
                if (s.IndexOfAny(new[] { '\0', '\u00FE' }) != -1)
                {
                    return false;
                }
                else
                {
                    // Check if HTML tags in response, if so, bail out, since it might be that it's a site that is down but return HTML telling that.
                    var upperText = s.ToUpperInvariant();
                    // Any occurrence counts, not only tags, so text containing a word such as
                    // "Headline" is rejected as well.
                    if (upperText.Contains("HTML") || upperText.Contains("HEAD") || upperText.Contains("BODY"))
                    {
                        return false;
                    }

                    return true;
                }
            }
        }
        /// <summary>
        /// Tries the content-type regex first and takes its first group as the type; failing that,
        /// a URL regex match counts only when its first group is exactly ".aac", which is
        /// case-sensitive, so ".AAC" is not recognised.
        /// </summary>
        public static bool TryExtractContentType(string content, out string contentType)
        {
            // Use RegEx to extract content type.
            var match = RegexPlaylistParser.ContentTypeRegex.Match(content);

            if (match.Success)
            {
                contentType = match.Groups[1].Value;

                return true;
            }

            match = RegexWithURL.UrlRegex.Match(content);

            if (match.Success)
            {
                // Detect aac
                if (match.Groups[1].Value == ".aac")
                {
                    contentType = "audio/aac";

                    return true;
                }
            }

            // The out value is always assigned, and an empty string means no type was found.
            contentType = string.Empty;
            return false;
        }

        #region Logging
        /// <summary>
        /// The logging source generator implements these partial methods; event IDs 0 to 10 are
        /// unique within the class.
        /// </summary>
        [LoggerMessage(
            EventId = 0,
            Level = LogLevel.Information,
            Message = "Endpoint is not HTTP {url}")]
        private partial void LogNotHttpScheme(Uri url);

        [LoggerMessage(
            EventId = 1,
            Level = LogLevel.Information,
            Message = "Requesting URL {url}")]
        private partial void LogRequestUrl(Uri url);

        [LoggerMessage(
            EventId = 2,
            Level = LogLevel.Information,
            Message = "Request for {url} failed with status code {statusCode}")]
        private partial void LogRequestFailed(Uri url, int statusCode);

        [LoggerMessage(
            EventId = 3,
            Level = LogLevel.Debug,
            Message = "Received headers {headers}")]
        private partial void LogHeadersReceived(ILookup<string, string> headers);

        [LoggerMessage(
            EventId = 4,
            Level = LogLevel.Information,
            Message = "Resolved audio endpoint with content type {contentType}")]
        private partial void LogResolvedAudioEndpointWithContentType(string contentType);

        [LoggerMessage(
            EventId = 5,
            Level = LogLevel.Information,
            Message = "Resolved ICY endpoint, received ICY 200 OK response")]
        private partial void LogResolvedIcyEndpointReceivedIcy200OkResponse();

        [LoggerMessage(
            EventId = 6,
            Level = LogLevel.Information,
            Message = "Resolved possible ICY endpoint, received invalid protocol")]
        private partial void LogResolvedIcyEndpointReceivedInvalidProtocol();

        [LoggerMessage(
            EventId = 7,
            Level = LogLevel.Information,
            Message = "Resolved audio endpoint by extracting content type {contentType} from content")]
        private partial void LogResolvedAudioEndpointByExtractingContentTypeFromContent(string contentType);

        [LoggerMessage(
            EventId = 8,
            Level = LogLevel.Information,
            Message = "Resolved playlist with content type {contentType} {sources}")]
        private partial void LogResolvedPlaylistWithContentType(string contentType, IReadOnlyList<Uri> sources);

        [LoggerMessage(
            EventId = 9,
            Level = LogLevel.Information,
            Message = "Unknown endpoint type {contentType}, trying as audio")]
        private partial void LogUnknownEndpointTypeTryingAsAudio(string contentType);

        /// <summary>
        /// An Exception parameter is attached to the log entry as its exception rather than
        /// formatted into the message.
        /// </summary>
        [LoggerMessage(
            EventId = 10,
            Level = LogLevel.Information,
            Message = "Error when resolving URL {url}")]
        private partial void LogErrorWhenResolvingUrl(Exception exception, Uri url);
        #endregion
    }
}
