using System.Text.Json.Serialization;

namespace Screamer.Core.Ui.Configuration.Settings;

/// <summary>
/// JSON of the settings file of this computer.
/// </summary>
[JsonSerializable(typeof(LocalAppSettings))]
[JsonSourceGenerationOptions(WriteIndented = true, PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
internal partial class LocalAppSettingsContext : JsonSerializerContext
{
}
