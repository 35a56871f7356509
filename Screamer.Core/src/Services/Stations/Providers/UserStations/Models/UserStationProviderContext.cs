using System.Text.Json.Serialization;

namespace Screamer.Core.Services.Stations.Providers.UserStations.Models;

/// <summary>
/// JSON of the file of the user's own stations.
/// </summary>
[JsonSerializable(typeof(List<UserStation>))]
[JsonSourceGenerationOptions(
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
public partial class UserStationProviderContext : JsonSerializerContext
{
}
