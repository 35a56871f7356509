/*
 * ResolveAsync turns a URL into a ResolvedEndpoint for a StreamContext, cancellably;
 * WhenResolvingEndpoint observes context and original URL pairs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Screamer.Core.Models;

namespace Screamer.Core.Services.Endpoints;

public interface IEndpointResolver
{
  IObservable<(StreamContext Context, Uri OriginalUrl)> WhenResolvingEndpoint { get; }

  Task<ResolvedEndpoint> ResolveAsync(StreamContext context, Uri url, CancellationToken cancellationToken);
}
