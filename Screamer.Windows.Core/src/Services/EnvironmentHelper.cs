/*
 * Decides whether the app runs from a Squirrel install by looking for Update.exe in the folder one
 * level above the executable's directory.
 */
using System.Diagnostics;
using System.IO;

namespace Screamer.Windows.Core.Services;

public static class EnvironmentHelper
{
    public static string DeploymentType => IsSquirrelDeployed ? "Squirrel" : "Unknown";

    public static bool IsSquirrelDeployed
    {
        get
        {
            string? exePath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName);

            // There is no main module path to examine, so the app is treated as not deployed.
            if (exePath == null)
            {
                return false;
            }

            // A path that contains a bin or obj folder counts as not deployed, even if an
            // Update.exe sits above it.
            if (exePath.Contains("\\bin\\") || exePath.Contains("\\obj\\"))
            {
                return false;
            }

            return File.Exists(Path.Combine(exePath, "..", "Update.exe"));
        }
    }
}
