/*
 * Contract for JSON conversion of values to byte arrays or streams and back, in generic and
 * Type-based forms.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Screamer.Core.Services.Serializing
{
    public interface IJsonDataSerializer
    {
        byte[] Serialize<T>(T value, bool formatted);

        byte[] Serialize(object value, Type type, bool formatted);

        /// <inheritdoc cref="Serialize{T}(T, bool)"/>
        Task SerializeAsync<T>(Stream stream, T value, bool formatted);

        T Deserialize<T>(ReadOnlySpan<byte> data) where T : class;

        /// <summary>
        /// Unlike the generic form, this Type-based overload is declared to allow a null result.
        /// </summary>
        object? Deserialize(ReadOnlySpan<byte> data, Type type);

        ValueTask<T> DeserializeAsync<T>(Stream stream) where T : class;
    }
}
