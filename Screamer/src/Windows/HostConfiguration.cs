/*
 * Picks the first preferred storage root that is non-null and accessible, or throws a
 * StartupException if none is.
 */
using System.Collections.Generic;
using Screamer.Core.Desktop.Services.Storage;
using Screamer.Core.Exceptions;
using Screamer.Windows.Core.Services;

namespace Screamer.Windows
{
    public static class HostConfiguration
    {
        public static string GetContentRoot()
        {
            // Candidates are tried in order and the first accessible one wins; null entries are
            // skipped.
            foreach (var root in GetPreferredPaths())
            {
                if (root != null && PhysicalFileProvider.AssertPathIsAccessible(root))
                {
                    return root;
                }
            }
            throw new StartupException("Could not get write access to file system, cannot continue.");
        }

        private static IEnumerable<string?> GetPreferredPaths()
        {
            // Squirrel deployments first try a settings folder one level above the application
            // path.
            if (EnvironmentHelper.IsSquirrelDeployed)
            {
                yield return PhysicalFileProvider.GetApplicationRelativePath(@"..\settings");
            }

            yield return PhysicalFileProvider.GetApplicationRelativePath();

            yield return PhysicalFileProvider.GetAppDataPath();
        }
    }
}
