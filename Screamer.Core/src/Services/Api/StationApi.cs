/*
 * Wraps a station web service over HTTP: three GET calls fetch station lists and one POST sends a
 * station's health report. Each public method builds a relative URI, hands it to a shared GET or
 * POST helper, and turns a null result into an empty response object. Both helpers pass the reply
 * body to one reader that deserializes it with StationApiContext.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Diagnostics;
using Microsoft.IO;
using Screamer.Core.Services.Api.Models;
using Screamer.Core.Services.IO;

namespace Screamer.Core.Services.Api
{
	public class StationApi : IStationApi
	{
		/// <summary>
		/// The relative URIs below resolve against this client's BaseAddress, so the injected
		/// client must have one set.
		/// </summary>
		private readonly HttpClient _httpClient;

		public StationApi(HttpClient httpClient)
		{
			_httpClient = httpClient;
		}

		public async Task<StationsResponse> GetAllStationsAsync()
		{
			// The null-coalescing fallback means callers never receive null, even when the body is
			// empty of usable JSON.
			return await GetAsync<StationsResponse>(new Uri("api/stations", UriKind.Relative)).ConfigureAwait(true) ?? new StationsResponse();
		}

		public async Task<StationsResponse> GetLatestStationsAsync()
		{
			return await GetAsync<StationsResponse>(new Uri("api/stations/latest", UriKind.Relative)).ConfigureAwait(true) ?? new StationsResponse();
		}

		public async Task<StationsResponse> GetUpdatedStationsAsync(DateTime? since)
		{
			// With a null since, no query is added and the request matches GetAllStationsAsync;
			// otherwise the time is converted to UTC, written in round-trip "o" form and escaped.
			var query = since is { } time ? "?updatedSince=" + Uri.EscapeDataString(time.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)) : string.Empty;
			return await GetAsync<StationsResponse>(new Uri("api/stations" + query, UriKind.Relative)).ConfigureAwait(true) ?? new StationsResponse();
		}

		public async Task<StationHealthResponse> PostStationHealthAsync(string stationId, StationHealth stationHealth)
		{
			// Escaping keeps a stationId containing '/' or '?' inside one path segment.
			var url = new Uri("api/stations/" + Uri.EscapeDataString(stationId) + "/health", UriKind.Relative);
			return await PostAsync<StationHealth, StationHealthResponse>(url, stationHealth).ConfigureAwait(true) ?? new StationHealthResponse();
		}

		private async Task<TResponse?> GetAsync<TResponse>(Uri url)
			where TResponse : class
		{
			// The status code is not inspected; whatever body arrives is read as TResponse.
			var response = await _httpClient.GetAsync(url).ConfigureAwait(true);
			return await ReadResponseAsync<TResponse>(response.Content).ConfigureAwait(true);
		}

		private async Task<TResponse?> PostAsync<TRequest, TResponse>(Uri url, TRequest request)
			where TResponse : class
		{
			// The pooled stream is cleared before use.
			using var stream = MemoryStreamPool.Manager.GetStream();
			stream.SetLength(0);

			// request! means a null request throws here; serialization uses the runtime type, so
			// fields of a derived request object are written too.
			await JsonSerializer.SerializeAsync(stream, request, request!.GetType(), StationApiContext.Default).ConfigureAwait(true);
			// Rewind after writing, or StreamContent would send from the end and post an empty
			// body.
			stream.Position = 0;

			using var content = new StreamContent(stream);
			content.Headers.Add(@"Content-Type", MediaTypeTable.ApplicationJson);

			var response = await _httpClient.PostAsync(url, content).ConfigureAwait(true);
			return await ReadResponseAsync<TResponse>(response.Content).ConfigureAwait(true);
		}

		private static async Task<T?> ReadResponseAsync<T>(HttpContent content)
			where T : class
		{
			// The content stream is disposed once deserialization finishes.
			using var stream = await content.ReadAsStreamAsync().ConfigureAwait(true);

			// A reply that does not deserialize to T yields null rather than throwing.
			return await JsonSerializer.DeserializeAsync(stream, typeof(T), StationApiContext.Default).ConfigureAwait(true) as T;
		}
	}
}
