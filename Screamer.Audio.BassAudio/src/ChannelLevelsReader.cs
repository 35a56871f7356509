using Screamer.Core.Models.ChannelLevels;

internal sealed partial class ChannelLevelsReader : IChannelLevelsFeature
{
    private readonly PlaybackSession _fwd;

    public ChannelLevelsReader(PlaybackSession fwd)
    {
        _fwd = fwd;
    }

    /// <summary>
    /// Reads from the output stream, not the decoding one, so levels reflect what is being played.
    /// </summary>
    public bool GetCurrent(ref float[]? levels) =>
        GetCurrent(_fwd.GetNativeStreamHandle(), ref levels);
}
