using System.Text.Json.Serialization;

namespace Screamer.Core.Services.Stations.Providers.Presets.Models;

/// <summary>
/// Reads and writes the presets list, version 2 (JSON): its version and its stations by id.
/// </summary>
[JsonSerializable(typeof(Presets), TypeInfoPropertyName = "PresetsV2")]
[JsonSourceGenerationOptions(
	PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
	DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
	PreferredObjectCreationHandling = JsonObjectCreationHandling.Populate)]
public partial class PresetsContext : JsonSerializerContext
{
	public static PresetsContext CustomV2 => Default;
}
