// Stand-in for the BASS audio library's .NET wrapper (ManagedBass), written from the callers in Screamer.Audio.BassAudio.
using System.Runtime.InteropServices;
using NLayer;

namespace ManagedBass.Internal;

/// <summary>
/// A URL stream: downloads over HTTP with <c>Icy-MetaData: 1</c>, hands the audio bytes to the
/// DOWNLOADPROC, takes the in-stream ICY metadata out as the META tag, and decodes the MPEG audio
/// with NLayer into a buffer of at most NetBufferLength milliseconds, which the reader drains.
/// </summary>
sealed class NetStream : Channel
{
	/// <summary>How far to search for MPEG frames before the data counts as not MPEG audio.</summary>
	const int SearchLimit = 256 * 1024;

	readonly DownloadProcedure? _procedure;
	readonly IntPtr _user;
	readonly NetConnection _connection;
	readonly CancellationTokenSource _cancel = new();
	readonly TaskCompletionSource<bool> _formatFound = new();
	readonly SemaphoreSlim _room = new(0);
	readonly MpegFrameReader _reader = new();
	readonly MpegFrameDecoder _decoder = new();
	readonly SampleQueue _samples = new();
	readonly float[] _frameSamples = new float[1152 * 2];
	readonly byte[]? _httpTags;
	readonly byte[]? _icyTags;
	readonly long _contentLength;
	readonly int _metaInterval;
	readonly int _bufferLength;
	readonly int _preBuffer;
	readonly int _readTimeout;

	byte[]? _meta;
	int _frequency;
	int _channels;
	ChannelType _type;
	int _capacity;
	int _preBufferSamples;
	long _downloaded;
	long _decodedBytes;
	long _decodedSamples;
	long _bitRateSum;
	long _frames;
	bool _connected = true;
	bool _downloadEnded;
	bool _buffering = true;
	bool _stalled;
	bool _ended;

	// ICY metadata parsing: audio bytes left before the next length byte, and the block being read.
	int _audioLeft;
	int _metaLeft = -1;
	readonly List<byte> _metaBlock = [];

	NetStream(int handle, int device, BassFlags flags, DownloadProcedure? procedure, IntPtr user, NetConnection connection, long offset)
		: base(handle, device, flags)
	{
		_procedure = procedure;
		_user = user;
		_connection = connection;
		// A server that ignores the Range header answers 200 with the whole file.
		_downloaded = connection.IsPartial ? offset : 0;
		_contentLength = long.TryParse(connection["Content-Length"], out var length) ? _downloaded + length : -1;
		_bufferLength = Bass.GetConfig(Configuration.NetBufferLength);
		_preBuffer = Bass.GetConfig(Configuration.NetPreBuffer);
		_readTimeout = Bass.GetConfig(Configuration.NetReadTimeOut);

		// As the native library: a Shoutcast "ICY 200" answer gives ICY tags and no HTTP tags. An
		// HTTP answer gives HTTP tags, and here also its icy-* headers as ICY tags.
		var all = ToTagBlock(new[] { connection.StatusLine }.Concat(connection.Headers));
		var icy = connection.Headers.Where(h => h.StartsWith("icy-", StringComparison.OrdinalIgnoreCase)).ToList();
		_httpTags = connection.IsIcy ? null : all;
		_icyTags = connection.IsIcy ? all : icy.Count > 0 ? ToTagBlock(icy) : null;

		if (int.TryParse(connection["icy-metaint"], out var interval) && interval > 0)
		{
			_metaInterval = interval;
			_audioLeft = interval;
		}
	}

	bool PreBuffered
	{
		get
		{
			lock (Gate)
			{
				return _samples.Count >= _preBufferSamples || _downloadEnded || _ended;
			}
		}
	}

	public override int Frequency => _frequency;
	public override int Channels => _channels;
	public override ChannelType Type => _type;

	public override float Bitrate
	{
		get
		{
			lock (Gate)
			{
				return _frames == 0 ? 0 : (float)Math.Round(_bitRateSum / (double)_frames / 1000);
			}
		}
	}

	protected override PlaybackState DecodeState
	{
		get
		{
			lock (Gate)
			{
				return _ended ? PlaybackState.Stopped : _buffering ? PlaybackState.Stalled : PlaybackState.Playing;
			}
		}
	}

	public override int Available
	{
		get
		{
			if (!IsDecode)
			{
				return base.Available;
			}

			lock (Gate)
			{
				return _buffering ? 0 : _samples.Count;
			}
		}
	}

