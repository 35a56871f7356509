using CommunityToolkit.Diagnostics;
using Screamer.Core.Models;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Screamer.Core.Services.Api.Models;

public record StationHealth
{
    /// <summary>
    /// Starts empty so the parameterless constructor yields an empty list, not null.
    /// </summary>
    private IReadOnlyList<EndpointHealth> _endpoints = Array.Empty<EndpointHealth>();

    public StationHealth()
    {
    }

    /// <summary>
    /// Builds a per-endpoint health report from a streaming session's successful and failed source
    /// URLs; the context and source-stack constructors both chain down to the two-list constructor.
    /// </summary>
    public StationHealth(StreamContext context) : this(context.Session.SourceStack)
    {
    }

    public StationHealth(SourceStack sourceStack) : this(sourceStack.SuccessfulSources, sourceStack.FailedSources)
    {
    }

    public StationHealth(IReadOnlyList<Uri> successful, IReadOnlyList<Uri> failed)
    {
        // A null list throws ArgumentNullException before anything is built.
        Guard.IsNotNull(successful);
        Guard.IsNotNull(failed);

        var list = new List<EndpointHealth>();
        // Distinct removes repeats only within each list, so a URL in both lists yields two
        // entries; successful [a, a] and failed [a] give [a healthy, a unhealthy].
        list.AddRange(successful.Distinct().Select(u => new EndpointHealth { Href = u, Healthy = true }));
        list.AddRange(failed.Distinct().Select(u => new EndpointHealth { Href = u, Healthy = false }));
        // The immutable snapshot keeps later changes to the input lists out of Endpoints.
        Endpoints = list.ToImmutableArray();
    }

    protected StationHealth(StationHealth original)
    {
        Endpoints = original.Endpoints;
    }

    public IReadOnlyList<EndpointHealth> Endpoints
    {
        get => _endpoints;
        set => _endpoints = value;
    }
}
