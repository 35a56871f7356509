/*
 * Decides from the running executable's location whether the app runs from an installed
 * deployment, and turns that answer into a label.
 */
using System;
using System.Diagnostics;
using System.IO;


namespace Screamer.Core.Ui.Services
{
    public static class EnvironmentHelper
    {
        #region Properties

        /// <summary>
        /// Recomputed on each read from the process's main module path. It is true when an
        /// Update.exe sits one directory above the executable's folder, so an executable in
        /// Root\Bin is checked against Root\Update.exe.
        /// </summary>
        public static bool IsSquirrelDeployed
        {
            get
            {
                var installDirectory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName);

                // A process without a readable main module path counts as not deployed.
                if (installDirectory == null)
                {
                    return false;
                }

                if (installDirectory.Contains("\\app-"))
                {
                    if (installDirectory.EndsWith("Screamer.exe", StringComparison.OrdinalIgnoreCase) ||
                        installDirectory.EndsWith("Screamer.Dev.exe", StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }

                var updateExePath = Path.Combine(installDirectory, "..", "Update.exe");

                return File.Exists(updateExePath);
            }
        }

        public static string DeploymentType
        {
            get
            {
                // Any run that is not installed reports DEBUG, whatever the build configuration.
                return IsSquirrelDeployed ? "Installed" : "DEBUG";
            }
        }

        #endregion
    }
}
