/*
 * Chooses the content root by walking candidate directories in order and returning the first that
 * is non-null and passes PhysicalFileProvider's access check. If none passes, it throws
 * StartupException, whose message ErrorFallback shows directly in its dialog.
 */
using System.Collections.Generic;
using Screamer.Core.Desktop.Services.Storage;
using Screamer.Core.Exceptions;
using Screamer.Core.Ui.Services;

namespace Screamer.Ui.Desktop;

public static class HostConfiguration
{
    public static string GetContentRoot()
    {
        var preferredPaths = GetPreferredPaths();

        foreach (var path in preferredPaths)
        {
            if (path != null && PhysicalFileProvider.AssertPathIsAccessible(path))
            {
                return path;
            }
        }

        throw new StartupException("Could not get write access to file system, cannot continue.");
    }

    static IEnumerable<string?> GetPreferredPaths()
    {
        if (EnvironmentHelper.IsSquirrelDeployed)
        {
            // Tried first only for Squirrel deployments; because the iterator is lazy, later paths
            // are never computed once an earlier one passes.
            yield return PhysicalFileProvider.GetApplicationRelativePath("..\\settings");
        }

        yield return PhysicalFileProvider.GetApplicationRelativePath(null);
        yield return  PhysicalFileProvider.GetAppDataPath();
    }
}
