namespace Screamer.Core.Services;

/// <summary>
/// Media types the program sends.
/// </summary>
public static class MediaTypeTable
{
	public const string ApplicationJson = "application/json";
}
