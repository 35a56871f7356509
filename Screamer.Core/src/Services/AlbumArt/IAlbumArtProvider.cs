/*
 * Lists the AlbumArtReference candidates for a Track and reads the image behind a reference, both
 * asynchronously.
 */
using Screamer.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Screamer.Core.Services.AlbumArt;

public interface IAlbumArtProvider
{
  Task<IReadOnlyList<AlbumArtReference>> GetAlbumArtAsync(Track track);

  Task<AlbumArtImage> ReadImageAsync(AlbumArtReference reference);
}
