/*
 * Implements the user-station model with no effects: WhenUpdated completes without events, editing
 * is always permitted, and delete and both save overloads return completed tasks without reading
 * their arguments.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.ApplicationModels
{
    public class DesignerUserStationModel : IUserStationModel
    {
        private readonly IObservable<IEvent> WhenUpdatedImpl = Observable.Empty<IEvent>();

        public DesignerUserStationModel()
        {
        }

        public IObservable<IEvent> WhenUpdated => WhenUpdatedImpl;

        /// <summary>
        /// Returns true even when the context is null.
        /// </summary>
        public bool CanEditStation(StreamContext context = null)
        {
            return true;
        }

        /// <summary>
        /// No confirmation is shown even when askForConfirmation is true.
        /// </summary>
        public Task DeleteStation(Station station, bool askForConfirmation)
        {
            return Task.CompletedTask;
        }

        public Task SaveStation(string title, Uri websiteUrl, string categories, string sources)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Nothing is stored, so WhenUpdated emits nothing after a save.
        /// </summary>
        public Task SaveStation(string stationId, string title, Uri websiteUrl, string categories, string sources)
        {
            return Task.CompletedTask;
        }
    }
}
