namespace Screamer.Core.Infrastructure.Logging.Fenvania;

/// <summary>
/// One error report. The fixed members describe the application and session; every other value
/// is a named field set through <see cref="Set"/>, sent as the entry's exception details.
/// </summary>
public class LogEntry
{
	private readonly Dictionary<string, object?> _fields = new();

	public string Name { get; set; } = string.Empty;

	public string Hwid { get; set; } = string.Empty;

	public string ApplicationVersion { get; set; } = string.Empty;

	public string PlatformArchitecture { get; set; } = string.Empty;

	public string Version { get; set; } = string.Empty;

	public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

	public string Level { get; set; } = string.Empty;

	public Guid SessionId { get; set; }

	public string? Message => Get(LogFields.Message) as string;

	public IReadOnlyDictionary<string, object?> Exception => _fields;

	public object? Get(string key) => _fields.TryGetValue(key, out var value) ? value : null;

	/// <summary>
	/// Sets or replaces a field; returns the same entry so calls can be chained.
	/// </summary>
	public LogEntry Set(string key, object? value)
	{
		_fields[key] = value;
		return this;
	}

	/// <summary>
	/// Sets a field only when it has no non-empty value yet.
	/// </summary>
	public LogEntry SetIfEmpty(string key, string value)
	{
		if (string.IsNullOrEmpty(Get(key)?.ToString()))
		{
			_fields[key] = value;
		}

		return this;
	}
}
