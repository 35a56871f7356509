/*
 * Holds a parsed version and a build date derived from it, and can pull the last version number
 * found in a multi-line releases text.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Screamer.Windows.Services
{
	public record ApplicationInfo
	{
		private static readonly Regex versionMatcher = new Regex("(\\d+\\.\\d+\\.\\d+(\\.\\d+)?)");

		public DateTime BuildDate { get; init; }

		public Version Version { get; init; }

		public ApplicationInfo(string version)
		{
			Version = new Version(version);

			DateTime buildDate;
			// When Minor is 0 or less, Build counts days and Revision counts two-second steps from
			// 2000-01-01, so 1.0.7000.1234 adds 7000 days and 2468 seconds; otherwise Minor and
			// Build take those roles.
			if (Version.Minor <= 0)
			{
				buildDate = new DateTime(2000, 1, 1);
				buildDate = buildDate.AddDays(Version.Build);
				buildDate = buildDate.AddSeconds(Version.Revision * 2);
			}
			else
			{
				buildDate = new DateTime(2000, 1, 1);
				buildDate = buildDate.AddDays(Version.Minor);
				buildDate = buildDate.AddSeconds(Version.Build * 2);
			}

			BuildDate = buildDate;
		}

		public static ApplicationInfo FromSquirrelReleases(string releases)
		{
			var lines = releases.Split('\n');
			// Lines are scanned from the last one up, so the last matching line wins; if no line
			// matches, the result is null.
			foreach (var line in lines.Reverse())
			{
				var match = versionMatcher.Match(line);
				if (match.Success)
				{
					return new ApplicationInfo(match.Groups[1].Value);
				}
			}
			return null;
		}
	}
}
