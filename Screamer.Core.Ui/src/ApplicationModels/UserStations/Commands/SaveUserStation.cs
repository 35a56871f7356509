/*
 * Command carrying a user station built from raw form text. Tags are split on commas, sources on
 * newlines, and an id of the form "user-" plus a new GUID is made when none is given. Validate and
 * FormatUrl check the same text and return messages for display.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Stations.Providers.UserStations.Models;

namespace Screamer.Core.Ui.ApplicationModels.UserStations.Commands
{
    public partial class SaveUserStation : ICommand
    {
        private readonly UserStation station;

        public SaveUserStation(string title, Uri websiteUrl, string tags, string sources)
            : this($"user-{Guid.NewGuid()}", title, websiteUrl, tags, sources)
        {
        }

        /// <summary>
        /// Parses the text fields and hands the results to the list-based constructor.
        /// </summary>
        public SaveUserStation(string id, string title, Uri websiteUrl, string tags, string sources)
            : this(id, title, websiteUrl, ParseTags(tags), ParseSources(sources))
        {
        }

        public SaveUserStation(string id, string title, Uri websiteUrl, IReadOnlyList<string> tags, IReadOnlyList<Uri> sources)
        {
            this.station = new(id, title, websiteUrl, tags, sources);
        }

        public UserStation Station => this.station;

        public static IEnumerable<string> Validate(string title, string website, string sources)
        {
            if (string.IsNullOrWhiteSpace(title))
                yield return "A title is required";

            var websiteUri = FormatUrl(website, true);

            if (websiteUri == null)
                yield return "Website URL is invalid";

            var sourceUrlErrors = sources?.Split('\n')
                .Where(u => !string.IsNullOrWhiteSpace(u))
                .Where(u => FormatUrl(u, false) == null)
                .Select(u => $"Invalid source URL: {u}")
                ?? Enumerable.Empty<string>();

            foreach (var error in sourceUrlErrors)
                yield return error;
        }

        public static Uri? FormatUrl(string input, bool addHttpIfMissing)
        {
            if (string.IsNullOrWhiteSpace(input))
                return null;

            if (Uri.TryCreate(input, UriKind.Absolute, out var absoluteUri))
                return absoluteUri;

            if (addHttpIfMissing)
            {
                var absoluteUriString = "http://" + input;

                return Uri.TryCreate(absoluteUriString, UriKind.Absolute, out absoluteUri)
                    ? absoluteUri
                    : null;
            }

            return null;
        }

        /// <summary>
        /// Blank lines are dropped. A line that FormatUrl rejects becomes a null element, and
        /// Validate reports the same lines.
        /// </summary>
        private static IReadOnlyList<Uri> ParseSources(string sources)
        {
            return sources.Split('\n')
                .Where(u => !string.IsNullOrWhiteSpace(u))
                .Select(u => FormatUrl(u, false))
                .ToImmutableArray()!;
        }

        /// <summary>
        /// "rock, jazz,, " gives ["rock", "jazz"]: blank entries are dropped and the others
        /// trimmed.
        /// </summary>
        private static IReadOnlyList<string> ParseTags(string tags)
        {
            return tags.Split(',')
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .Select(t => t.Trim())
                .ToImmutableArray();
        }
    }
}
