/*
 * Stores the time of the last upgrade check and tells whether it was within the past 24 hours.
 */
using System;
using Screamer.Core.Configuration.Settings;

namespace Screamer.Core.Ui.Configuration.Settings.LocalApp;

public class UpgradeState
{
    public DateTime? LastUpgradeCheck { get; set; }

    public bool UpgradeWasCheckedRecently()
    {
        // A null LastUpgradeCheck compares false, so a check that never happened never counts as
        // recent.
        return LastUpgradeCheck > DateTime.UtcNow.AddHours(-24);
    }
}
