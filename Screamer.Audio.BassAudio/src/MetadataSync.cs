/*
 * Turns native metadata changes into session updates for one stream. The constructor subscribes to
 * the session's sync trigger, so each metadata-changed notice runs HandleMetadataChanged. That
 * handler reads tag lists from the decoding stream, logs any that are not empty, builds a title
 * and a station website, and pushes them to the session. It then reads the general tags, plus the
 * Ogg tags for Ogg streams, and parses a track. It sends the track to the session and passes any
 * album-art URI found in the tags to the album-art feature. Dispose ends the subscription once,
 * and later calls return early.
 */
using ManagedBass;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Screamer.Core.Models;
using Screamer.Core.Services.AlbumArt;

internal sealed partial class MetadataSync: IDisposable
{
  private static readonly Regex MetadataSplitRegex = new(@"\x0D|\x00|\x0A");
  private static readonly Regex HeaderSplitRegex = new(@"\:|\x0D|\x00");

  /// <summary>
  /// Holds the metadata subscription, and disposing it stops any further tag reads.
  /// </summary>
  private readonly CompositeDisposable _disposable;
  private readonly StreamContext _streamContext;
  private readonly PlaybackSession _managedStream;
  private readonly ILogger _logger;

  /// <summary>
  /// Lets Dispose run once: a second call returns before touching the subscription again.
  /// </summary>
  private bool _isDisposed;

  public MetadataSync(
    IServiceProvider serviceProvider,
    StreamContext streamContext,
    PlaybackSession managedStream
  )
  {
    _streamContext = streamContext;
    _managedStream = managedStream;
    _logger = serviceProvider.GetRequiredService<ILogger<MetadataSync>>();

    // Tags are read each time the native stream reports changed metadata, not once at
    // construction.
    _disposable = new CompositeDisposable {
      managedStream.GetSyncTrigger().GetMetadataChanged()
        .SubscribeAsync(HandleMetadataChanged),
    };
  }

  /// <summary>
  /// These five log methods each write one tag list at Information level, and every caller invokes
  /// them only when that list is not empty.
  /// </summary>
  [LoggerMessage(0, LogLevel.Information, "Error: {Error}")]
  private static partial void LogBassHelpersTagReadWmaError(
    ILogger logger,
    IReadOnlyList<string> error,
    Exception? exception
  );

  [LoggerMessage(1, LogLevel.Information, "Error: {Error}")]
  private static partial void LogBassHelpersTagReadAllError(
    ILogger logger,
    IReadOnlyList<string> error,
    Exception? exception
  );

  [LoggerMessage(2, LogLevel.Information, "Error: {Error}")]
  private static partial void LogBassHelpersTagReadIcyError(
    ILogger logger,
    IReadOnlyList<string> error,
    Exception? exception
  );

  [LoggerMessage(3, LogLevel.Information, "Error: {Error}")]
  private static partial void LogBassHelpersTagReadOggError(
    ILogger logger,
    IReadOnlyList<string> error,
    Exception? exception
  );

  [LoggerMessage(4, LogLevel.Information, "Error: {Error}")]
  private static partial void LogBassHelpersTagReadMetaError(
    ILogger logger,
    IReadOnlyList<string> error,
    Exception? exception
  );

  public void Dispose()
  {
    if (_isDisposed == true)
    {
      return;
    }

    _disposable.Dispose();

    _isDisposed = true;
  }

