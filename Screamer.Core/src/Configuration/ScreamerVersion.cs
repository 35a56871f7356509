using System.Globalization;

namespace Screamer.Core.Configuration;

/// <summary>Set of static members related to Screamer version.</summary>
public static class ScreamerVersion
{
    /// <summary>Name of the build channel.</summary>
    public const string BuildChannel = "Release";

    /// <summary>Long name of the application.</summary>
    public const string Name = "Screamer Radio";

    /// <summary>Name of the package.</summary>
    public const string PackageName = "Screamer";

    /// <summary>Short name of the application.</summary>
    public const string ShortName = "ScreamerRadio";

    /// <summary>Slogan of the application.</summary>
    public const string Slogan = "Easy listening";

    /// <summary>URL of the log service.</summary>
    public static readonly Uri FenvaniaLogServiceUrl = new Uri("https://logs.example:7851/");

    /// <summary>URL of the web site.</summary>
    public static readonly Uri WebAddress = new Uri("https://radio.example");

    /// <summary>Version of the Screamer.</summary>
    public static readonly Version Version = typeof(ScreamerVersion).Assembly.GetName().Version ?? new Version();

    /// <summary>URL of the API.</summary>
    public static readonly Uri ApiAddress = new Uri("https://radio.example");

    /// <summary>URL of release notes.</summary>
    public static readonly Uri ReleaseNotesAddress = new Uri("https://notes.example/wiki/Release-notes");

    /// <summary>User agent string.</summary>
    public static string UserAgent => string.Format(
        "{0}.{1}{2} {3}/{4}",
        Environment.OSVersion.Version.Major,
        Environment.OSVersion.Version.Minor,
        Environment.Is64BitOperatingSystem ? " 64-bit" : string.Empty,
        PackageName,
        Version);

    /// <summary>User agent string used for streaming.</summary>
    public static string StreamingUserAgent => string.Format(
        "{0}/{1} ({2}.{3}{4})",
        PackageName,
        Version,
        Environment.OSVersion.Version.Major,
        Environment.OSVersion.Version.Minor,
        Environment.Is64BitOperatingSystem ? " 64-bit" : string.Empty);

    /// <summary>Build date.</summary>
    public static DateTime BuildDate
    {
        // Computed on every read from Version alone, so the value stays the same for the whole
        // process.
        get {
            // Version.Minor counts days from 2000-01-01 and Version.Build counts two-second steps
            // from midnight; for example, Minor 100 and Build 3600 give 2000-04-10 02:00:00.
            var result = new DateTime(2000, 1, 1);
            result = result.AddDays(Version.Minor);
            // A version with no build component has Build -1, which moves the date two seconds
            // back; the 0.0 fallback therefore gives 1999-12-31 23:59:58.
            result = result.AddSeconds(Version.Build * 2);
            return result;
        }
    }

    /// <summary>Returns version string to be displayed - formatted <see cref="BuildDate" />.</summary>
    public static string VersionString => BuildDate.ToString("yyyy.MM.dd", CultureInfo.InvariantCulture);

    /// <summary>Returns full version string that could be displayed in a single line.</summary>
    public static string FullVersionString => $"(built {BuildDate.ToString("yyyy-MM-dd HH:mm:ss zzz", CultureInfo.InvariantCulture)})";
}
