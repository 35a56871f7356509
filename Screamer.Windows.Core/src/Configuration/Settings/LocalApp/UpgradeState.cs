/*
 * Records the time of the last upgrade check; a null time never counts as recent, because the
 * lifted comparison is false.
 */
namespace Screamer.Windows.Core.Configuration.Settings.LocalApp;

public class UpgradeState
{
	public DateTime? LastUpgradeCheck { get; set; }

	public bool UpgradeWasCheckedRecently()
	{
		return LastUpgradeCheck > DateTime.UtcNow.AddHours(-24);
	}
}
