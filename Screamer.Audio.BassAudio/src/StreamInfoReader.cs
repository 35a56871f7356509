using ManagedBass;
using Screamer.Core.Models;

/// <summary>
/// Reads what a BASS channel plays.
/// </summary>
internal static class StreamInfoReader
{
    /// <summary>
    /// The type and format of the channel, its bitrate in bit/s, its sample rate in Hz and its
    /// channel count; zeros when the channel gives no information.
    /// </summary>
    public static (StreamType Type, StreamFormat Format, int Bitrate, int SampleRate, int Channels) Read(int handle)
    {
        if (!Bass.ChannelGetInfo(handle, out ChannelInfo info))
        {
            return (StreamType.Unknown, StreamFormat.Unknown, 0, 0, 0);
        }

        var (type, format) = info.ChannelType switch
        {
            ChannelType.MP1 or ChannelType.MP2 or ChannelType.MP3 => (StreamType.MPEG, StreamFormat.MPEG),
            ChannelType.OGG => (StreamType.Ogg, StreamFormat.Ogg),
            ChannelType.AAC => (StreamType.Aac, StreamFormat.Aac),
            ChannelType.MP4 => (StreamType.Aac, StreamFormat.HeAac),
            ChannelType.WMA => (StreamType.WMA, StreamFormat.WMA),
            _ => (StreamType.Unknown, StreamFormat.Unknown),
        };

        // BASS gives the bitrate in kbit/s.
        var bitrate = (int)(Bass.ChannelGetAttribute(handle, ChannelAttribute.Bitrate) * 1000);
        return (type, format, bitrate, info.Frequency, info.Channels);
    }
}
