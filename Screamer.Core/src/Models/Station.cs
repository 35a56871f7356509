/*
 * Immutable description of a station, built from a raw source list, the saved application state,
 * an API directory entry, a preset or a user-defined station. Each constructor fills the get-only
 * properties for its origin. Directory-backed variants get an origin prefix on Id and a SearchHash
 * for text matching. The list and state variants are ephemeral and tagged as player stations.
 * Empty is the shared placeholder with IsEmpty set.
 */
using CommunityToolkit.Diagnostics;
using Microsoft.IO;
using Screamer.Core.Configuration;
using Screamer.Core.Configuration.Constants;
using Screamer.Core.Configuration.Settings.Device;
using Screamer.Core.Services.Api.Models;
using Screamer.Core.Services.Stations.Providers.Presets.Models;
using Screamer.Core.Services.Stations.Providers.UserStations.Models;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;

namespace Screamer.Core.Models
{
    public record Station
    {
        public static readonly Station Empty = new();

        public Station(IReadOnlyList<Uri> sources)
        {
            Guard.IsNotNull(sources);
            // An ad-hoc station needs at least one URI, so a null or empty list is rejected before
            // any property is set.
            Guard.HasSizeGreaterThan(sources, 0);

            Tags = ImmutableArray.Create(Constants.PlayerTag);
            Sources = sources;
            IsEphemeral = true;
        }

        public Station(ApplicationState state)
        {
            Guard.IsNotNull(state);

            Title = state.Stream?.Title ?? string.Empty;
            // Without a stream website, the application's own web address is kept, the same as the
            // property default.
            WebsiteUrl = state.Stream?.WebsiteUrl ?? ScreamerVersion.WebAddress;
            Tags = ImmutableArray.Create(Constants.PlayerTag);
            Sources = state.Sources;
            IsEphemeral = true;
        }

        public Station(Services.Api.Models.Station station)
        {
            Guard.IsNotNull(station);

            Id = DirectoryTags.PublicStationIdPrefix + station.Id;
            Title = station.Title;
            WebsiteUrl = station.Links.Website;
            Tags = station.Tags ?? Array.Empty<string>();
            // Only each endpoint's Href is kept, while RemoteId holds the unprefixed directory id.
            Sources = station.Endpoints.Select(x => x.Href).ToImmutableArray();
            RemoteId = station.Id;
            SearchHash = FormatSearchHash(Title, WebsiteUrl, Tags);
        }

        public Station(PresetsStation station)
        {
            Guard.IsNotNull(station);

            Id = DirectoryTags.PresetStationIdPrefix + station.Id;
            Title = station.Title;
            // The right-hand WebsiteUrl is the property's initializer value, which runs before
            // this body, so a missing preset website falls back to ScreamerVersion.WebAddress.
            WebsiteUrl = station.WebsiteUrl ?? WebsiteUrl;
            Tags = station.Tags ?? Array.Empty<string>();
            Sources = station.Sources ?? Array.Empty<Uri>();
            SearchHash = FormatSearchHash(Title, WebsiteUrl, Tags);
        }

        public Station(UserStation station)
        {
            Guard.IsNotNull(station);

            // The prefix is added only when the id does not already contain it anywhere, so an id
            // that was prefixed before is not prefixed twice.
            Id = station.Id.Contains(DirectoryTags.UserStationIdPrefix)
                ? station.Id
                : DirectoryTags.UserStationIdPrefix + station.Id;
            Title = station.Title;
            WebsiteUrl = station.WebsiteUrl ?? WebsiteUrl;
            Tags = station.Tags ?? Array.Empty<string>();
            Sources = station.Sources ?? Array.Empty<Uri>();
            IsEditable = true;
            SearchHash = FormatSearchHash(Title, WebsiteUrl, Tags);
        }

        protected Station()
        {
            IsEmpty = true;
            IsEphemeral = true;
        }

        /// <summary>
        /// Serves as the record's copy constructor for with expressions; every property is
        /// get-only, so any property not copied here would be lost in the copy.
        /// </summary>
        protected Station(Station original)
        {
            Id = original.Id;
            Title = original.Title;
            WebsiteUrl = original.WebsiteUrl;
            Tags = original.Tags;
            Sources = original.Sources;
            IsEditable = original.IsEditable;
            IsEphemeral = original.IsEphemeral;
            IsEmpty = original.IsEmpty;
            RemoteId = original.RemoteId;
            SearchHash = original.SearchHash;
        }

        public string Id { get; } = string.Empty;

        public string Title { get; } = string.Empty;

        public Uri WebsiteUrl { get; } = ScreamerVersion.WebAddress;

        public IReadOnlyList<string> Tags { get; } = Array.Empty<string>();

        public IReadOnlyList<Uri> Sources { get; } = Array.Empty<Uri>();

        public bool IsEditable { get; }

        public bool IsEphemeral { get; }

        public bool IsEmpty { get; }

        public string RemoteId { get; }

        public string SearchHash { get; } = string.Empty;

        /// <summary>
        /// Falls back to the URI text only when there is exactly one source; a station with no
        /// title and zero or several sources gets an empty name.
        /// </summary>
        public string GetDisplayName()
        {
            if (!string.IsNullOrWhiteSpace(Title))
            {
                return Title;
            }

            if (Sources.Count == 1)
            {
                return Sources[0].OriginalString;
            }

            return string.Empty;
        }

        /// <summary>
        /// Joins the title, the website's original text and each tag passed through Tag.FormatQuery
        /// with single spaces, skipping a null website or tag list. For a title, a website and two
        /// tags, the result has four space-separated parts.
        /// </summary>
        private static string FormatSearchHash(string title, Uri websiteUrl, IReadOnlyList<string> tags)
        {
            var builder = new StringBuilder();

            builder.Append(title);

            if (websiteUrl is not null)
            {
                builder.Append(' ').Append(websiteUrl.OriginalString);
            }

            if (tags is not null)
            {
                foreach (var tag in tags.Select(Tag.FormatQuery))
                {
                    builder.Append(' ').Append(tag);
                }
            }

            return builder.ToString();
        }
    }
}
