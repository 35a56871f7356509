/*
 * Parses playlist text into a success flag and a read-only list of URLs.
 */
using System;
using System.Collections.Generic;

namespace Screamer.Core.Services.Playlists
{
  public interface IPlaylistParser
  {
    (bool Success, IReadOnlyList<Uri> Urls) Parse(string playlist);
  }
}
