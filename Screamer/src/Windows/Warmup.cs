/*
 * Starts three independent start-up preparations at once and returns one task covering them all.
 * One resolves the album art and station providers from the service container. Another primes
 * JSON.NET for the settings, station and statistics models. The third writes the embedded audio
 * libraries to disk and then adds their folder to the Windows DLL search path so they can be
 * loaded from there.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Autofac;
using Screamer.Core.Configuration;
using Screamer.Core.Desktop.Services.Storage;
using Screamer.Core.Extensions;
using Screamer.Core.Services.AlbumArt;
using Screamer.Core.Services.JsonDotNet;
using Screamer.Core.Services.Stations;
using Screamer.Core.Services.Stations.Providers.Api.Models;
using Screamer.Core.Services.Stations.Providers.UserStations.Models;
using Screamer.Core.Services.Statistics;
using Screamer.Core.Services.System;
using Screamer.Core.Services.Tasks;
using Screamer.Windows.Core.Configuration;

namespace Screamer.Windows
{
    public static class Warmup
    {
        public static Task PerformWarmupAsync()
        {
            // The combined task completes only after all three preparation tasks have completed.
            return Task.WhenAll(
                PrepareServicesAsync(),
                PrepareJsonDotNetAsync(),
                PrepareDependentResourcesAsync());
        }

        private static Task PrepareServicesAsync()
        {
            return SafeTask.Run(async () =>
            {
                using (new TraceLogger("Warmup", "Prepare container"))
                {
                    // The two providers are resolved concurrently rather than one after the other.
                    await Task.WhenAll(
                        ServiceContainer.Instance.ResolveAsync<IAlbumArtProvider>(),
                        ServiceContainer.Instance.ResolveAsync<IStationProvider>());
                }
            });
        }

        /// <summary>
        /// Win32 SetDllDirectory adds a directory to the search path LoadLibrary uses; the Unicode
        /// charset selects the wide-character entry point.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetDllDirectory", CharSet = CharSet.Unicode)]
        private static extern bool SetDllDirectory(string lpPathName);

        private static Task PrepareDependentResourcesAsync()
        {
            var logger = new TraceLogger("Warmup", "Retrieve dependent resources");
            // The resource bytes are read synchronously on the calling thread before any
            // background work starts. The logger is disposed by hand just after, so its scope
            // times only this read.
            var resources = new List<string>
            {
                "bass.dll",
                "bass_aac.dll",
                "basswma.dll"
            }.Select(resource => new {name = resource, bytes = App.GetResourceBytes(resource)})
                .ToList();

            logger.Dispose();

            return SafeTask.Run(async () =>
            {
                var fileProvider = ServiceContainer.Instance.Resolve<PhysicalFileProvider>();

                using (new TraceLogger("App", "ExtractDependentResources()"))
                {
                    // All three library files are ensured in parallel.
                    await Task.WhenAll(resources.Select(x => App.EnsureDependentResourceAsync(fileProvider, x.name, x.bytes)));
                }

                // Called only after every file has been ensured, so the folder holds all three
                // libraries before it becomes a search location; the return value is ignored.
                SetDllDirectory(fileProvider.PhysicalPath);
            });
        }

        private static Task PrepareJsonDotNetAsync()
        {
            return SafeTask.Run(() =>
            {
                using (new TraceLogger("Warmup", "Prepare JSON.NET"))
                {
                    // Each call hands JSON.NET a fresh default instance of one model type.
                    Json.Warmup(new LocalAppSettings());
                    Json.Warmup(new LocalStationList());
                    Json.Warmup(new UserSettings());
                    Json.Warmup(new UserStation());
                    Json.Warmup(new Statistics());
                }
            });
        }
    }
}
