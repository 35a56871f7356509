/*
 * Holds a station's application, page and website links; the defaults are empty strings and an
 * about:blank Uri, so no property starts null.
 */
using System;

namespace Screamer.Core.Services.Api.Models;

public record StationLinks
{
    public StationLinks()
    {
        Application = string.Empty;
        Page = string.Empty;
        Website = new Uri("about:blank");
    }

    protected StationLinks(StationLinks original)
    {
        Application = original.Application;
        Page = original.Page;
        Website = original.Website;
    }

    public string Application { get; set; }

    public string Page { get; set; }

    public Uri Website { get; set; }
}
