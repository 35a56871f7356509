using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ManagedBass;
using Screamer.Core.Models;

internal sealed partial class MetadataSync
{
  private static readonly string[] ImageExtensions = [".jpg", ".jpeg", ".png", ".gif", ".webp"];

  /// <summary>
  /// Reads the format, bitrate and sample rate of the new stream.
  /// </summary>
  public Task ReadInitialAsync() => UpdateStreamInfoAsync();

  /// <summary>
  /// Reads the station details and the track from the tags of the new stream.
  /// </summary>
  public Task ReadTagsAsync() => HandleMetadataChanged(_streamContext);

  /// <summary>
  /// Announces the session and its track as they are now.
  /// </summary>
  public Task PublishAsync() => _streamContext.Session.NotifyChanged();

  private async Task UpdateAsync()
  {
    await UpdateStreamInfoAsync();
    await UpdateTrackAsync();
  }

  /// <summary>
  /// The tags of one kind, one entry a line; empty when the stream has none.
  /// </summary>
  private static string[] ReadTags(int handle, TagType type)
  {
    var pointer = Bass.ChannelGetTags(handle, type);
    if (pointer == IntPtr.Zero)
    {
      return [];
    }

    var entries = type switch
    {
      TagType.META => [Marshal.PtrToStringAnsi(pointer) ?? string.Empty],
      TagType.OGG or TagType.WMA => Extensions.ExtractMultiStringUtf8(pointer),
      _ => Extensions.ExtractMultiStringAnsi(pointer),
    };

    return entries
      .SelectMany(entry => MetadataSplitRegex.Split(entry))
      .Where(entry => !string.IsNullOrWhiteSpace(entry))
      .ToArray();
  }

  /// <summary>
  /// The in-stream metadata and the HTTP and ICY headers together.
  /// </summary>
  private static string[] ReadTags(int handle) =>
    ReadTags(handle, TagType.META)
      .Concat(ReadTags(handle, TagType.HTTP))
      .Concat(ReadTags(handle, TagType.ICY))
      .ToArray();

  /// <summary>
  /// The value of the first entry named key, in the forms "key: value" and "key=value", whatever
  /// the case of the name.
  /// </summary>
  private static string? FromTag(string[] list, string key)
  {
    foreach (var entry in list)
    {
      var parts = HeaderSplitRegex.Split(entry, 2);
      if (parts.Length < 2 || parts[0].Contains("="))
      {
        parts = entry.Split(new[] { '=' }, 2);
      }

      if (parts.Length == 2 && string.Equals(parts[0].Trim(), key, StringComparison.OrdinalIgnoreCase))
      {
        return parts[1];
      }
    }

    return null;
  }

  /// <summary>
  /// The value of a field of in-stream metadata, such as StreamTitle='Artist - Song';
  /// </summary>
  private static string? FromMetadata(string[] list, string field)
  {
    var start = field + "='";
    foreach (var entry in list)
    {
      var index = entry.IndexOf(start, StringComparison.OrdinalIgnoreCase);
      if (index < 0)
      {
        continue;
      }

      var value = entry.Substring(index + start.Length);
      var end = value.IndexOf("';", StringComparison.Ordinal);
      return end < 0 ? value.TrimEnd('\'') : value.Substring(0, end);
    }

    return null;
  }

  private static Track? ParseTrack(string[] tags)
  {
    var title = FromMetadata(tags, "StreamTitle");
    return string.IsNullOrWhiteSpace(title) ? null : new Track(title!);
  }

  private static Track? ParseOggTrack(string[] tags)
  {
    var artist = FromTag(tags, "ARTIST")?.Trim();
    var title = FromTag(tags, "TITLE")?.Trim();
    return artist is null && title is null ? null : new Track(artist ?? string.Empty, title ?? string.Empty);
  }

  /// <summary>
  /// A picture the station names in its metadata, as StreamUrl.
  /// </summary>
  private static Uri? FindAlbumArtUri(string[] tags)
  {
    var url = FromMetadata(tags, "StreamUrl");
    return Uri.TryCreate(url, UriKind.Absolute, out var uri)
           && ImageExtensions.Any(extension => uri.AbsolutePath.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
      ? uri
      : null;
  }
}
