// Stand-in for the BASS audio library's .NET wrapper (ManagedBass), written from the callers in Screamer.Audio.BassAudio.
using System.Runtime.InteropServices;
using ManagedBass.Internal;

namespace ManagedBass;

/// <summary>Channels: playback, sample data, levels, format, attributes, tags, syncs and effects.</summary>
public static partial class Bass
{
	/// <summary>Starts a stream on its device; Decode for a decoding channel.</summary>
	public static bool ChannelPlay(int Handle, bool Restart = false) =>
		Find(Handle) is { } channel && channel.Play() && Succeed();

	/// <summary>
	/// Stops a stream. A decoding URL stream ends (ChannelGetData gives -1) and its download
	/// stops. A stream made with AutoFree is freed.
	/// </summary>
	public static bool ChannelStop(int Handle)
	{
		if (Find(Handle) is not { } channel)
		{
			return false;
		}

		channel.Stop();
		return Succeed();
	}

	/// <summary>
	/// Playing or Stopped; Stalled while a URL stream waits for data (before the
	/// pre-buffer is filled, or when it ran dry). A decoding channel is Playing until it ends.
	/// </summary>
	public static PlaybackState ChannelIsActive(int Handle) =>
		Find(Handle)?.State ?? PlaybackState.Stopped;

	/// <summary>
	/// Reads sample data: from a decoding channel the next samples (taken), from a playing one the
	/// newest samples sent to the device (not taken). <paramref name="Length"/> is in bytes, and may
	/// carry <see cref="DataFlags.Float"/>; the data is 32-bit float if so or if the stream was made
	/// with <see cref="BassFlags.Float"/>, else 16-bit. Length 0 (<see cref="DataFlags.Available"/>)
	/// returns the bytes that can be read at once. Returns the bytes written, fewer while a URL
	/// stream is buffering, or -1 (Ended) once a decoding channel has ended.
	/// </summary>
	public static int ChannelGetData(int Handle, IntPtr Buffer, int Length)
	{
		if (Find(Handle) is not { } channel)
		{
			return -1;
		}

		var isFloat = (Length & (int)DataFlags.Float) != 0 || (channel.Flags & BassFlags.Float) != 0;
		var sampleSize = isFloat ? 4 : 2;
		var bytes = Length & 0x0FFFFFFF;
		if (bytes == 0)
		{
			return channel.Available * sampleSize;
		}

		if (Buffer == IntPtr.Zero)
		{
			Fail(Errors.Parameter);
			return -1;
		}

		var count = bytes / sampleSize / channel.Channels * channel.Channels;
		var samples = new float[count];
		var read = channel.Read(samples, count);
		if (read < 0)
		{
			return -1;
		}

		if (isFloat)
		{
			Marshal.Copy(samples, 0, Buffer, read);
		}
		else
		{
			var shorts = new short[read];
			for (var i = 0; i < read; i++)
			{
				shorts[i] = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(samples[i] * 32768)));
			}

