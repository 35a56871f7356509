// Stand-in for the BASS audio library's .NET wrapper (ManagedBass), written from the callers in Screamer.Audio.BassAudio.
namespace ManagedBass;

/// <summary>Format of a channel as reported by <see cref="Bass.ChannelGetInfo(int)"/>.</summary>
public readonly struct ChannelInfo
{
	internal ChannelInfo(int frequency, int channels, ChannelType channelType)
	{
		Frequency = frequency;
		Channels = channels;
		ChannelType = channelType;
	}

	/// <summary>Sample rate in Hz.</summary>
	public int Frequency { get; }

	/// <summary>Number of channels (1 mono, 2 stereo).</summary>
	public int Channels { get; }

	public ChannelType ChannelType { get; }
}
