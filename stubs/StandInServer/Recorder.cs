// Stand-in for the outside servers (station directory, presets, image search, radio streams,
// log sink, upgrade feed), written from the program's callers.
using System.Text.Json;

namespace StandInServer;

/// <summary>One POST that arrived: a station health report or an error-report batch.</summary>
/// <param name="Body">The body as JSON when it parses, otherwise null (see <paramref name="Text"/>).</param>
/// <param name="Text">The body as text when it is not JSON, otherwise null.</param>
public sealed record RecordedPost(string? StationId, DateTime ReceivedAt, string? ContentType, long Length, JsonElement? Body, string? Text);

/// <summary>Keeps what was posted, for GET /recorded and for tests that hold the app.</summary>
public sealed class Recorder
{
    private readonly Lock _gate = new();
    private readonly List<RecordedPost> _health = [];
    private readonly List<RecordedPost> _logs = [];

    public IReadOnlyList<RecordedPost> Health { get { lock (_gate) return _health.ToArray(); } }

    public IReadOnlyList<RecordedPost> Logs { get { lock (_gate) return _logs.ToArray(); } }

    public void Clear()
    {
        lock (_gate)
        {
            _health.Clear();
            _logs.Clear();
        }
    }

    internal async Task<RecordedPost> AddAsync(HttpRequest request, string? stationId)
    {
        using var reader = new StreamReader(request.Body);
        var text = await reader.ReadToEndAsync();
        JsonElement? body = null;
        try
        {
            using var document = JsonDocument.Parse(text);
            body = document.RootElement.Clone();
        }
        catch (JsonException)
        {
        }

        var post = new RecordedPost(stationId, DateTime.UtcNow, request.ContentType, System.Text.Encoding.UTF8.GetByteCount(text), body, body is null ? text : null);
        lock (_gate)
        {
            (stationId is null ? _logs : _health).Add(post);
        }

        return post;
    }
}
