// Stand-in for the BASS audio library's .NET wrapper (ManagedBass), written from the callers in Screamer.Audio.BassAudio.
using ManagedBass.Internal;

namespace ManagedBass;

/// <summary>Streams: user streams fed by a StreamProcedure, and URL streams.</summary>
public static partial class Bass
{
	/// <summary>
	/// Makes a user stream on the current device: when played, <paramref name="Procedure"/> is
	/// asked for samples (16-bit, or float with <see cref="BassFlags.Float"/>) at real-time pace;
	/// with <see cref="BassFlags.Decode"/> it is asked by ChannelGetData instead. Returns 0 with
	/// Init when no device is initialized.
	/// </summary>
	public static int CreateStream(int Frequency, int Channels, BassFlags Flags, StreamProcedure Procedure, IntPtr User = default)
	{
		if (Frequency <= 0 || Channels <= 0 || Procedure is null)
		{
			Fail(Errors.Parameter);
			return 0;
		}

		var device = CurrentDevice;
		if (device < 0)
		{
			return 0;
		}

		return Add(new UserStream(NextHandle(), device, Frequency, Channels, Flags, Procedure, User));
	}

	/// <summary>
	/// Opens an http(s) URL (from byte <paramref name="Offset"/> on, with a Range header) and
	/// returns once the MPEG audio format is known, or 0 with FileOpen (no connection, error
	/// status), Timeout (no answer or no audio within NetTimeOut), FileFormat (no MPEG audio) or
	/// Init (no device). The downloaded audio bytes, without the ICY metadata, are handed in order
	/// to <paramref name="Procedure"/>, which gets a last call with a zero buffer and length 0 when
	/// the download ends (but none after the stream is freed).
	/// </summary>
	public static int CreateStream(string Url, int Offset, BassFlags Flags, DownloadProcedure? Procedure, IntPtr User = default)
	{
		if (Url is null || Offset < 0)
		{
			Fail(Errors.Parameter);
			return 0;
		}

		var device = CurrentDevice;
		if (device < 0)
		{
			return 0;
		}

		var stream = NetStream.Open(NextHandle(), device, Url, Offset, Flags, Procedure, User, out var error);
		if (stream is null)
		{
			Fail(error);
			return 0;
		}

		return Add(stream);
	}

	/// <summary>Frees a stream: it stops, its download ends, its syncs and procedures are no longer called.</summary>
	public static bool StreamFree(int Handle)
	{
		var channel = Find(Handle);
		if (channel is null)
		{
			return false;
		}

		FreeChannel(channel);
		return Succeed();
	}

	/// <summary>Download and decoding positions of a URL stream in bytes; -1 with NotFile for a user stream.</summary>
	public static long StreamGetFilePosition(int Handle, FileStreamPosition Mode = FileStreamPosition.Current) =>
		Find(Handle)?.GetFilePosition(Mode) ?? -1;

	static int Add(Channel channel)
	{
		lock (Gate)
		{
			Channels[channel.Handle] = channel;
		}

		_lastError = Errors.OK;
		return channel.Handle;
	}
}
