/*
 * Supplies radio stations from a presets file kept in local storage and refreshed from a remote
 * source. The constructor starts a background read of a stored file, and the Stations getter waits
 * once for that read to finish. UpdateStationsAsync limits remote checks to one per day through
 * the device settings. It compares the remote version with the version in the stored file and,
 * when the remote one is higher, downloads the presets and writes them to the file. Both the
 * background read and a download end in UpdateStations, which replaces the shared station list and
 * publishes StationsUpdated.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.Json;
using System.Threading.Tasks;
using Screamer.Core.Configuration.Constants;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Stations.Events;
using Screamer.Core.Services.Stations.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Screamer.Core.Configuration;
using Screamer.Core.Services.Stations.Providers.Presets.Models;
using Screamer.Core.Services.Storage;
using Screamer.Core.Services.Tasks;
using Screamer.Core.Services.Stations.Providers.Presets.Extensions;

namespace Screamer.Core.Services.Stations.Providers.Presets
{
    public class PresetsProvider : IUpdateableStationProvider
    {
        private readonly ISettings<DeviceSettings> deviceSettings;

        private readonly GetDefaultHttpClient getHttpClient;

        private readonly IFileReference file;

        private bool disposedValue;

        private static readonly Uri VersionUri = new Uri(
            "https://raw.githubusercontent.com/cydera/FmPlayer-presets/main/presets-v2.json");

        private static readonly Uri PresetsUri = new Uri("https://raw.githubusercontent.com/cydera/FmPlayer-presets/main/presets-v2.json");

        /// <summary>
        /// Taken from configuration when its key is set, otherwise from the static default, so the
        /// version source can point elsewhere than the presets list.
        /// </summary>
        private readonly Uri versionUri;

        private readonly Uri presetsUri;

        /// <summary>
        /// Emits once after each replacement of the station list, whether it came from the stored
        /// file or from a download.
        /// </summary>
        private readonly Subject<StationsUpdated> stationsSubject = new Subject<StationsUpdated>();

        public IObservable<StationsUpdated> WhenStationsUpdated => stationsSubject.AsObservable();

        private Task? taskToLoadStations;

        /// <summary>
        /// Starts empty, so Stations returns an empty list when no file is stored and nothing has
        /// been downloaded yet.
        /// </summary>
        private IReadOnlyList<Station> stations = Array.Empty<Station>();

        public IReadOnlyList<Station> Stations
        {
            get
            {
                // The first read blocks until the background read is done; clearing the field lets
                // later reads return the list directly.
                if (taskToLoadStations != null)
                {
                    taskToLoadStations.GetAwaiter().GetResult();
                    taskToLoadStations = null;
                }
                return stations;
            }
        }

        public PresetsProvider(
            GetDefaultHttpClient getHttpClient,
            IFileProvider fileProvider,
            ISettings<DeviceSettings> deviceSettings,
            ILogger<PresetsProvider> logger,
            IConfiguration configuration)
        {
            versionUri = configuration.GetValue(ScreamerVersionConfiguration.PresetsVersionUriKey, VersionUri)!;
            presetsUri = configuration.GetValue(ScreamerVersionConfiguration.PresetsUriKey, PresetsUri)!;
            this.deviceSettings = deviceSettings;
            this.getHttpClient = getHttpClient;
            // The same file reference is used to read the stored version, read the stations and
            // write downloads, and it is disposed with the provider.
            file = fileProvider.GetFileReference("Presets._json");
            if (file.Exists())
            {
                // Stored presets are read in the background; a failure is only logged as a
                // warning, and the first read of Stations waits until the read finishes.
                taskToLoadStations = SafeTask.Run(
                    async () =>
                    {
                        await ReadStationsAsync()
                            .ConfigureAwait(false);
                    },
                    logger,
                    LogLevel.Warning,
                    "Failed to read stations of presets");
            }
        }


        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (!disposedValue)
            {
                if (disposing)
                {
                    stationsSubject.Dispose();
                    file.Dispose();
                }

                disposedValue = true;
            }
        }

        public async Task<StationUpdateResult> UpdateStationsAsync(bool requestedByUser)
        {
            if (file.Exists())
            {
                // With a last check at 10:00 Monday, calls before 10:00 Tuesday return
                // AlreadyUpToDate. A null timestamp makes the lifted comparison false, so the
                // remote check runs. Without a stored file the throttle is skipped entirely.
                var isUpToDate = deviceSettings.Value.LastPresetsUpdateCheck?.AddDays(1) >= DateTime.Now;
                if (isUpToDate)
                {
                    return StationUpdateResult.AlreadyUpToDate;
                }
            }

            var result = await UpdateStationsFromRemote().ConfigureAwait(false);
            // The timestamp is written only after the remote step returns, so a failed download or
            // version request throws before it and the next call tries again.
            deviceSettings.Modify(x => x.LastPresetsUpdateCheck = DateTime.Now);

            return result;
        }

        private async Task<StationUpdateResult> UpdateStationsFromRemote()
        {
            int remoteVersion = await GetRemoteVersionAsync().ConfigureAwait(false);
            int localVersion = await GetLocalVersionAsync().ConfigureAwait(false);
            // For example, remote 5 and local 4 trigger a download, while equal versions leave the
            // stored file and list untouched.
            if (remoteVersion > localVersion)
            {
                Models.Presets presets = await DownloadStationsAsync(remoteVersion).ConfigureAwait(false);
                UpdateStations(presets);
                return StationUpdateResult.Updated;
            }
            return StationUpdateResult.AlreadyUpToDate;
        }

        private Task<int> GetLocalVersionAsync()
        {
            if (!file.Exists())
            {
                return Task.FromResult(0);
            }

            // The whole stored file is deserialized just to read its Version; a file without one
            // counts as 0, so any positive remote version replaces it.
            return file.ReadDataAsync(async x =>
            {
                Models.Presets preset = await x
                    .DeserializeFromJsonAsync(PresetsContext.CustomV2.PresetsV2)
                    .ConfigureAwait(false);

                if (preset.Version != null)
                {
                    return preset.Version.Value;
                }

                return 0;
            });
        }

        private async Task<int> GetRemoteVersionAsync()
        {
            var json = await getHttpClient().GetStringAsync(versionUri).ConfigureAwait(false);
            if (int.TryParse(json, out int version))
            {
                return version;
            }

            // The presets list itself, which the default address serves, carries its version.
            // Any other response counts as version 0. That is never higher than the 0 used for a
            // missing or unversioned file.
            return json.TrimStart().StartsWith("{", StringComparison.Ordinal)
                ? JsonSerializer.Deserialize(json, PresetsContext.CustomV2.PresetsV2)?.Version ?? 0
                : 0;
        }

        private async Task<Models.Presets> DownloadStationsAsync(int version)
        {
            var httpClient = getHttpClient();

            using var json = await httpClient.GetStreamAsync(presetsUri).ConfigureAwait(false);
            Models.Presets presets = await json.DeserializeFromJsonAsync(PresetsContext.CustomV2.PresetsV2).ConfigureAwait(false);
            // The remote version is stamped onto the presets before writing, so a later
            // GetLocalVersionAsync reads it back even if the downloaded body carried no version.
            presets.Version = version;
            // The file is written before the in-memory list changes, so the stored copy and its
            // version are in place when subscribers are notified.
            await file.WriteJsonAsync(PresetsContext.CustomV2, presets).ConfigureAwait(false);
            return presets;
        }

        private async Task ReadStationsAsync()
        {
            var presets = await file.ReadDataAsync(x => x
                .DeserializeFromJsonAsync(PresetsContext.CustomV2.PresetsV2))
                .ConfigureAwait(false);
            UpdateStations(presets);
        }

        private void UpdateStations(Models.Presets presets)
        {
            // Only the entries of the Stations dictionary are kept, converted in its enumeration
            // order into an immutable array that replaces the old list as a whole.
            stations = presets.Stations.Values
                .Select(x => x.ToStation())
                .ToImmutableArray();

            // Raised after the assignment so handlers see the new list.
            stationsSubject.OnNext(new StationsUpdated(this));
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            // The finalizer call is suppressed because disposal has already released the subject
            // and the file.
            GC.SuppressFinalize(this);
        }
    }
}
