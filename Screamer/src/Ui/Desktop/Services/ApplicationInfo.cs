/*
 * Turns a version string into a Version plus a build timestamp derived from its numbers.
 * FromSquirrelReleases picks the last version-like entry in a Squirrel releases listing and builds
 * one from it.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Screamer.Ui.Desktop.Services;

public record ApplicationInfo
{
    private static readonly Regex versionMatcher = new(@"(\d+\.\d+\.\d+(\.\d+)?)");

    public ApplicationInfo(string version)
    {
        Version = new Version(version);

        DateTime buildDay;

        // When minor is nonzero, minor counts days after the base day and build counts two-second
        // steps. For example, 1.5.100 gives the base day plus 5 days plus 200 seconds. Otherwise
        // build and revision take those two roles.
        if (Version.Minor > 0)
        {
            buildDay = new DateTime(2000, 1, 1);
            buildDay = buildDay.AddDays(Version.Minor);
            BuildDate = buildDay.AddSeconds(Version.Build * 2);
        }
        else
        {
            buildDay = new DateTime(2000, 1, 1);
            buildDay = buildDay.AddDays(Version.Build);
            BuildDate = buildDay.AddSeconds(Version.Revision * 2);
        }
    }

    public DateTime BuildDate { get; init; }
    public Version Version { get; init; }

    public static ApplicationInfo? FromSquirrelReleases(string releases)
    {
        string[] entries = releases.Split('\n');
        // Lines are scanned from last to first, so the final matching line wins. Returns null when
        // no line holds a dotted three- or four-part version.
        foreach (string entry in entries.Reverse())
        {
            var match = versionMatcher.Match(entry);

            if (match.Success)
            {
                return new ApplicationInfo(match.Groups[1].Value);
            }
        }

        return null;
    }
}