	/// <summary>
	/// Connects, starts the download and waits until the MPEG format is known, all within
	/// NetTimeOut. Returns null with the error set when that fails.
	/// </summary>
	public static NetStream? Open(int handle, int device, string url, int offset, BassFlags flags, DownloadProcedure? procedure, IntPtr user, out Errors error)
	{
		if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
		{
			error = Errors.FileOpen;
			return null;
		}

		var timeout = Bass.GetConfig(Configuration.NetTimeOut);
		var deadline = DateTime.UtcNow.AddMilliseconds(timeout);
		var connection = NetConnection.Open(uri, offset, timeout, out error);
		if (connection is null)
		{
			return null;
		}

		var stream = new NetStream(handle, device, flags, procedure, user, connection, offset);
		_ = Task.Run(stream.DownloadAsync);

		var left = deadline - DateTime.UtcNow;
		var found = stream._formatFound.Task.Wait(left > TimeSpan.Zero ? left : TimeSpan.Zero);
		if (found && stream._formatFound.Task.Result)
		{
			// As the native library, the stream is handed out once its buffer is pre-filled.
			while (!stream.PreBuffered && DateTime.UtcNow < deadline)
			{
				Thread.Sleep(10);
			}

			error = Errors.OK;
			return stream;
		}

		stream.Free();
		error = found ? Errors.FileFormat : Errors.Timeout;
		return null;
	}

	protected override int Produce(float[] target, int count)
	{
		var resumed = false;
		var stalled = false;
		int read;
		lock (Gate)
		{
			if (_ended)
			{
				return -1;
			}

			if (_buffering && (_samples.Count >= _preBufferSamples || _downloadEnded))
			{
				_buffering = false;
				resumed = _stalled;
				_stalled = false;
			}

			read = _buffering ? 0 : _samples.Read(target, count);
			if (read == 0 && count > 0 && !_buffering)
			{
				if (_downloadEnded)
				{
					_ended = true;
					read = -1;
				}
				else
				{
					_buffering = _stalled = stalled = true;
				}
			}
		}

		if (_room.CurrentCount == 0)
		{
			_room.Release();
		}

		if (resumed)
		{
			Fire(SyncFlags.Stalled, 1);
		}

		if (stalled)
		{
			Fire(SyncFlags.Stalled, 0);
		}

		return read;
	}

	public override byte[]? GetTag(TagType type)
	{
		lock (Gate)
		{
			return type switch
			{
				TagType.HTTP => _httpTags,
				TagType.ICY => _icyTags,
				TagType.META => _meta,
				_ => null,
			};
		}
	}

	public override long GetFilePosition(FileStreamPosition mode)
	{
		lock (Gate)
		{
			// The decoder's place: bytes taken into frames, less the share of decoded samples not yet read.
			var current = _downloaded - _reader.Pending
				- (_decodedSamples == 0 ? 0 : (long)(_samples.Count * (double)_decodedBytes / _decodedSamples));
			return mode switch
			{
				FileStreamPosition.Current => current,
				FileStreamPosition.Download => _downloaded,
				FileStreamPosition.End => _contentLength >= 0 ? _contentLength : _downloaded,
				FileStreamPosition.Buffer => _downloaded - current,
				_ => _connected ? 1 : 0,
			};
		}
	}

	protected override void StopDecoding()
	{
		lock (Gate)
		{
			_ended = true;
		}

		_cancel.Cancel();
	}

	protected override void Release()
	{
		_cancel.Cancel();
		_connection.Dispose();
		_formatFound.TrySetResult(false);
	}

	async Task DownloadAsync()
	{
		var buffer = new byte[16384];
		try
		{
			var body = _connection.Body;
			while (true)
			{
				int read;
				using (var wait = CancellationTokenSource.CreateLinkedTokenSource(_cancel.Token))
				{
					if (_readTimeout > 0)
					{
						wait.CancelAfter(_readTimeout);
					}

					read = await body.ReadAsync(buffer, 0, buffer.Length, wait.Token).ConfigureAwait(false);
				}

				if (read == 0)
				{
					break;
				}

				Receive(buffer, read);
				while (!_cancel.IsCancellationRequested && IsFull())
				{
					await _room.WaitAsync(100, _cancel.Token).ConfigureAwait(false);
				}
			}
		}
		catch (Exception)
		{
			// A cancelled, timed-out or broken download ends like a finished one.
		}

		lock (Gate)
		{
			_connected = false;
			_downloadEnded = true;
		}

		_formatFound.TrySetResult(false);
		lock (CallbackGate)
		{
			if (IsFreed)
			{
				return;
			}

			_procedure?.Invoke(IntPtr.Zero, 0, _user);
		}

		Fire(SyncFlags.Downloaded, 0);
	}

