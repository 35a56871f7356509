// Stand-in for the BASS audio library's .NET wrapper (ManagedBass), written from the callers in Screamer.Audio.BassAudio.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ManagedBass.Internal;

/// <summary>
/// An open HTTP response: status line, headers and body. Made with HttpClient (redirects,
/// https, proxy); a plain http server that answers with a Shoutcast "ICY 200 OK" status line,
/// which HttpClient rejects, is asked again over a bare socket.
/// </summary>
sealed class NetConnection : IDisposable
{
	readonly IDisposable[] _owned;

	NetConnection(string statusLine, List<string> headers, Stream body, params IDisposable[] owned)
	{
		StatusLine = statusLine;
		Headers = headers;
		Body = body;
		_owned = owned;
	}

	/// <summary>"HTTP/1.1 200 OK" or "ICY 200 OK".</summary>
	public string StatusLine { get; }

	/// <summary>Each header as "Name: value".</summary>
	public List<string> Headers { get; }

	public Stream Body { get; }

	public bool IsIcy => StatusLine.StartsWith("ICY", StringComparison.Ordinal);

	public bool IsPartial => StatusLine.Split(' ').ElementAtOrDefault(1) == "206";

	public string? this[string name] => Headers
		.Where(h => h.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
		.Select(h => h.Substring(name.Length + 1).Trim())
		.FirstOrDefault();

	public void Dispose()
	{
		foreach (var owned in _owned)
		{
			owned.Dispose();
		}
	}

	/// <summary>Sends the GET (Icy-MetaData: 1, the agent, a Range from the offset) and waits for the headers.</summary>
	public static NetConnection? Open(Uri uri, int offset, int timeout, out Errors error)
	{
		var proxy = Bass.GetConfigString(Configuration.NetProxy);
		var agent = Bass.GetConfigString(Configuration.NetAgent) ?? "";
		// An empty proxy setting gives a direct connection here, with the system proxy left
		// unused; the native library treats null as no proxy and an empty string as the system's
		// default proxy.
		var handler = new HttpClientHandler
		{
			AllowAutoRedirect = true,
			UseProxy = !string.IsNullOrEmpty(proxy),
			Proxy = string.IsNullOrEmpty(proxy) ? null : ParseProxy(proxy!),
		};
		var client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
		var request = new HttpRequestMessage(HttpMethod.Get, uri);
		request.Headers.TryAddWithoutValidation("Icy-MetaData", "1");
		request.Headers.TryAddWithoutValidation("User-Agent", agent);
		if (offset > 0)
		{
			request.Headers.TryAddWithoutValidation("Range", $"bytes={offset}-");
		}

		using var connect = new CancellationTokenSource(timeout);
		try
		{
			var response = Task.Run(() => client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, connect.Token)).GetAwaiter().GetResult();
			if (!response.IsSuccessStatusCode)
			{
				response.Dispose();
				client.Dispose();
				error = Errors.FileOpen;
				return null;
			}

			var headers = response.Headers.Concat(response.Content.Headers)
				.SelectMany(h => h.Value.Select(v => $"{h.Key}: {v}"))
				.ToList();
			var statusLine = $"HTTP/{response.Version.Major}.{response.Version.Minor} {(int)response.StatusCode} {response.ReasonPhrase}";
			var body = Task.Run(() => response.Content.ReadAsStreamAsync()).GetAwaiter().GetResult();
			error = Errors.OK;
			return new NetConnection(statusLine, headers, body, body, response, client);
		}
		catch (OperationCanceledException)
		{
			client.Dispose();
			error = Errors.Timeout;
			return null;
		}
		catch (HttpRequestException) when (uri.Scheme == Uri.UriSchemeHttp && string.IsNullOrEmpty(proxy))
		{
			client.Dispose();
			return OpenIcy(uri, offset, agent, connect.Token, out error);
		}
		catch (HttpRequestException)
		{
			client.Dispose();
			error = Errors.FileOpen;
			return null;
		}
	}

	/// <summary>Asks again with HTTP/1.0 over a socket; only an "ICY 200" answer is taken.</summary>
	static NetConnection? OpenIcy(Uri uri, int offset, string agent, CancellationToken token, out Errors error)
	{
		var socket = new TcpClient();
		try
		{
			using (token.Register(socket.Close))
			{
				socket.ConnectAsync(uri.Host, uri.Port).GetAwaiter().GetResult();
				var stream = socket.GetStream();
				var request = $"GET {uri.PathAndQuery} HTTP/1.0\r\nHost: {uri.Authority}\r\nIcy-MetaData: 1\r\nUser-Agent: {agent}\r\n"
					+ (offset > 0 ? $"Range: bytes={offset}-\r\n" : "") + "\r\n";
				var bytes = Encoding.ASCII.GetBytes(request);
				stream.Write(bytes, 0, bytes.Length);

				var lines = new List<string>();
				var line = new List<byte>();
				while (true)
				{
					var next = stream.ReadByte();
					if (next < 0)
					{
						break;
					}

					if (next == '\n')
					{
						var text = Extensions.Latin1.GetString(line.ToArray()).TrimEnd('\r');
						line.Clear();
						if (text.Length == 0)
						{
							break;
						}

						lines.Add(text);
					}
					else
					{
						line.Add((byte)next);
					}
				}

				if (lines.Count == 0 || !lines[0].StartsWith("ICY 200", StringComparison.Ordinal))
				{
					socket.Dispose();
					error = Errors.FileOpen;
					return null;
				}

				error = Errors.OK;
				return new NetConnection(lines[0], lines.Skip(1).ToList(), stream, stream, socket);
			}
		}
		catch (Exception) when (token.IsCancellationRequested)
		{
			socket.Dispose();
			error = Errors.Timeout;
			return null;
		}
		catch (Exception)
		{
			socket.Dispose();
			error = Errors.FileOpen;
			return null;
		}
	}

	/// <summary>Reads "[user:pass@]host:port" (an http:// prefix is allowed).</summary>
	static IWebProxy ParseProxy(string value)
	{
		var uri = new Uri(value.Contains("://") ? value : "http://" + value);
		var proxy = new WebProxy(new Uri($"{uri.Scheme}://{uri.Host}:{uri.Port}"));
		if (!string.IsNullOrEmpty(uri.UserInfo))
		{
			var parts = Uri.UnescapeDataString(uri.UserInfo).Split([':'], 2);
			proxy.Credentials = new NetworkCredential(parts[0], parts.Length > 1 ? parts[1] : "");
		}

		return proxy;
	}
}
