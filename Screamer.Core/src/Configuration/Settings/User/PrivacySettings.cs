/*
 * Holds the user's consent to automatic error reports; off by default.
 */
namespace Screamer.Core.Configuration.Settings.User;

public class PrivacySettings
{
	public bool AllowAutomaticErrorReports { get; set; }
}
