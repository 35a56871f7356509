using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Screamer.Core.Services.Storage;

public static class FileReferenceExtensions
{
	/// <summary>
	/// Reads the file as JSON of type T, with the type information of the context; null when the
	/// file holds JSON null or another type.
	/// </summary>
	public static Task<T?> ReadJsonAsync<T>(this IFileReference file, JsonSerializerContext context)
		where T : class
	{
		return file.ReadDataAsync(async stream =>
			await JsonSerializer.DeserializeAsync(stream, typeof(T), context).ConfigureAwait(false) as T);
	}

	/// <summary>
	/// Replaces the content of the file with the value as JSON.
	/// </summary>
	public static Task WriteJsonAsync<T>(this IFileReference file, JsonSerializerContext context, T value)
	{
		return file.WriteDataAsync(stream => JsonSerializer.SerializeAsync(stream, value, typeof(T), context));
	}

	public static async Task<T> DeserializeFromJsonAsync<T>(this Stream stream, JsonTypeInfo<T> typeInfo)
	{
		return (await JsonSerializer.DeserializeAsync(stream, typeInfo).ConfigureAwait(false))!;
	}
}
