/*
 * Builds a user station from form text and checks that text against shared address rules. The
 * three constructors chain: the first makes an id from "user-" and a new GUID, the second turns
 * the raw tag and source text into lists, and the third stores the finished station that Station
 * returns. FormatUrl is the one address rule behind Validate and ParseSources.
 */
using CommunityToolkit.Diagnostics;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Stations.Providers.UserStations.Models;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Screamer.Core.Services.Stations.Providers.UserStations.Commands
{
    public partial class SaveUserStation : ICommand
    {
        /// <summary>
        /// Built once in the constructor; the command only carries it.
        /// </summary>
        private readonly UserStation _station;

        public SaveUserStation(
            string title,
            Uri? websiteUrl,
            string? tags,
            string sources)
            : this(
                $"user-{Guid.NewGuid()}",
                title,
                websiteUrl,
                tags,
                sources)
        {
        }

        /// <summary>
        /// Tags and sources that fail to parse are dropped, so the station can end up with empty
        /// lists.
        /// </summary>
        public SaveUserStation(
            string id,
            string title,
            Uri? websiteUrl,
            string? tags,
            string sources)
            : this(
                id,
                title,
                websiteUrl,
                ParseTags(tags),
                ParseSources(sources))
        {
        }

        public SaveUserStation(
            string id,
            string title,
            Uri? websiteUrl,
            IReadOnlyList<string> tags,
            IReadOnlyList<Uri> sources)
        {
            _station = new UserStation(id, title, websiteUrl, tags, sources);
        }

        public UserStation Station => _station;

        /// <summary>
        /// Yields the names of invalid fields, and an empty result means the input is valid. A
        /// blank website counts as invalid.
        /// </summary>
        public static IEnumerable<string> Validate(string title, string website, string sources)
        {
            // Every check runs, so one call can name all three fields.
            if (string.IsNullOrWhiteSpace(title))
                yield return nameof(title);

            if (FormatUrl(website, true) is null)
                yield return nameof(website);

            // Only lines that parse as absolute addresses count; if none does, "sources" is
            // reported.
            if (ParseSources(sources).Count == 0)
                yield return nameof(sources);
        }

        public static Uri? FormatUrl(string input, bool addHttpIfMissing)
        {
            if (string.IsNullOrWhiteSpace(input))
                return null;

            if (Uri.TryCreate(input, UriKind.Absolute, out var url))
                return url;

            if (addHttpIfMissing && Uri.TryCreate("http://" + input, UriKind.Absolute, out url))
                return url;

            return null;
        }

        private static IReadOnlyList<Uri> ParseSources(string input)
        {
            // Lines are split on '\n' only, and each line is parsed twice, once to filter and once
            // to keep, so the ! never meets null.
            return input
                .Split('\n')
                .Where(s => FormatUrl(s, false) is not null)
                .Select(s => FormatUrl(s, false)!)
                .ToImmutableArray();
        }

        /// <summary>
        /// Empty segments are dropped before trimming. "rock, jazz,,pop" gives "rock", "jazz" and
        /// "pop".
        /// </summary>
        private static IReadOnlyList<string> ParseTags(string input)
        {
            // A null input gives an empty list. A segment of spaces is not empty before trimming,
            // so "rock, ,pop" gives "rock", "" and "pop".
            return (input ?? string.Empty).Split(',')
                .Where(s => s?.Length > 0 is true)
                .Select(s => s.Trim())
                .ToImmutableArray();
        }
    }
}
