// Stand-in for the outside servers (station directory, presets, image search, radio streams,
// log sink, upgrade feed), written from the program's callers.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace StandInServer;

/// <summary>
/// Builds the stand-in server with all its routes and the data in AppContext.BaseDirectory/data.
/// A test: <c>var app = StandInApp.Create("http://127.0.0.1:0"); await app.StartAsync();</c>
/// then <c>StandInApp.BaseAddress(app)</c>; what was posted is in
/// <c>app.Services.GetRequiredService&lt;Recorder&gt;()</c>.
/// </summary>
public static class StandInApp
{
    public const string DefaultUrl = "http://127.0.0.1:5080";

    /// <summary>camelCase names, ISO dates, nulls left out.</summary>
    public static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = true,
    };

    /// <summary>The address the started app listens on, such as http://127.0.0.1:41234.</summary>
    public static Uri BaseAddress(WebApplication app) => new(app.Urls.First());

    /// <summary>
    /// Only the port of <paramref name="url"/> is used (0 picks a free one): the server always
    /// listens on 127.0.0.1.
    /// </summary>
    public static WebApplication Create(string url, string? dataDirectory = null)
    {
        var data = dataDirectory ?? Path.Combine(AppContext.BaseDirectory, "data");
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseSetting(WebHostDefaults.ServerUrlsKey, string.Empty);
        builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, new Uri(url).Port));
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.Configure<HostOptions>(options => options.ShutdownTimeout = TimeSpan.FromSeconds(5));
        builder.Services.AddSingleton<Recorder>();

        var app = builder.Build();
        var recorder = app.Services.GetRequiredService<Recorder>();
        var stopping = app.Lifetime.ApplicationStopping;
        var stations = new StationDirectory(Path.Combine(data, "stations.json"), TruncateToSeconds(DateTime.UtcNow));
        var streams = JsonSerializer.Deserialize<List<StreamInfo>>(File.ReadAllText(Path.Combine(data, "streams.json")), JsonOptions)!
            .ToDictionary(s => s.Name);
        var playlists = JsonSerializer.Deserialize<Dictionary<string, List<string>>>(File.ReadAllText(Path.Combine(data, "playlists.json")), JsonOptions)!;
        var presets = File.ReadAllText(Path.Combine(data, "presets-v2.json"));
        var presetsVersion = JsonNode.Parse(presets)!["version"]!.GetValue<int>();
        var mp3 = File.ReadAllBytes(Path.Combine(data, "tone.mp3"));
        var images = Directory.GetFiles(Path.Combine(data, "images")).Select(Path.GetFileName).Order().ToArray();

        app.MapGet("/", () => Results.Text(
            "Stand-in server: /api/stations, /presets/presets-v2.json, /search, /images/{name}, /streams/{name}, "
            + "/playlists/{name}.(pls|m3u|asx|txt), POST /logs, /upgrade/RELEASES, /recorded\n"));

        // 1. Station directory API.
        app.MapGet("/api/stations", (HttpContext context, string? updatedSince) =>
        {
            if (updatedSince is null)
            {
                return Json(context, stations.All());
            }

            // A '+' of an offset left unescaped in the query arrives as a space.
            return DateTimeOffset.TryParse(updatedSince.Replace(' ', '+'), System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AssumeUniversal, out var since)
                ? Json(context, stations.UpdatedSince(since.UtcDateTime))
                : Results.BadRequest("updatedSince is not an ISO date-time");
        });
        app.MapGet("/api/stations/latest", (HttpContext context) => Json(context, stations.Latest()));
        app.MapPost("/api/stations/{id}/health", async (HttpContext context, string id) =>
        {
            await recorder.AddAsync(context.Request, id);
            return Results.Text("{}", "application/json");
        });

        // 2. Presets list (v2 JSON); /presets/version is the same version number as plain text.
        app.MapGet("/presets/presets-v2.json", (HttpContext context) => Results.Text(WithBase(context, presets), "application/json"));
        app.MapGet("/presets/version", () => Results.Text(presetsVersion.ToString(), "text/plain"));

        // 3. Image search page and its images.
        app.MapGet("/search", (HttpContext context, string? q) =>
        {
            var query = (q ?? string.Empty).Replace("\"", string.Empty).Trim();
            var html = new StringBuilder();
            html.Append("<!doctype html>\n<html><head><title>").Append(WebUtility.HtmlEncode(query)).Append(" - image search</title></head><body>\n");
            for (var i = 0; i < images.Length; i++)
            {
                html.Append("<div class=\"result\"><img class=\"result-image\" src=\"").Append(BaseOf(context)).Append("/images/").Append(images[i])
                    .Append("\" alt=\"").Append(WebUtility.HtmlEncode(query)).Append(" cover ").Append(i + 1).Append("\"></div>\n");
            }

            html.Append("</body></html>\n");
            return Results.Content(html.ToString(), "text/html; charset=utf-8");
        });
        app.MapGet("/images/{name}", (string name) =>
            images.Contains(name)
                ? Results.File(Path.Combine(data, "images", name), name.EndsWith(".png", StringComparison.Ordinal) ? "image/png" : "image/jpeg")
                : Results.NotFound());

        // 4. Radio streams. /streams/offline is unreachable. ?loops=N ends after N loops of the
        // MP3.
        app.MapGet("/streams/offline", () => Results.StatusCode(StatusCodes.Status503ServiceUnavailable));
        app.MapGet("/streams/{name}", async (HttpContext context, string name, int? loops) =>
        {
            if (!streams.TryGetValue(name, out var info))
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }

            await IcyStream.ServeAsync(context, info, mp3, loops ?? 0, stopping);
        });

        // 5. Playlists pointing at the streams.
        app.MapGet("/playlists/{name}.{ext}", (HttpContext context, string name, string ext) =>
        {
            if (!playlists.TryGetValue(name, out var entries))
            {
                return Results.NotFound();
            }

            var urls = entries.Select(e => WithBase(context, e)).ToArray();
            return ext switch
            {
                "pls" => Results.Text(Pls(name, urls), "audio/x-scpls"),
                "m3u" => Results.Text(M3u(name, urls), "audio/x-mpegurl"),
                "asx" => Results.Text(Asx(name, urls), "video/x-ms-asf"),
                "txt" => Results.Text(string.Join("\n", urls) + "\n", "text/plain"),
                _ => Results.NotFound(),
            };
        });

        // 6. Error-report sink.
        app.MapPost("/logs", (HttpRequest request) => RecordLogAsync(request, recorder));

        // 7. Upgrade feed: the caller GETs its base address + "RELEASES".
        app.MapGet("/upgrade/RELEASES", () => Results.File(Path.Combine(data, "RELEASES"), "text/plain"));

        // 8. What was posted; DELETE forgets it.
        app.MapGet("/recorded", () => Results.Json(new { health = recorder.Health, logs = recorder.Logs }, JsonOptions));
        app.MapDelete("/recorded", () =>
        {
            recorder.Clear();
            return Results.Ok();
        });

        return app;
    }

    private static async Task<IResult> RecordLogAsync(HttpRequest request, Recorder recorder)
    {
        await recorder.AddAsync(request, null);
        return Results.Ok();
    }

    private static DateTime TruncateToSeconds(DateTime time) => new(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, time.Kind);

    private static string BaseOf(HttpContext context) => $"{context.Request.Scheme}://{context.Request.Host}{context.Request.PathBase}";

    private static string WithBase(HttpContext context, string text) => text.Replace("{base}", BaseOf(context));

    private static IResult Json(HttpContext context, object value) =>
        Results.Text(WithBase(context, JsonSerializer.Serialize(value, JsonOptions)), "application/json");

    private static string Pls(string name, string[] urls)
    {
        var text = new StringBuilder("[playlist]\n").Append("NumberOfEntries=").Append(urls.Length).Append('\n');
        for (var i = 0; i < urls.Length; i++)
        {
            text.Append("File").Append(i + 1).Append('=').Append(urls[i]).Append('\n')
                .Append("Title").Append(i + 1).Append('=').Append(name).Append(' ').Append(i + 1).Append('\n')
                .Append("Length").Append(i + 1).Append("=-1\n");
        }

        return text.Append("Version=2\n").ToString();
    }

    private static string M3u(string name, string[] urls) =>
        "#EXTM3U\n" + string.Concat(urls.Select((url, i) => $"#EXTINF:-1,{name} {i + 1}\n{url}\n"));

    /// <summary>
    /// ASX with each URL on the ref of its entry. No XML declaration: the parser's tag reader does
    /// not know "?>".
    /// </summary>
    private static string Asx(string name, string[] urls) =>
        $"<asx version=\"3.0\">\n<title>{name}</title>\n"
        + string.Concat(urls.Select((url, i) => $"<entry>\n<title>{name} {i + 1}</title>\n<ref href=\"{url}\" />\n</entry>\n"))
        + "</asx>\n";
}
