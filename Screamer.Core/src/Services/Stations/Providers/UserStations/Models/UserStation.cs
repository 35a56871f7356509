/*
 * A mutable record describing a user-defined radio station: an id, a title, an optional website,
 * tags, stream sources and a legacy categories list. Every id carries the user prefix, placed
 * before either a fresh GUID or a copied preset's id. WithMigration folds legacy categories into
 * tags and returns a copy.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using CommunityToolkit.Diagnostics;
using Screamer.Core.Services.Stations.Providers.Presets.Models;

namespace Screamer.Core.Services.Stations.Providers.UserStations.Models;

public record UserStation
{
    /// <summary>
    /// The default id lets the parameterless and title-only constructors produce a unique prefixed
    /// id.
    /// </summary>
    private string _id = $"{Constants.UserPrefix}{Guid.NewGuid()}";
    private string _title = string.Empty;
    private Uri? _websiteUrl;
    private IReadOnlyList<string> _tags = Array.Empty<string>();
    private IReadOnlyList<Uri> _sources = Array.Empty<Uri>();
    private IReadOnlyList<string>? _categories;

    public UserStation()
    {
    }    
    
    public UserStation(PresetsStation station)
    {
        // A preset with id "abc" becomes the user prefix followed by "abc".
        Id = $"{Constants.UserPrefix}{station.Id}";
        Title = station.Title;
        WebsiteUrl = station.WebsiteUrl ;
        Tags = station.Tags;
        Sources = station.Sources;
    } 
    
    /// <summary>
    /// The chained constructor checks and sets the title first, then replaces the generated id.
    /// </summary>
    public UserStation(string id, string title, Uri? websiteUrl, IReadOnlyList<string> tags, IReadOnlyList<Uri> sources) : this(title, websiteUrl, tags, sources)
    {
        Guard.IsNotNullOrWhiteSpace(id);
        Id = id;
    }

    public UserStation(string title, Uri? websiteUrl, IReadOnlyList<string> tags, IReadOnlyList<Uri> sources)
    {
        Guard.IsNotNullOrWhiteSpace(title);
        Title = title;
        WebsiteUrl = websiteUrl;
        // Null lists become empty, so this constructor never leaves Tags or Sources null.
        Tags = tags ?? Array.Empty<string>();
        Sources =  sources ?? Array.Empty<Uri>();
    }

    public string Id
    {
        get => _id;
        set => _id = value;
    }

    public string Title
    {
        get => _title;
        set => _title = value;
    }

    public Uri? WebsiteUrl
    {
        get => _websiteUrl;
        set => _websiteUrl = value;
    }

    public IReadOnlyList<string> Tags
    {
        get => _tags;
        set => _tags = value;
    }

    public IReadOnlyList<Uri> Sources 
    {
        get => _sources;
        set => _sources = value;
    }
    
    /// <summary>
    /// DEPRECATED
    /// </summary>
    public IReadOnlyList<string>? Categories  
    {
        // WithMigration appends these to Tags and clears them, so tags [a] with categories [b]
        // become tags [a, b].
        get => _categories;
        set => _categories = value;
    }

    /// <summary>
    /// Moves the deprecated categories into the tags.
    /// </summary>
    public UserStation WithMigration()
        => Categories is null
            ? this
            : this with {Tags = Tags.Concat(Categories).ToImmutableArray(), Categories = null};
}
