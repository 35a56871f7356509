using System.Text;

namespace System.Net.Http;

public static class HttpContentExtensions
{
	/// <summary>
	/// Reads the start of the body as text, at most <paramref name="maxLength"/> characters, so an
	/// endless body such as an audio stream is never read to its end.
	/// </summary>
	public static async Task<string> ReadAsStringAsync(this HttpContent content, int maxLength, CancellationToken cancellationToken)
	{
		var charset = content.Headers.ContentType?.CharSet;
		Encoding encoding;
		try
		{
			encoding = string.IsNullOrEmpty(charset) ? Encoding.UTF8 : Encoding.GetEncoding(charset!.Trim('"'));
		}
		catch (ArgumentException)
		{
			encoding = Encoding.UTF8;
		}

		using var stream = await content.ReadAsStreamAsync().ConfigureAwait(false);
		using var reader = new StreamReader(stream, encoding);
		var buffer = new char[maxLength];
		int length = 0;
		int read;
		while (length < maxLength && (read = await reader.ReadAsync(buffer, length, maxLength - length).ConfigureAwait(false)) > 0)
		{
			cancellationToken.ThrowIfCancellationRequested();
			length += read;
		}

		return new string(buffer, 0, length);
	}
}
