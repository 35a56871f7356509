/*
 * Exports the user's favorite stations to a JSON file, and imports stations from a file that is
 * either that JSON format or a presets file. Export keeps only favorites that the station provider
 * currently knows and that pass the validity check. Import first records the Ids of known
 * stations. Each parsed entry then becomes an AddFavorite command if its Id is already known, or a
 * SaveUserStation command if it is not. Saves are dispatched before favorites, and a notification
 * then reports how many commands were produced.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Diagnostics;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Serializing;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Stations.Models;
using Screamer.Core.Services.Stations.Providers.Presets;
using Screamer.Core.Services.Stations.Providers.Presets.Models;
using Screamer.Core.Ui.ApplicationModels.Favorites.Commands;
using Screamer.Core.Ui.ApplicationModels.Notifications;
using Screamer.Core.Ui.ApplicationModels.Notifications.Commands;
using Screamer.Core.Ui.ApplicationModels.UserStations.Commands;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Ui.Services.Migration.Commands;

namespace Screamer.Core.Ui.Services.Migration;

public partial class MigrationHandler : IExecute<ExportStations>, IExecute<ImportStations> {
    private readonly IDispatcher _dispatcher;
    private readonly IJsonDataSerializer _jsonSerializer;
    private readonly IStationProvider _stationProvider;
    private readonly ISettings<UserSettings> _userSettings;
    private readonly ILogger _logger;

    public MigrationHandler(IDispatcher dispatcher, IJsonDataSerializer jsonSerializer, IStationProvider stationProvider, ISettings<UserSettings> userSettings, ILogger<MigrationHandler> logger) {
        _dispatcher = dispatcher;
        _jsonSerializer = jsonSerializer;
        _stationProvider = stationProvider;
        _userSettings = userSettings;
        _logger = logger;
    }

    public Task Handle(ExportStations message) {
        // Keys and values are both the favorite Id, so lookups by station Id are constant time.
        // Favorite Ids with no matching provider station are not exported.
        var favoriteIds = _userSettings.Value.Favorites.ToDictionary(x => x);
        var favorites = _stationProvider.Stations
            .Where(x => favoriteIds.ContainsKey(x.Id))
            .Select(x => new ExportedStation(x))
            .Where(x => x.IsValid())
            .ToList();

        var jsonData = _jsonSerializer.Serialize(favorites, true);
        // The serialized bytes replace any existing file at the path.
        File.WriteAllBytes(message.FilePath, jsonData);
        return Task.CompletedTask;
    }

    public async Task Handle(ImportStations message) {
        try {
            // This snapshot is taken before anything is saved, so it only reflects stations that
            // existed before this import.
            var existingStations = new HashSet<string>(_stationProvider.Stations.Select(x => x.Id));
            // Each parser returns null instead of throwing, which lets the next format be tried. A
            // JSON file that parses to an empty list returns an empty array, not null, so the
            // presets parser is skipped for it.
            var commands = await ParseJsonCommands(message.FilePath, existingStations)
                           ?? ParsePresetsCommands(message.FilePath, existingStations)
                           ?? Array.Empty<ICommand>();
            // The parsers only create these two command types, so these two calls dispatch every
            // command.
            await _dispatcher.Execute(commands.OfType<SaveUserStation>().ToList());
            // Add favorites after saving the stations just in case we importing the favorite as well
            await _dispatcher.Execute(commands.OfType<AddFavorite>().ToList());
            // The count includes both saves and added favorites: 3 new stations and 2 known ones
            // give "imported 5 stations" with a Positive notification.
            await _dispatcher.Execute(new ShowApplicationNotification(CountLabel(commands.Count),
                commands.Count > 0 ? NotificationType.Positive : NotificationType.Neutral));
        } catch (Exception) {
            // Any failure while dispatching reports zero stations imported, even if some commands
            // had already run.
            await _dispatcher.Execute(new ShowApplicationNotification(CountLabel(0), NotificationType.Neutral));
        }
    }

    private async Task<IReadOnlyList<ICommand>?> ParseJsonCommands(string filePath, HashSet<string> existingStations) {
        try {
            using var fileStream = File.OpenRead(filePath);
            var favorites = await _jsonSerializer.DeserializeAsync<IReadOnlyList<ExportedStation>>(fileStream);
            // Null commands from rejected entries are filtered out; the trailing ! only silences
            // the nullable warning on the element type.
            return favorites?.Select(x => CreateImportCommand(x, existingStations)).Where(x => x != null)
                .ToImmutableArray()!;
        } catch (Exception) {
            return null;
        }
    }

    private IReadOnlyList<ICommand>? ParsePresetsCommands(string filePath, HashSet<string> existingStations) {
        try {
            using var fileStream = File.OpenRead(filePath);
            var presets = PresetsParser.ParsePresets(fileStream);
            return presets?.Stations.Values.Select(x => CreateImportCommand(x, existingStations))
                .Where(x => x != null).ToImmutableArray()!;
        } catch (Exception) {
            return null;
        }
    }

    /// <summary>
    /// The known-Id check comes before validation, so a known station is favorited even when its
    /// other fields are invalid.
    /// </summary>
    private ICommand? CreateImportCommand(ExportedStation station, HashSet<string> existingStations) {
        try {
            if (existingStations.Contains(station.Id)) {
                return new AddFavorite(station.Id);
            }

            if (!station.IsValid()) {
                return null;
            }

            return new SaveUserStation(station.Id, station.Title,
                station.WebsiteUrl,
                station.Tags,
                station.Sources.Where(x => Uri.TryCreate(x, UriKind.Absolute, out _)).Select(x => new Uri(x)).ToImmutableArray());
        } catch (Exception ex) {
            // Only this entry is lost; the outer Select goes on with the rest of the file.
            LogFailedImport(ex, "old favorite json");
            return null;
        }
    }

    private ICommand? CreateImportCommand(PresetsStation station, HashSet<string> existingStations) {
        try {
            if (existingStations.Contains(station.Id)) {
                return new AddFavorite(station.Id);
            }

            // Presets sources are passed on as the parser produced them.
            return new SaveUserStation(station.Id, station.Title, station.WebsiteUrl, station.Tags,
                station.Sources);
        } catch (Exception ex) {
            LogFailedImport(ex, "presets");
            return null;
        }
    }

    private static string CountLabel(int count) =>
        count > 0 ? $"imported {count} stations" : "no stations imported";

    /// <summary>
    /// The LoggerMessage source generator supplies the body of this partial method and writes to
    /// the class's ILogger field.
    /// </summary>
    [LoggerMessage(EventId = 0, Level = LogLevel.Error, Message = "Could not create import command for {importType}")]
    private partial void LogFailedImport(Exception exception, string importType);
}
