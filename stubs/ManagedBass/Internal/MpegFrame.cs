// Stand-in for the BASS audio library's .NET wrapper (ManagedBass), written from the callers in Screamer.Audio.BassAudio.
using NLayer;

namespace ManagedBass.Internal;

/// <summary>One whole MPEG audio frame, handed to NLayer's frame decoder.</summary>
sealed class MpegFrame : IMpegFrame
{
	static readonly int[][] BitRates =
	[
		[0, 32, 64, 96, 128, 160, 192, 224, 256, 288, 320, 352, 384, 416, 448],	// MPEG-1 layer I
		[0, 32, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 384],	// MPEG-1 layer II
		[0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320],	// MPEG-1 layer III
		[0, 32, 48, 56, 64, 80, 96, 112, 128, 144, 160, 176, 192, 224, 256],	// MPEG-2/2.5 layer I
		[0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160],	// MPEG-2/2.5 layers II and III
	];

	static readonly int[][] SampleRates =
	[
		[44100, 48000, 32000],
		[22050, 24000, 16000],
		[11025, 12000, 8000],
	];

	readonly byte[] _data;
	int _bitPosition;

	MpegFrame(byte[] data, MpegVersion version, MpegLayer layer, int bitRateIndex, int sampleRateIndex, int frameLength)
	{
		_data = data;
		Version = version;
		Layer = layer;
		BitRateIndex = bitRateIndex;
		SampleRateIndex = sampleRateIndex;
		FrameLength = frameLength;
		Reset();
	}

	public MpegVersion Version { get; }
	public MpegLayer Layer { get; }
	public int BitRateIndex { get; }
	public int SampleRateIndex { get; }
	public int FrameLength { get; }
	public bool HasCrc => (_data[1] & 1) == 0;
	public MpegChannelMode ChannelMode => (MpegChannelMode)(_data[3] >> 6);
	public int ChannelModeExtension => (_data[3] >> 4) & 3;
	public bool IsCopyrighted => (_data[3] & 8) != 0;
	public bool IsCorrupted => false;
	public int Channels => ChannelMode == MpegChannelMode.Mono ? 1 : 2;
	public int BitRate => BitRates[TableRow(Version, Layer)][BitRateIndex] * 1000;
	public int SampleRate => SampleRates[VersionRow(Version)][SampleRateIndex];

	public int SampleCount => Layer switch
	{
		MpegLayer.LayerI => 384,
		MpegLayer.LayerIII when Version != MpegVersion.Version1 => 576,
		_ => 1152,
	};

	/// <summary>True for the Xing/Info header frame an encoder puts first, which holds no audio.</summary>
	public bool IsInfoFrame
	{
		get
		{
			if (Layer != MpegLayer.LayerIII)
			{
				return false;
			}

			var sideInfo = Version == MpegVersion.Version1
				? (Channels == 1 ? 17 : 32)
				: (Channels == 1 ? 9 : 17);
			// Encoders put the tag right after the side information, some counting a checksum.
			return HasTag(4 + sideInfo) || (HasCrc && HasTag(6 + sideInfo));
		}
	}

	bool HasTag(int at)
	{
		if (at + 4 > _data.Length)
		{
			return false;
		}

		var tag = Extensions.Latin1.GetString(_data, at, 4);
		return tag is "Xing" or "Info";
	}

	/// <summary>Rewinds the bit reader to the first bit after the header and its checksum.</summary>
	public void Reset() => _bitPosition = (4 + (HasCrc ? 2 : 0)) * 8;

	public int ReadBits(int bitCount)
	{
		var value = 0;
		for (var i = 0; i < bitCount; i++)
		{
			var index = _bitPosition >> 3;
			var bit = index < _data.Length ? (_data[index] >> (7 - (_bitPosition & 7))) & 1 : 0;
			value = (value << 1) | bit;
			_bitPosition++;
		}

		return value;
	}

	/// <summary>Same version, layer, sample rate and channel count: frames of one stream.</summary>
	public bool Matches(MpegFrame other) =>
		other.Version == Version && other.Layer == Layer && other.SampleRateIndex == SampleRateIndex && other.Channels == Channels;

	/// <summary>
	/// Reads the 4-byte header at <paramref name="offset"/> and returns the frame length in bytes,
	/// or 0 when there is no valid header there (free-format bitrates are not supported).
	/// </summary>
	public static int ReadLength(byte[] buffer, int offset, out MpegVersion version, out MpegLayer layer, out int bitRateIndex, out int sampleRateIndex)
	{
		version = MpegVersion.Unknown;
		layer = MpegLayer.Unknown;
		bitRateIndex = (buffer[offset + 2] >> 4) & 15;
		sampleRateIndex = (buffer[offset + 2] >> 2) & 3;
		if (buffer[offset] != 0xFF || (buffer[offset + 1] & 0xE0) != 0xE0)
		{
			return 0;
		}

		version = ((buffer[offset + 1] >> 3) & 3) switch
		{
			3 => MpegVersion.Version1,
			2 => MpegVersion.Version2,
			0 => MpegVersion.Version25,
			_ => MpegVersion.Unknown,
		};
		layer = ((buffer[offset + 1] >> 1) & 3) switch
		{
			3 => MpegLayer.LayerI,
			2 => MpegLayer.LayerII,
			1 => MpegLayer.LayerIII,
			_ => MpegLayer.Unknown,
		};
		if (version == MpegVersion.Unknown || layer == MpegLayer.Unknown || bitRateIndex is 0 or 15 || sampleRateIndex == 3 || (buffer[offset + 3] & 3) == 2)
		{
			return 0;
		}

		var bitRate = BitRates[TableRow(version, layer)][bitRateIndex] * 1000;
		var sampleRate = SampleRates[VersionRow(version)][sampleRateIndex];
		var padding = (buffer[offset + 2] >> 1) & 1;
		return layer switch
		{
			MpegLayer.LayerI => (12 * bitRate / sampleRate + padding) * 4,
			MpegLayer.LayerIII when version != MpegVersion.Version1 => 72 * bitRate / sampleRate + padding,
			_ => 144 * bitRate / sampleRate + padding,
		};
	}

	/// <summary>Copies the frame at <paramref name="offset"/>, whose header must be valid.</summary>
	public static MpegFrame Copy(byte[] buffer, int offset)
	{
		var length = ReadLength(buffer, offset, out var version, out var layer, out var bitRateIndex, out var sampleRateIndex);
		var data = new byte[length];
		Buffer.BlockCopy(buffer, offset, data, 0, length);
		return new MpegFrame(data, version, layer, bitRateIndex, sampleRateIndex, length);
	}

	static int VersionRow(MpegVersion version) => version switch
	{
		MpegVersion.Version1 => 0,
		MpegVersion.Version2 => 1,
		_ => 2,
	};

	static int TableRow(MpegVersion version, MpegLayer layer) => version == MpegVersion.Version1
		? (int)layer - 1
		: (layer == MpegLayer.LayerI ? 3 : 4);
}