	bool IsFull()
	{
		lock (Gate)
		{
			return _capacity > 0 && _samples.Count >= _capacity;
		}
	}

	/// <summary>Splits the body into audio and ICY metadata blocks (a length byte times 16, every icy-metaint audio bytes).</summary>
	void Receive(byte[] buffer, int count)
	{
		var at = 0;
		while (at < count)
		{
			if (_metaInterval == 0)
			{
				Audio(buffer, at, count - at);
				return;
			}

			if (_metaLeft < 0 && _audioLeft > 0)
			{
				var take = Math.Min(_audioLeft, count - at);
				Audio(buffer, at, take);
				_audioLeft -= take;
				at += take;
			}
			else if (_metaLeft < 0)
			{
				_metaLeft = buffer[at++] * 16;
				_metaBlock.Clear();
				if (_metaLeft == 0)
				{
					_metaLeft = -1;
					_audioLeft = _metaInterval;
				}
			}
			else
			{
				var take = Math.Min(_metaLeft, count - at);
				_metaBlock.AddRange(new ArraySegment<byte>(buffer, at, take));
				_metaLeft -= take;
				at += take;
				if (_metaLeft == 0)
				{
					_metaLeft = -1;
					_audioLeft = _metaInterval;
					Metadata(_metaBlock.TakeWhile(b => b != 0).ToArray());
				}
			}
		}
	}

	void Metadata(byte[] text)
	{
		lock (Gate)
		{
			if (text.Length == 0 || (_meta is not null && _meta.Take(_meta.Length - 2).SequenceEqual(text)))
			{
				return;
			}

			_meta = [.. text, 0, 0];
		}

		Fire(SyncFlags.MetadataReceived, 0);
	}

	/// <summary>Hands audio bytes to the DOWNLOADPROC, then cuts and decodes whole frames.</summary>
	void Audio(byte[] buffer, int offset, int count)
	{
		lock (CallbackGate)
		{
			if (IsFreed)
			{
				return;
			}

			if (_procedure is not null)
			{
				var pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
				try
				{
					_procedure(pin.AddrOfPinnedObject() + offset, count, _user);
				}
				finally
				{
					pin.Free();
				}
			}
		}

		var formatFound = false;
		lock (Gate)
		{
			_downloaded += count;
			_reader.Append(buffer, offset, count);
			while (_reader.Next() is { } frame)
			{
				if (_frequency == 0)
				{
					SetFormat(frame);
					formatFound = true;
				}

				_decodedBytes += frame.FrameLength;
				_bitRateSum += frame.BitRate;
				_frames++;
				if (frame.IsInfoFrame)
				{
					continue;
				}

				int decoded;
				try
				{
					decoded = _decoder.DecodeFrame(frame, _frameSamples, 0);
				}
				catch (Exception)
				{
					// A damaged frame is skipped.
					continue;
				}

				_samples.Write(_frameSamples, decoded);
				_decodedSamples += decoded;
			}
		}

		if (formatFound)
		{
			_formatFound.TrySetResult(true);
		}
		else if (_frequency == 0 && _reader.Dropped > SearchLimit)
		{
			_formatFound.TrySetResult(false);
		}
	}

	void SetFormat(MpegFrame frame)
	{
		_frequency = frame.SampleRate;
		_channels = frame.Channels;
		_type = frame.Layer switch
		{
			MpegLayer.LayerI => ChannelType.MP1,
			MpegLayer.LayerII => ChannelType.MP2,
			_ => ChannelType.MP3,
		};
		var samplesPerSecond = _frequency * _channels;
		_capacity = Math.Max((int)((long)samplesPerSecond * _bufferLength / 1000), 1152 * 2);
		_preBufferSamples = (int)((long)_capacity * Math.Min(Math.Max(_preBuffer, 0), 100) / 100);
	}

	static byte[] ToTagBlock(IEnumerable<string> lines)
	{
		var bytes = new List<byte>();
		foreach (var line in lines)
		{
			bytes.AddRange(Extensions.Latin1.GetBytes(line));
			bytes.Add(0);
		}

		bytes.Add(0);
		return bytes.ToArray();
	}
}
