// Stand-in for the outside servers (station directory, presets, image search, radio streams,
// log sink, upgrade feed), written from the program's callers.
// A radio stream: data/tone.mp3 (5 s, 128 kbps CBR, 44.1 kHz stereo) looped, with ICY metadata
// interleaved when the client asks for it with "Icy-MetaData: 1".
using System.Diagnostics;
using System.Text;

namespace StandInServer;

/// <summary>A stream from data/streams.json; each loop of the MP3 plays the next title.</summary>
public sealed record StreamInfo(string Name, string IcyName, string Genre, IReadOnlyList<string> Titles);

public static class IcyStream
{
    public const int MetaInt = 16000;
    public const int Bitrate = 128;
    private const int BytesPerSecond = Bitrate * 1000 / 8;
    private const int Burst = BytesPerSecond * 2;
    private const int Chunk = 4000;
    private const int MaxSeconds = 3600;

    /// <summary>
    /// Writes the stream until the client goes, the server stops, <paramref name="loops"/> loops
    /// are sent (0: up to an hour). After a 2 s burst it is paced at the bitrate.
    /// </summary>
    public static async Task ServeAsync(HttpContext context, StreamInfo info, byte[] mp3, int loops, CancellationToken stopping)
    {
        var response = context.Response;
        var withMeta = context.Request.Headers["Icy-MetaData"].ToString().Trim() == "1";

        response.ContentType = "audio/mpeg";
        response.Headers.CacheControl = "no-cache";
        response.Headers["icy-name"] = info.IcyName;
        response.Headers["icy-genre"] = info.Genre;
        response.Headers["icy-br"] = Bitrate.ToString();
        if (withMeta)
        {
            response.Headers["icy-metaint"] = MetaInt.ToString();
        }

        using var cancel = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, stopping);
        var token = cancel.Token;
        var maxLoops = loops > 0 ? loops : MaxSeconds * BytesPerSecond / mp3.Length;
        var clock = Stopwatch.StartNew();
        long sent = 0;
        var untilMeta = MetaInt;

        try
        {
            await response.StartAsync(token);
            for (var loop = 0; loop < maxLoops; loop++)
            {
                var block = MetaBlock(info.Titles.Count > 0 ? info.Titles[loop % info.Titles.Count] : string.Empty);
                for (var offset = 0; offset < mp3.Length; offset += Chunk)
                {
                    var wait = TimeSpan.FromSeconds((double)(sent - Burst) / BytesPerSecond) - clock.Elapsed;
                    if (wait > TimeSpan.Zero)
                    {
                        await Task.Delay(wait, token);
                    }

                    var audio = mp3.AsMemory(offset, Math.Min(Chunk, mp3.Length - offset));
                    sent += audio.Length;
                    while (withMeta && audio.Length >= untilMeta)
                    {
                        await response.Body.WriteAsync(audio[..untilMeta], token);
                        await response.Body.WriteAsync(block, token);
                        audio = audio[untilMeta..];
                        untilMeta = MetaInt;
                    }

                    await response.Body.WriteAsync(audio, token);
                    untilMeta -= audio.Length;
                    await response.Body.FlushAsync(token);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (IOException)
        {
        }
    }

    /// <summary>
    /// "StreamTitle='…';" padded with zeros to a multiple of 16 bytes, after one byte holding
    /// that length / 16.
    /// </summary>
    public static byte[] MetaBlock(string title)
    {
        var text = Encoding.UTF8.GetBytes($"StreamTitle='{title}';");
        var blocks = Math.Min((text.Length + 15) / 16, 255);
        var result = new byte[1 + blocks * 16];
        result[0] = (byte)blocks;
        text.AsSpan(0, Math.Min(text.Length, blocks * 16)).CopyTo(result.AsSpan(1));
        return result;
    }
}