			Marshal.Copy(shorts, 0, Buffer, read);
		}

		_lastError = Errors.OK;
		return read * sampleSize;
	}

	/// <summary>As <see cref="ChannelGetData(int, IntPtr, int)"/>, into a float array (Length in bytes).</summary>
	public static int ChannelGetData(int Handle, float[] Buffer, int Length) =>
		WithPinned(Buffer, Buffer.Length * 4, Handle, Length);

	/// <summary>As <see cref="ChannelGetData(int, IntPtr, int)"/>, into a 16-bit array (Length in bytes).</summary>
	public static int ChannelGetData(int Handle, short[] Buffer, int Length) =>
		WithPinned(Buffer, Buffer.Length * 2, Handle, Length);

	/// <summary>
	/// Peak levels of the last 20 milliseconds, 0 to 32768: left in the low word, right in the
	/// high word; -1 on error. Takes the data from a decoding channel.
	/// </summary>
	public static int ChannelGetLevel(int Handle)
	{
		var levels = new float[2];
		if (!ChannelGetLevel(Handle, levels, 0.02f, LevelRetrievalFlags.Stereo))
		{
			return -1;
		}

		static int Word(float level) => (int)Math.Min(32768, Math.Round(level * 32768));
		return Word(levels[0]) | (Word(levels[1]) << 16);
	}

	/// <summary>
	/// Levels (0 to 1) over the last <paramref name="Length"/> seconds (at most 1): one per
	/// channel, or as the flags ask. From a decoding channel that much data is taken; false with
	/// Ended once it has ended.
	/// </summary>
	public static bool ChannelGetLevel(int Handle, float[] Levels, float Length, LevelRetrievalFlags Flags)
	{
		if (Find(Handle) is not { } channel)
		{
			return false;
		}

		if (Length <= 0 || Length > 1 || Levels is null || Levels.Length < channel.LevelCount(Flags))
		{
			return Fail(Errors.Parameter);
		}

		var count = Math.Max(1, (int)(Length * channel.Frequency)) * channel.Channels;
		var samples = new float[count];
		var read = channel.Read(samples, count);
		if (read < 0)
		{
			return false;
		}

		channel.Measure(samples, read, Levels, Flags);
		return Succeed();
	}

	/// <summary>Format of a channel; default (all zero) with Handle when there is no such channel.</summary>
	public static ChannelInfo ChannelGetInfo(int Handle)
	{
		ChannelGetInfo(Handle, out var info);
		return info;
	}

	public static bool ChannelGetInfo(int Handle, out ChannelInfo Info)
	{
		var channel = Find(Handle);
		Info = channel is null ? default : new ChannelInfo(channel.Frequency, channel.Channels, channel.Type);
		return channel is not null;
	}

	/// <summary>An attribute's value, or 0 with Handle when there is no such channel.</summary>
	public static double ChannelGetAttribute(int Handle, ChannelAttribute Attribute)
	{
		ChannelGetAttribute(Handle, Attribute, out var value);
		return value;
	}

	public static bool ChannelGetAttribute(int Handle, ChannelAttribute Attribute, out float Value)
	{
		var channel = Find(Handle);
		Value = channel?.GetAttribute(Attribute) ?? 0;
		return channel is not null;
	}

	/// <summary>Stores an attribute (Bitrate is read-only); Volume and Pan are applied to VolPan levels.</summary>
	public static bool ChannelSetAttribute(int Handle, ChannelAttribute Attribute, float Value) =>
		Find(Handle) is { } channel && channel.SetAttribute(Attribute, Value) && Succeed();

	public static bool ChannelSetAttribute(int Handle, ChannelAttribute Attribute, double Value) =>
		ChannelSetAttribute(Handle, Attribute, (float)Value);

	/// <summary>
	/// Points to a tag of a URL stream, valid until that tag changes or the stream is freed:
	/// HTTP and ICY give a list of "Name: value" strings, each NUL-terminated, ended by an empty
	/// one (HTTP starts with the status line); META gives the last ICY metadata block as one
	/// string. Zero with NotAvailable when the tag is absent (OGG and WMA always are).
	/// </summary>
	public static IntPtr ChannelGetTags(int Handle, TagType Tags) =>
		Find(Handle)?.GetTagPointer(Tags) ?? IntPtr.Zero;

	/// <summary>
	/// Sets a sync (one kind, plus Mixtime or Onetime) and returns its handle; 0 with Parameter for
	/// an unknown kind. <paramref name="Parameter"/> is not used by any kind here.
	/// </summary>
	public static int ChannelSetSync(int Handle, SyncFlags Type, long Parameter, SyncProcedure Procedure, IntPtr User = default)
	{
		if (Find(Handle) is not { } channel)
		{
			return 0;
		}

		if (Procedure is null)
		{
			Fail(Errors.Parameter);
			return 0;
		}

		return channel.AddSync(Type, Procedure, User);
	}

	public static bool ChannelRemoveSync(int Handle, int Sync) =>
		Find(Handle) is { } channel && channel.RemoveSync(Sync);

	/// <summary>Adds an effect and returns its handle. The effect is kept but not applied: the samples go nowhere.</summary>
	public static int ChannelSetFX(int Handle, EffectType Type, int Priority) =>
		Find(Handle)?.AddEffect(Type) ?? 0;

	public static bool ChannelRemoveFX(int Handle, int FX) =>
		Find(Handle) is { } channel && channel.RemoveEffect(FX);

	static int WithPinned(Array buffer, int capacity, int handle, int length)
	{
		if (buffer is null || (length & 0x0FFFFFFF) > capacity)
		{
			Fail(Errors.Parameter);
			return -1;
		}

		var pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
		try
		{
			return ChannelGetData(handle, pin.AddrOfPinnedObject(), length);
		}
		finally
		{
			pin.Free();
		}
	}
}
