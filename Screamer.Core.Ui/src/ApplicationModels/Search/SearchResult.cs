/*
 * Immutable result row pairing a station with its favourite flag and session state.
 */
using Screamer.Core.Models;

namespace Screamer.Core.Ui.ApplicationModels.Search;

public record SearchResult(Station Station, bool IsFavorite, StreamSessionState State);
