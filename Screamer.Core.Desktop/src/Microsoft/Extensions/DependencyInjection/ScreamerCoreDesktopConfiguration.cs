using Microsoft.Extensions.DependencyInjection;

using Screamer.Core.Desktop.Services.Storage;
using Screamer.Core.Services.Storage;

namespace Microsoft.Extensions.DependencyInjection
{
    public static partial class ScreamerCoreDesktopConfiguration
    {
        /// <summary>
        /// Registers the desktop file provider as a single shared instance;
        /// CreatePhysicalFileProvider, defined in the other part of this partial class, builds it.
        /// </summary>
        public static IServiceCollection AddScreamerCoreDesktop(this IServiceCollection services)
        {
            services.AddSingleton<PhysicalFileProvider>(CreatePhysicalFileProvider);
            services.AddSingleton<IFileProvider>(provider => provider.GetRequiredService<PhysicalFileProvider>());
            return services;
        }
    }
}
