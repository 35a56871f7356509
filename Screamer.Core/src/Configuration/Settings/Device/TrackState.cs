/*
 * Saves a track's artist and title and compares them with a track. A null track gives empty state
 * and never counts as equal.
 */
using Screamer.Core.Models;

namespace Screamer.Core.Configuration.Settings.Device
{
    public record TrackState
    {
        public TrackState() { }

        public TrackState(Track? track)
        {
            if (track is null)
                return;
            Artist = track.Artist;
            Title = track.Title;
        }

        public string? Artist { get; set; }

        public string? Title { get; set; }

        public bool Equals(Track track)
        {
            return track is { } && Artist == track.Artist && Title == track.Title;
        }
    }
}
