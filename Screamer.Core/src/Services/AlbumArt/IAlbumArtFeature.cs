/*
 * Album art per Track: get the current reference asynchronously, cycle to another with a boolean
 * result, insert a reference, read its image, and expose LastAlbumArt.
 */
using Screamer.Core.Models;
using System.Threading.Tasks;

namespace Screamer.Core.Services.AlbumArt;

public interface IAlbumArtFeature
{
  AlbumArtReference LastAlbumArt { get; }

  bool CycleAlbumArt(Track track);

  Task<AlbumArtReference> GetCurrentAlbumArt(Track track);

  void InsertAlbumArt(Track track, AlbumArtReference reference);

  Task<AlbumArtImage> ReadImageAsync(AlbumArtReference reference);
}
