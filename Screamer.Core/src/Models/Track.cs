/*
 * Holds a track's artist and title, which come from one combined string split at a middle-dot
 * separator, from two separate strings, or from stored state. DisplayTitle joins them back with
 * the same separator. Empty strings stand in for missing parts in the combined-string and
 * two-string constructors.
 */
using System.Text.RegularExpressions;
using Screamer.Core.Configuration.Settings.Device;

namespace Screamer.Core.Models;

public record Track
{
    private static readonly Regex TitleSplitterRegex = new(@"\A(.+?)\s*·\s*(.*)\z");

    private readonly string _artist;
    private readonly string _title;

    public Track() { }

    public Track(string title)
    {
        // The lazy first group takes the text before the first separator, so "A · B · C" gives
        // artist "A" and title "B · C"; without the Singleline option, text containing a line
        // break will not match.
        var titleMatch = TitleSplitter().Match(title);
        if (titleMatch.Success)
        {
            _artist = titleMatch.Groups[1].Value.Trim();
            _title = titleMatch.Groups[2].Value.Trim();
        }
        else
        {
            _artist = string.Empty;
            // With no separator, the whole trimmed text becomes the title and the artist stays
            // empty.
            _title = title?.Trim() ?? string.Empty;
        }
    }

    public Track(string artist, string title) : this()
    {
        _artist = artist ?? string.Empty;
        _title = title ?? string.Empty;
    }

    public Track(TrackState? storedState) : this()
    {
        if (storedState == null)
        {
            return;
        }

        _artist = storedState.Artist;
        _title = storedState.Title;
    }

    /// <summary>
    /// Records use this copy constructor for with-expressions.
    /// </summary>
    protected Track(Track original)
    {
        _artist = original._artist;
        _title = original._title;
    }

    public string Artist => _artist;
    public string Title => _title;

    public string DisplayTitle
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(Artist) && !string.IsNullOrWhiteSpace(Title))
            {
                return Artist + " · " + Title;
            }
            if (!string.IsNullOrWhiteSpace(Title))
            {
                return Title;
            }
            // The placeholder appears only when both artist and title are blank or whitespace.
            return !string.IsNullOrWhiteSpace(Artist) ? Artist : ">> NO TRACK <<";
        }
    }

    /// <summary>
    /// IsNullOrEmpty is used here, unlike DisplayTitle, so a whitespace-only artist still counts as
    /// a title.
    /// </summary>
    public bool HasTitle() => !string.IsNullOrEmpty(Artist) || !string.IsNullOrEmpty(Title);

    public bool HasFullTitle() => !string.IsNullOrEmpty(Artist) && !string.IsNullOrEmpty(Title);

    private static Regex TitleSplitter() => TitleSplitterRegex;
}
