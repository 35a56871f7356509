namespace Screamer.Core.Services.AlbumArt;

public partial class AlbumArtFeature
{
    /// <summary>
    /// The album art found for one track, and which of them is shown.
    /// </summary>
    private sealed partial class TrackAlbumArt
    {
        /// <summary>
        /// Null when the track has no album art.
        /// </summary>
        public AlbumArtReference? CurrentAlbumArt => _albumArtList.Count > 0 ? _albumArtList[_currentIndex] : null;

        /// <summary>
        /// Shows the next album art, after the last one the first again; false when there is no other one.
        /// </summary>
        public bool Next()
        {
            if (_albumArtList.Count < 2)
            {
                return false;
            }

            _currentIndex = (_currentIndex + 1) % _albumArtList.Count;
            return true;
        }

        /// <summary>
        /// Puts the album art first and shows it; false when one with the same address is already there.
        /// </summary>
        public bool Insert(AlbumArtReference reference)
        {
            if (_albumArtList.Any(current => current.Url == reference.Url))
            {
                return false;
            }

            Update(_albumArtList.Insert(0, reference));
            return true;
        }

        private void Update(ImmutableList<AlbumArtReference> albumArtList)
        {
            _albumArtList = albumArtList;
            _currentIndex = 0;
        }
    }
}
