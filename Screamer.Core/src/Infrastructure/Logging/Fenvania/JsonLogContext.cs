using System.Text.Json.Serialization;

namespace Screamer.Core.Infrastructure.Logging.Fenvania;

/// <summary>
/// Serializes the report batches of <see cref="JsonLogPublisher"/> with every value type an entry holds.
/// </summary>
[JsonSerializable(typeof(List<Dictionary<string, object>>))]
[JsonSerializable(typeof(IReadOnlyDictionary<string, object?>))]
[JsonSerializable(typeof(Dictionary<string, object?>))]
[JsonSerializable(typeof(List<string>))]
[JsonSerializable(typeof(string))]
[JsonSerializable(typeof(bool))]
[JsonSerializable(typeof(int))]
[JsonSerializable(typeof(DateTime))]
[JsonSerializable(typeof(TimeSpan))]
[JsonSerializable(typeof(Guid))]
internal partial class JsonLogContext : JsonSerializerContext
{
}
