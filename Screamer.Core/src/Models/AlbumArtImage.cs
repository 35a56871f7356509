using System;

namespace Screamer.Core.Models;

/// <summary>
/// Represents details of an album art image.
/// </summary>
public record AlbumArtImage(Uri Url, string Description, string ContentType, ReadOnlyMemory<byte> Content);
