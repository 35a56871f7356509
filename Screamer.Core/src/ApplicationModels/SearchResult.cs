using Screamer.Core.Models;
using Screamer.Core.Services.Streaming;

namespace Screamer.Core.ApplicationModels;

/// <summary>A station found by a search, with its favorite flag and session state.</summary>
public record SearchResult(Station Station, bool IsFavorite, StreamSessionState State);
