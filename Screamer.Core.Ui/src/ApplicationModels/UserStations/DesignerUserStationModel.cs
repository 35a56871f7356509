/*
 * Implements IUserStationModel with no effect: WhenUpdated emits nothing, editing is allowed for
 * any context, and delete and both saves finish at once without doing anything.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.ApplicationModels.UserStations
{
    public class DesignerUserStationModel : IUserStationModel
    {
        /// <summary>
        /// Completes on subscribe without emitting any event.
        /// </summary>
        private readonly IObservable<IEvent> whenUpdated = Observable.Empty<IEvent>();

        public DesignerUserStationModel()
        {
        }

        public IObservable<IEvent> WhenUpdated => this.whenUpdated;

        /// <summary>
        /// True for every context, including the default null.
        /// </summary>
        public bool CanEditStation(StreamContext context = null)
        {
            return true;
        }

        public Task DeleteStation(Station? station, bool askForConfirmation)
        {
            return Task.CompletedTask;
        }

        public Task SaveStation(string title, Uri websiteUrl, string? categories, string? sources)
        {
            return Task.CompletedTask;
        }

        public Task SaveStation(string? stationId, string title, Uri websiteUrl, string? categories, string? sources)
        {
            return Task.CompletedTask;
        }
    }
}
