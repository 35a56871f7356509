using System.Text.Json.Serialization;
using Screamer.Core.Services.Statistics;

namespace Screamer.Core.Configuration.Settings;

/// <summary>
/// JSON of the settings files of the core.
/// </summary>
[JsonSerializable(typeof(UserSettings))]
[JsonSerializable(typeof(Statistics))]
[JsonSourceGenerationOptions(WriteIndented = true, PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
public partial class CoreSettingsContext : JsonSerializerContext
{
}
