/*
 * Reports current channel levels for the session's native stream, fetching its handle anew on
 * every call.
 */
using Screamer.Core.Models.ChannelLevels;

internal sealed partial class ChannelLevelsReader : IChannelLevelsFeature
{
    private readonly PlaybackSession _session;

    public ChannelLevelsReader(PlaybackSession session)
    {
        _session = session;
    }

    public bool GetCurrent(ref float[]? levels) =>
        GetCurrent(_session.GetNativeStreamHandle(), ref levels);
}
