// Stand-in for the BASS audio library's .NET wrapper (ManagedBass), written from the callers in Screamer.Audio.BassAudio.
using System.Runtime.InteropServices;

namespace ManagedBass.Internal;

/// <summary>A stream whose samples come from a <see cref="StreamProcedure"/>.</summary>
sealed class UserStream(int handle, int device, int frequency, int channels, BassFlags flags, StreamProcedure procedure, IntPtr user)
	: Channel(handle, device, flags)
{
	const int EndFlag = unchecked((int)0x80000000);

	IntPtr _native;
	int _nativeSize;
	byte[] _zeros = [];
	short[] _shorts = [];
	bool _procedureEnded;
	bool _inProcedure;
	bool _released;

	public override int Frequency => frequency;
	public override int Channels => channels;
	public override ChannelType Type => ChannelType.Stream;
	protected override PlaybackState DecodeState => _procedureEnded ? PlaybackState.Stopped : PlaybackState.Playing;

	/// <summary>Hands the procedure a zeroed native buffer in the stream's format and reads back what it wrote.</summary>
	protected override int Produce(float[] target, int count)
	{
		if (_procedureEnded)
		{
			return -1;
		}

		var isFloat = (Flags & BassFlags.Float) != 0;
		var bytes = count * (isFloat ? 4 : 2);
		if (_nativeSize < bytes)
		{
			Marshal.FreeHGlobal(_native);
			_native = Marshal.AllocHGlobal(bytes);
			_nativeSize = bytes;
			_zeros = new byte[bytes];
		}

		Marshal.Copy(_zeros, 0, _native, bytes);
		int result;
		_inProcedure = true;
		try
		{
			result = procedure(Handle, _native, bytes, user);
		}
		finally
		{
			_inProcedure = false;
		}

		if (_released)
		{
			// The procedure freed its own stream.
			Release();
			return -1;
		}

		_procedureEnded = (result & EndFlag) != 0;
		var written = Math.Min(result & ~EndFlag, bytes);
		var samples = written / (isFloat ? 4 : 2);
		if (isFloat)
		{
			Marshal.Copy(_native, target, 0, samples);
		}
		else
		{
			if (_shorts.Length < samples)
			{
				_shorts = new short[samples];
			}

			Marshal.Copy(_native, _shorts, 0, samples);
			for (var i = 0; i < samples; i++)
			{
				target[i] = _shorts[i] / 32768f;
			}
		}

		return samples == 0 && _procedureEnded ? -1 : samples;
	}

	/// <summary>Frees the native buffer, or, when the procedure is running (and freed its own stream), once it returns.</summary>
	protected override void Release()
	{
		_released = true;
		if (_inProcedure)
		{
			return;
		}

		Marshal.FreeHGlobal(_native);
		_native = IntPtr.Zero;
		_nativeSize = 0;
	}
}
