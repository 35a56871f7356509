/*
 * A portable record of a station for export and import, holding its id, title, website, tags and
 * source addresses as plain strings and lists. It can be built empty and filled through setters,
 * or copied from a Station. IsValid then decides whether the result is complete enough to use.
 */
using CommunityToolkit.Diagnostics;
using Screamer.Core.Models;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;


namespace Screamer.Core.Ui.Services.Migration
{
    public record ExportedStation
    {
        #region Fields

        /// <summary>
        /// Defaults are empty strings and empty arrays, while the website starts as null, so a
        /// freshly built instance fails IsValid.
        /// </summary>
        private string _id = string.Empty;
        private string _title = string.Empty;
        private Uri _websiteUrl;
        private IReadOnlyList<string> _tags = Array.Empty<string>();
        private IReadOnlyList<string> _sources = Array.Empty<string>();

        #endregion

        #region Properties

        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }

        public Uri WebsiteUrl
        {
            get
            {
                return _websiteUrl;
            }
            set
            {
                _websiteUrl = value;
            }
        }

        public IReadOnlyList<string> Tags
        {
            get
            {
                return _tags;
            }
            set
            {
                _tags = value;
            }
        }

        public IReadOnlyList<string> Sources
        {
            get
            {
                return _sources;
            }
            set
            {
                _sources = value;
            }
        }

        #endregion

        #region Constructors

        public ExportedStation()
        {
            // Intentionally left empty.
        }

        /// <summary>
        /// Missing station tags fall back to the empty default. Sources become their OriginalString
        /// texts with blank ones removed, so two sources where one has blank text yield a single
        /// entry.
        /// </summary>
        public ExportedStation(Station station)
        {
            Guard.IsNotNull(station, nameof(station));

            Id = station.Id;
            Title = station.Title;
            WebsiteUrl = station.WebsiteUrl;
            Tags = station.Tags ?? Tags;
            Sources = station.Sources
                .Select(x => x.OriginalString)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToImmutableArray();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Uses IsNullOrEmpty, so a whitespace-only id or title still passes. The null checks on
        /// Tags and Sources matter because their setters accept null.
        /// </summary>
        public bool IsValid()
        {
            return 
                !string.IsNullOrEmpty(Id) &&
                !string.IsNullOrEmpty(Title) &&
                !string.IsNullOrEmpty(WebsiteUrl?.OriginalString) &&
                Tags != null &&
                Sources != null;
        }

        #endregion
    }
}
