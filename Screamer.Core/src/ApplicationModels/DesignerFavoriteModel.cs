/*
 * Stands in for the favorites model with no storage: the list is always empty, the update stream
 * completes without events, and every operation finishes at once without changing state.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Screamer.Core.Messages.Events;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.ApplicationModels
{
    public class DesignerFavoriteModel : IFavoriteModel
    {
        /// <summary>
        /// A shared empty array, so Favorites is never null and enumerates nothing.
        /// </summary>
        private readonly IReadOnlyList<Station> Favs = System.Array.Empty<Station>();
        private readonly IObservable<IEvent> WhenUpdatedImpl = System.Reactive.Linq.Observable.Empty<IEvent>();

        public DesignerFavoriteModel()
        {
        }

        public IReadOnlyList<Station> Favorites => Favs;
        public IObservable<IEvent> WhenUpdated => WhenUpdatedImpl;

        public Task AddFavorite(string stationId)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Allows toggling for any station, null included.
        /// </summary>
        public bool CanToggleFavorite(Station station = null)
        {
            return true;
        }

        public bool IsFavorite(Station station = null)
        {
            return false;
        }

        /// <summary>
        /// Reports success but records nothing, so IsFavorite still returns false afterwards.
        /// </summary>
        public Task<bool> ToggleFavorite(Station station = null)
        {
            return Task.FromResult(true);
        }
    }
}
