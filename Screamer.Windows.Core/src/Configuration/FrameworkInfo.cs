/*
 * Reports the installed .NET Framework 4.x version by reading the Release value from the registry
 * and mapping it to a version name. All three statics are computed once, when the type is first
 * used: Version parses a major.minor string, while VersionString keeps the longer display form.
 * GetDisplayVersion holds the mapping on its own and takes the release number as input.
 */
using Microsoft.Win32;
using System.Runtime.Versioning;

namespace Screamer.Windows.Core.Configuration;

public static class FrameworkInfo
{
	private static readonly string _type = ".NET Framework";

	/// <summary>
	/// If the registry read fails the version string is "Unknown" and this falls back to
	/// version 0.0.
	/// </summary>
	private static readonly Version _version = Version.TryParse(GetVersionString(true), out var parsed) ? parsed : new Version();

	private static readonly string _versionString = GetVersionString(false);

	public static string Type { get => _type; }

	public static Version Version { get => _version; }

	public static string VersionString { get => _versionString; }

	private static string GetVersionString(bool majorMinorOnly)
	{
		try
		{
			// A missing key or value gives null, which the mapping turns into "Unknown"; a value
			// that is not an int makes the cast throw, and the catch below returns "Unknown" too.
			return GetDisplayVersion((int?) Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", null), majorMinorOnly);
		}
		catch (Exception)
		{
			return "Unknown";
		}
	}

	internal static string GetDisplayVersion(int? releaseKey, bool majorMinorOnly)
	{
		// Thresholds are tested from highest to lowest, so the first match wins: for example
		// 461900 fails both 528040 tests, matches 461808 and gives "4.7.2". A null key fails every
		// lifted comparison and ends at the final "Unknown".
		if (releaseKey > 528040)
		{
			// The short form is plain "4.8" so that the Version field can still parse it.
			return majorMinorOnly ? "4.8" : "4.8 or later";
		}
		else if (releaseKey >= 528040)
		{
			return "4.8";
		}
		else if (releaseKey >= 461808)
		{
			return "4.7.2";
		}
		else if (releaseKey >= 461308)
		{
			return "4.7.1";
		}
		else if (releaseKey >= 460798)
		{
			return "4.7";
		}
		else if (releaseKey >= 394802)
		{
			return "4.6.2";
		}
		else if (releaseKey >= 394254)
		{
			return "4.6.1";
		}
		else if (releaseKey >= 393295)
		{
			return "4.6";
		}
		else if (releaseKey >= 379893)
		{
			return "4.5.2";
		}
		else if (releaseKey >= 378675)
		{
			return "4.5.1";
		}

		return "Unknown";
	}
}
