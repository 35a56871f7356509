/*
 * Contract for favorite stations: the current list, an update stream, and adding by station id or
 * toggling by Station.
 */
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Screamer.Core.ApplicationModels
{
    public interface IFavoriteModel
    {
        IReadOnlyList<Station> Favorites { get; }

        IObservable<IEvent> WhenUpdated { get; }

        Task AddFavorite(string stationId);

        /// <summary>
        /// Lets callers check before calling ToggleFavorite.
        /// </summary>
        bool CanToggleFavorite(Station station = null);

        bool IsFavorite(Station station = null);

        Task<bool> ToggleFavorite(Station station = null);
    }
}
