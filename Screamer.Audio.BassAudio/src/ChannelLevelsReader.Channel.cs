using ManagedBass;

internal sealed partial class ChannelLevelsReader
{
    /// <summary>Length of the level measurement, in seconds.</summary>
    private const float LevelLength = 0.05f;

    /// <summary>
    /// Peak levels of the left and right channel, from 0 to 1; false when the stream gives none.
    /// </summary>
    private static bool GetCurrent(int handle, ref float[]? levels)
    {
        levels ??= new float[2];
        return handle != 0 && Bass.ChannelGetLevel(handle, levels, LevelLength, LevelRetrievalFlags.Stereo);
    }
}