  /// <summary>
  /// Reads tags from the native stream and pushes a trimmed title and the station website to the
  /// session, then reads the track.
  /// </summary>
  private async Task HandleMetadataChanged(
    StreamContext streamContext
  )
  {
    // Only the stream type is used here, and it decides whether the WMA tags are read.
    var (streamType, _, _, _, _) = StreamInfoReader.Read(_managedStream.GetDecodingStreamHandle());

    // Tags of the session's own metadata tag type come first in the title lookup below.
    var metadataTags = ReadTags(_managedStream.GetDecodingStreamHandle(), _managedStream.MetadataTagType);
    if (metadataTags.Length > 0)
    {
      LogBassHelpersTagReadMetaError(_logger, metadataTags, null);
    }

    var icyTags =
      ReadTags(_managedStream.GetDecodingStreamHandle(), TagType.ICY);
    if (icyTags.Length > 0)
    {
      LogBassHelpersTagReadIcyError(_logger, icyTags, null);
    }

    // WMA tags are read only for WMA streams; for other streams an empty array keeps the lookups
    // below uniform.
    var wmaTags = streamType == StreamType.WMA
      ? ReadTags(_managedStream.GetDecodingStreamHandle(), TagType.WMA)
      : [];
    if (wmaTags.Length > 0)
    {
      LogBassHelpersTagReadWmaError(_logger, wmaTags, null);
    }

    // The station name and website come only from the ICY tags and are trimmed; either may be
    // null.
    var icyTitle = FromTag(icyTags, "icy-name")?.Trim();
    var website = FromTag(icyTags, "icy-url")?.Trim();

    // The title comes from the first non-null value in this order: metadata tags, then ICY tags,
    // then WMA tags.
    var title =
      FromTag(metadataTags, "TITLE")
      ?? FromTag(icyTags, "TITLE")
      ?? FromTag(wmaTags, "TITLE");
    if (title is not null)
    {
      title = title.Trim();
    }
    var artist =
      FromTag(metadataTags, "ARTIST")
      ?? FromTag(icyTags, "ARTIST")
      ?? FromTag(wmaTags, "ARTIST");
    if (artist is not null)
    {
      artist = artist.Trim();
    }

    // The station name is prefixed only when both values exist and differ under an ordinal
    // comparison. For example, a station "Radio X" with the title "Song" gives "Radio X - Song",
    // while a title equal to the station name stays as it is.
    if (icyTitle is not null && title is not null && string.Equals(icyTitle, title, StringComparison.Ordinal) == false)
    {
      title = $"{icyTitle} - {title}";
    }

    // The title and website update is awaited before the track update starts.
    await _streamContext.Session.UpdateMetadata(
      title,
      website
    );

    await UpdateTrackAsync();
  }

  private async Task RefreshAsync()
  {
    await UpdateAsync();
  }

  private async Task UpdateStreamInfoAsync()
  {
    var (streamType, streamFormat, bitrate, sampleRate, _) =
      StreamInfoReader.Read(_managedStream.GetDecodingStreamHandle());
    // A bitrate of zero or less leaves the session's stream info unchanged.
    if (bitrate <= 0)
    {
      return;
    }

    await _streamContext.Session.UpdateStreamInfo(
      streamType,
      streamFormat,
      bitrate,
      sampleRate
    );
  }

  private async Task UpdateTrackAsync()
  {
    var (streamType, _, _, _, _) = StreamInfoReader.Read(_managedStream.GetDecodingStreamHandle());

    // The untyped read supplies the tags for both track parsing and the album-art lookup below.
    var tags = ReadTags(_managedStream.GetDecodingStreamHandle());
    if (tags.Length > 0)
    {
      LogBassHelpersTagReadAllError(_logger, tags, null);
    }

    // Ogg tags are read only for Ogg streams and act as the fallback when the general tags give no
    // track.
    var oggTags = streamType == StreamType.Ogg
      ? ReadTags(_managedStream.GetDecodingStreamHandle(), TagType.OGG)
      : [];
    if (oggTags.Length > 0)
    {
      LogBassHelpersTagReadOggError(_logger, oggTags, null);
    }

    var track = ParseTrack(tags) ?? ParseOggTrack(oggTags);

    // The session is updated even when no track could be parsed, so it receives null.
    await _streamContext.Session.UpdateTrack(track);

    // Album art is looked up only when a track exists, and only in the general tags, never in the
    // Ogg tags.
    if (track is not null)
    {
      var albumArtUri = FindAlbumArtUri(tags);
      if (albumArtUri is not null)
      {
        // When the context has no album-art feature, the reference is dropped without error.
        _streamContext.Features.GetFeature<IAlbumArtFeature>()?.InsertAlbumArt(
          track,
          new AlbumArtReference(albumArtUri, "StreamTags")
        );
      }
    }
  }
}
