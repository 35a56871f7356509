/*
 * Holds an endpoint's URL and content type together with a list of further resolved URLs, all
 * fixed at construction and exposed read-only.
 */
using System;
using System.Collections.Generic;

namespace Screamer.Core.Models;

public class ResolvedEndpoint
{
    private readonly string contentType;

    private readonly Uri url;

    private readonly IReadOnlyList<Uri> resolvedEndpoints = Array.Empty<Uri>();

    public ResolvedEndpoint(Uri url, string contentType, IReadOnlyList<Uri>? resolvedEndpoints = null)
    {
        this.url = url;
        this.contentType = contentType;
        // A missing list becomes an empty array, so ResolvedEndpoints is never null.
        this.resolvedEndpoints = resolvedEndpoints ?? Array.Empty<Uri>();
    }

    public string ContentType => contentType;

    public Uri Url => url;

    public IReadOnlyList<Uri> ResolvedEndpoints => resolvedEndpoints;
}
