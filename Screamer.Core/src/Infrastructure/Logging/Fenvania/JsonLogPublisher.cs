/*
 * Turns a batch of log entries into UTF-8 JSON and posts it to a configured HTTP endpoint,
 * returning whether the server answered with a 2xx status. Besides the body, each request carries
 * headers holding the byte length, the application id and a time-based token. The token is hashed
 * from the secret plus the current UTC time truncated to the minute. A null or empty batch ends
 * early as success.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;

namespace Screamer.Core.Infrastructure.Logging.Fenvania;

public class JsonLogPublisher : ILogPublisher
{
	private readonly HttpClient _httpClient;
	private readonly Uri _endpoint;
	private readonly string _appId;
	private readonly string _appSecret;
	/// <summary>
	/// One SHA-256 instance, static, so every publisher and every call uses the same object.
	/// </summary>
	private static readonly HashAlgorithm s_algorithm = SHA256.Create();

	public JsonLogPublisher(HttpClient httpClient, Uri endpoint, string appId, string appSecret)
	{
		_httpClient = httpClient;
		_endpoint = endpoint;
		_appId = appId;
		_appSecret = appSecret;
	}

	public async Task<bool> PublishAsync(IReadOnlyList<LogEntry> entries)
	{
		byte[] request;
		// No request is sent here, and the caller sees the batch as delivered.
		if (entries == null || entries.Count == 0)
		{
			return true;
		}
		request = Serialize(entries);
		ByteArrayContent content = new ByteArrayContent(request);
		try
		{
			content.Headers.Add("\u00ed\u00ec\u00c9\u00ca\u00f5\u00f5\u00ec\u00eb\u00e4\u00e1\u00bf\u00e5\u00f1\u00f1\u00c5\u00d9\u00de\u00e0\u00ea\u00ff\u00ec\u00d9\u00e2\u00c9\u00c6\u00ca\u00f9\u00cb\u00f9\u00e9\u00de", "\u00ea\u00e2\u00ec\u00ba\u00eb\u00f8\u00cd\u00ce\u00f8\u00eb\u00d3\u00ce\u00d0\u00d3\u00cc");
			// Byte count of the serialized body, formatted with the invariant culture so the
			// digits never depend on the machine's locale settings.
			content.Headers.Add("\u00ec\u00ea\u00e0\u00c0\u00e7\u00de\u00e0\u00ef\u00e8\u00da\u00f0\u00ea\u00ec\u00df\u00d7\u00d2\u00cf\u00cf\u00c5\u00f6\u00c6\u00d7\u00fd\u00c5", request.Length.ToString(CultureInfo.InvariantCulture));
			content.Headers.Add(w.jo(-2032657275), _appId);
			// Computed per request at send time, not cached in the constructor.
			content.Headers.Add(w.jo(-2032657222), GetPublishTokenNow());
			using HttpResponseMessage response = await _httpClient.PostAsync(_endpoint, content).ConfigureAwait(continueOnCapturedContext: false);
			// Non-2xx statuses return false rather than throwing, but exceptions from PostAsync
			// are not caught here and reach the caller.
			return IsSuccessStatusCode((int)response.StatusCode);
		}
		finally
		{
			((IDisposable)content)?.Dispose();
		}
	}

	private string GetPublishTokenNow()
	{
		DateTime utcNow = DateTime.UtcNow;
		// Seconds and sub-seconds are dropped, so 12:34:56.789 UTC becomes 12:34:00, and every
		// call within that minute yields the same token.
		DateTime offsetUtcNow = new DateTime(utcNow.Year, utcNow.Month, utcNow.Day, utcNow.Hour, utcNow.Minute, 0, DateTimeKind.Utc);
		return s_algorithm.ComputeHexadecimalHash(_appSecret + offsetUtcNow.ToString(w.jo(-2032657241), CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Projects each entry into a key/value dictionary and serializes the list through
	/// JsonLogContext; SessionId is stringified first, other values keep their own types.
	/// </summary>
	public static byte[] Serialize(IReadOnlyList<LogEntry> entries)
	{
		return JsonSerializer.SerializeToUtf8Bytes(entries.Select((LogEntry e) => new Dictionary<string, object>
		{
			{
				"\u00e8\u00e6\u00f1\u00ff\u00f8\u00ed",
				e.Name
			},
			{
				"\u00ed\u00f4\u00eb\u00f1\u00ea\u00df\u00da",
				e.Hwid
			},
			{
				"\u00ea\u00fd\u00f4\u00f9\u00eb\u00ec\u00da\u00d9\u00da\u00ff\u00ec\u00d5\u00d9\u00da\u00d7\u00d3",
				e.ApplicationVersion
			},
			{
				"\u00fc\u00e9\u00ec\u00d9\u00e4\u00c9\u00e0\u00c6\u00d2\u00cf\u00da\u00ed\u00dc\u00cb\u00e7\u00e2\u00d6\u00d9",
				e.PlatformArchitecture
			},
			{
				"\u00ed\u00fb\u00ec\u00cd\u00ef\u00ca\u00d9\u00de\u00ec\u00dd\u00d9\u00e0\u00eb\u00e8\u00c5\u00c2\u00ca\u00f0\u00cb",
				e.Version
			},
			{
				"\u00eb\u00e6\u00ef\u00d5\u00c8\u00ed\u00ea\u00de\u00e9\u00cc\u00da\u00dd",
				e.CreatedAt
			},
			{
				"\u00e8\u00ee\u00e7\u00fd\u00e0\u00ed\u00ea\u00ef\u00e5",
				e.Level
			},
			{
				"\u00e0\u00f7\u00f7\u00da\u00e4\u00fa\u00de\u00ee\u00e4\u00f8\u00e8\u00ce\u00e5\u00cc\u00cf\u00f5\u00e0\u00d8\u00da\u00d4\u00cb\u00d5",
				e.SessionId.ToString()
			},
			{
				"\u00ed\u00f8\u00ed\u00de\u00f8\u00ec\u00dc",
				e.Message
			},
			{
				"\u00e5\u00ee\u00e7\u00de\u00e8\u00e7\u00c2\u00d7\u00d2\u00ca\u00d4\u00cb",
				e.Exception
			}
		}).ToList(), typeof(List<Dictionary<string, object>>), JsonLogContext.Default);
	}

	private static bool IsSuccessStatusCode(int statusCode)
	{
		// For example, 204 gives true, while 199 and 300 give false.
		return statusCode >= 200 && statusCode < 300;
	}
}
