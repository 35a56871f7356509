using System;
using System.Collections.Generic;

#nullable disable

namespace Screamer.Core.Services.Api.Models
{
    public record StationsResponse
    {
        /// <summary>
        /// Equality compares this list by reference; defaults share one empty array.
        /// </summary>
        public IReadOnlyList<Station> Stations { get; set; } = Array.Empty<Station>();
    }
}
