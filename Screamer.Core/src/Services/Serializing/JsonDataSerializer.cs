/*
 * Turns values into UTF-8 JSON bytes or streams and back with one shared set of options:
 * camel-case names on writing, names matched whatever their case on reading, and an indented
 * variant for formatted output.
 */
using System.Text.Json;

namespace Screamer.Core.Services.Serializing;

/// <summary>
/// JSON of any type, with camel-case names, read without regard to the case of names.
/// </summary>
public class JsonDataSerializer : IJsonDataSerializer
{
	private static readonly JsonSerializerOptions Compact = new()
	{
		PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
		PropertyNameCaseInsensitive = true,
	};

	/// <summary>
	/// Copies the compact options, so both keep the same naming and case rules and differ only in
	/// indentation.
	/// </summary>
	private static readonly JsonSerializerOptions Formatted = new(Compact) { WriteIndented = true };

	/// <summary>
	/// Passes the declared type T, not the value's runtime type, as the type to serialize.
	/// </summary>
	public byte[] Serialize<T>(T value, bool formatted) => Serialize(value!, typeof(T), formatted);

	public byte[] Serialize(object value, Type type, bool formatted) =>
		JsonSerializer.SerializeToUtf8Bytes(value, type, formatted ? Formatted : Compact);

	public Task SerializeAsync<T>(Stream stream, T value, bool formatted) =>
		JsonSerializer.SerializeAsync(stream, value, formatted ? Formatted : Compact);

	public T Deserialize<T>(ReadOnlySpan<byte> data) where T : class => (T)Deserialize(data, typeof(T))!;

	/// <summary>
	/// Reading always uses the compact options, because indentation plays no part in parsing.
	/// </summary>
	public object? Deserialize(ReadOnlySpan<byte> data, Type type) => JsonSerializer.Deserialize(data, type, Compact);

	public async ValueTask<T> DeserializeAsync<T>(Stream stream) where T : class =>
		(await JsonSerializer.DeserializeAsync<T>(stream, Compact).ConfigureAwait(false))!;
}
