/*
 * Builds the desktop file provider for dependency injection from services the container already
 * holds.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Screamer.Core.Desktop.Services.Storage;

namespace Microsoft.Extensions.DependencyInjection
{
    public static partial class ScreamerCoreDesktopConfiguration
    {
        /// <summary>
        /// Files live in the host's content root.
        /// </summary>
        private static PhysicalFileProvider CreatePhysicalFileProvider(IServiceProvider provider)
        {
            // GetRequiredService throws when the host environment or the logger is not registered,
            // so resolving the provider fails instead of passing a null.
            return new PhysicalFileProvider(
                provider.GetRequiredService<IHostEnvironment>(),
                provider.GetRequiredService<ILogger<PhysicalFileProvider>>());
        }
    }
}
