namespace Screamer.Core.Services.Protocols.Ogg;

public readonly partial struct OggPage
{
    /// <summary>
    /// Length of the page body: the sum of the lacing values that follow the fixed header, one per segment.
    /// </summary>
    private static int Parse(ReadOnlySpan<byte> span, byte pageSegments)
    {
        int bodyLength = 0;
        foreach (byte lacingValue in span.Slice(MinPageLength, pageSegments))
        {
            bodyLength += lacingValue;
        }

        return bodyLength;
    }
}
