/*
 * A serializable form of a station, with URLs stored as plain strings. The JSON deserializer
 * builds it through the parameterless constructor and init setters, and export builds it from a
 * Station. Field defaults keep strings and lists empty rather than null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.Json.Serialization;
using Microsoft.Toolkit.Diagnostics;
using Screamer.Core.Models;

namespace Screamer.Windows.Core.Services.Migration;

[method: JsonConstructor]
public record ExportedStation() {
    public ExportedStation(Station station) : this() {
        Guard.IsNotNull(station, nameof(station));
        Id = station.Id;
        Title = station.Title;
        // OriginalString keeps the URL text as it was given, rather than the normalized form.
        WebsiteUrl = station.WebsiteUrl?.OriginalString;
        // A station with null Tags keeps the empty default list.
        Tags = station.Tags ?? Tags;
        Sources = station.Sources.Select(source => source.ToString()).Where(x => !string.IsNullOrEmpty(x)).ToImmutableArray();
    }

    private readonly string? _websiteUrl;
    private readonly string _id = string.Empty;
    private readonly string _title = string.Empty;

    public string Id {
        get => _id;
        init => _id = value;
    }

    public string Title {
        get => _title;
        init => _title = value;
    }
    
    public string? WebsiteUrl {
        get => _websiteUrl;
        init => _websiteUrl = value;
    }

    private readonly IReadOnlyList<string> _tags = Array.Empty<string>();
    private readonly IReadOnlyList<string> _sources = Array.Empty<string>();

    public IReadOnlyList<string> Tags {
        get => _tags;
        init => _tags = value;
    }

    public IReadOnlyList<string> Sources {
        get => _sources;
        init => _sources = value;
    }

    /// <summary>
    /// WebsiteUrl may be absent, but an empty string fails the check. The init setters accept null,
    /// so Tags and Sources are checked as well.
    /// </summary>
    public bool IsValid() =>
        !string.IsNullOrEmpty(Id)
        && !string.IsNullOrEmpty(Title)
        && (WebsiteUrl is null || WebsiteUrl.Length > 0)
        && Tags != null
        && Sources != null;
}
