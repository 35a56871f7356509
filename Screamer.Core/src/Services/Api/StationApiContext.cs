using System.Text.Json.Serialization;
using Screamer.Core.Services.Api.Models;

namespace Screamer.Core.Services.Api;

/// <summary>
/// JSON of the station directory API: camel-case names.
/// </summary>
[JsonSerializable(typeof(StationsResponse))]
[JsonSerializable(typeof(StationHealth))]
[JsonSerializable(typeof(StationHealthResponse))]
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
internal partial class StationApiContext : JsonSerializerContext
{
}
