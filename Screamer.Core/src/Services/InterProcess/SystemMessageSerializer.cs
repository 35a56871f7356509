/*
 * Turns a SystemMessage into one string of two Base64 parts, its runtime type name and its JSON,
 * joined by a colon, and turns such a string back into a message of that type.
 */
using System;
using System.Text;
using System.Text.Json;

namespace Screamer.Core.Services.InterProcess;

public class SystemMessageSerializer : ISystemMessageSerializer
{
	public string? Serialize<T>(T message)
		where T : SystemMessage
	{
		if (message is null)
			return null;

		var type = message.GetType();

		// The full type name plus the assembly name is the form that Type.GetType resolves in
		// Deserialize.
		var serializedType = $"{type.FullName}, {type.Assembly.GetName().Name}";
		var bytesType = Encoding.UTF8.GetBytes(serializedType);

		var bytesContent = JsonSerializer.SerializeToUtf8Bytes(message, type, InterProcessContext.Default);

		return $"{Convert.ToBase64String(bytesType)}:{Convert.ToBase64String(bytesContent)}";
	}

	public T? Deserialize<T>(string message)
		where T : SystemMessage
	{
		// Expecting format: {TypeInBase64}:{Base64Data}
		var parts = message.Split(':');

		// Base64 text never contains ':', so a well-formed string splits into exactly two parts.
		if (parts is not { Length: 2 })
			return null;

		var bytesType = Convert.FromBase64String(parts[0]);

		var typeName = Encoding.UTF8.GetString(bytesType);

		var type = Type.GetType(typeName);

		if (type is null)
			return null;

		var bytesMessage = Convert.FromBase64String(parts[1]);

		return (T?)JsonSerializer.Deserialize(bytesMessage, type, InterProcessContext.Default);
	}
}
