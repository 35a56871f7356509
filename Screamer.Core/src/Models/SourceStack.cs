/*
 * Hands out playback endpoints one at a time from an ordered list of source URIs, expanding at
 * most one level of nested endpoints. Each GetNextEndpointAsync call pops the next URI and asks
 * the endpoint resolver about it. It then either returns the result or, when the resolver yields
 * nested endpoints, parks the remaining outer URIs in _redirectHistory and works through the
 * nested ones first. Callers mark the endpoint just returned with MarkSuccessful or MarkFailed,
 * and Reset rebuilds the whole state from the constructor's list.
 */
using Screamer.Core.Services.Endpoints;
using Screamer.Core.Services.Streaming.Exceptions;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

#pragma warning disable CA2201

namespace Screamer.Core.Models
{
    public class SourceStack
    {
        private readonly IEndpointResolver _endpointResolver;
        private Uri _currentEndpoint;
        private readonly IReadOnlyList<Uri> _initialSources = Array.Empty<Uri>();
        /// <summary>
        /// The top of the stack is the next URI to try; _redirectHistory holds at most one saved
        /// outer level, because nesting only happens while it is empty.
        /// </summary>
        private Stack<Uri> _pendingSources;
        private Stack<Stack<Uri>> _redirectHistory = new();
        private ImmutableList<Uri> _successfulSources = ImmutableList<Uri>.Empty;
        private ImmutableList<Uri> _failedSources = ImmutableList<Uri>.Empty;

        public SourceStack(
            IReadOnlyList<Uri> sources,
            IEndpointResolver endpointResolver)
        {
            _endpointResolver = endpointResolver;

            if (sources.Count > 0)
            {
                _initialSources = sources;
            }

            // Reversing before pushing puts the first list entry on top, so pops follow the
            // caller's order: [A, B] yields A, then B.
            _pendingSources = new Stack<Uri>(sources.Reverse());
        }

        public IReadOnlyList<Uri> SuccessfulSources => _successfulSources;

        public IReadOnlyList<Uri> FailedSources => _failedSources;

        public async Task<ResolvedEndpoint> GetNextEndpointAsync(
            StreamContext streamContext,
            CancellationToken cancellationToken)
        {
            // Resumes the outer list when earlier calls drained the nested level.
            if (_pendingSources.Count == 0 && _redirectHistory.Count > 0)
            {
                _pendingSources = _redirectHistory.Pop();
            }

            while (_pendingSources.Count > 0)
            {
                _currentEndpoint = _pendingSources.Pop();

                try
                {
                    var endpointResolved = await _endpointResolver.ResolveAsync(
                        streamContext,
                        _currentEndpoint,
                        cancellationToken);

                    // Expansion happens only at the top level, and a nested endpoint that resolves
                    // to more endpoints is returned as is. Example: with sources [A, B] and A
                    // resolving to [A1, A2], this call goes on to return A1, the next returns A2,
                    // and the one after resumes with B.
                    if (endpointResolved.ResolvedEndpoints.Count > 0 && _redirectHistory.Count == 0)
                    {
                        _redirectHistory.Push(_pendingSources);
                        _pendingSources = new Stack<Uri>(endpointResolved.ResolvedEndpoints.Reverse());
                    }
                    else
                    {
                        return endpointResolved;
                    }
                }
                catch (ConnectionException)
                {
                    // Other exception types propagate to the caller.
                    MarkFailed();

                    if (_pendingSources.Count == 0 && _redirectHistory.Count > 0)
                    {
                        _pendingSources = _redirectHistory.Pop();
                    }
                }
            }

            // Null means every candidate at every level was tried.
            return null;
        }

        public bool IsEmpty()
        {
            return _pendingSources.Count == 0 && _redirectHistory.Count == 0;
        }

        public void Reset()
        {
            _pendingSources = new Stack<Uri>(_initialSources.Reverse());
            _redirectHistory = new Stack<Stack<Uri>>();
            _currentEndpoint = null;
            _successfulSources = ImmutableList<Uri>.Empty;
            _failedSources = ImmutableList<Uri>.Empty;
        }

        /// <summary>
        /// Records the URI popped most recently, the one whose resolution was just returned; does
        /// nothing before the first pop or after Reset.
        /// </summary>
        public void MarkSuccessful()
        {
            if (_currentEndpoint is null)
            {
                return;
            }

            _successfulSources = _successfulSources.Add(_currentEndpoint);
        }

        public void MarkFailed()
        {
            if (_currentEndpoint is null)
            {
                return;
            }

            // While the current level still has candidates, the failure is not recorded.
            if (_pendingSources.Count > 0) return;

            _failedSources = _failedSources.Add(_currentEndpoint);
        }
    }
}
