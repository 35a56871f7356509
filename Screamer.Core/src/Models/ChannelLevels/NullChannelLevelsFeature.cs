namespace Screamer.Core.Models.ChannelLevels;

/// <summary>
/// Denotes a channel levels feature that is empty.
/// </summary>
public sealed class NullChannelLevelsFeature : IChannelLevelsFeature
{
    /// <summary>
    /// Initialises an instance of <see cref="NullChannelLevelsFeature" />
    /// </summary>
    private NullChannelLevelsFeature() { }

    /// <summary>Gets an empty channel levels feature.</summary>
    public static IChannelLevelsFeature Instance { get; } = new NullChannelLevelsFeature();

    /// <inheritdoc />
    public bool GetCurrent(ref float[] levels) => false;
}
