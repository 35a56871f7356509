/*
 * Immutable album art: source Url, description, content type and raw image bytes.
 */
using System;

namespace Screamer.Core.ApplicationModels
{
    public record AlbumArtImage(
        Uri Url,
        string Description,
        string ContentType,
        ReadOnlyMemory<byte> Content);
}
