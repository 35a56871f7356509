using System.Text.Json;
using System.Text.Json.Serialization;

namespace Screamer.Core.Services.Stations.Providers.Api.Models;

[JsonSerializable(typeof(LocalStationList))]
[JsonSourceGenerationOptions(
    WriteIndented = false,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
public partial class ApiStationProviderContext : JsonSerializerContext
{ }
