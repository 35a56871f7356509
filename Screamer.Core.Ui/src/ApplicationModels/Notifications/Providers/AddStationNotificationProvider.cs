/*
 * Offers to keep a station once its playback starts. It follows the session state of the latest
 * stream. When that state moves from Connecting to active, it replaces its own notification with a
 * prompt. A listed station is offered as a favourite, and an ephemeral one as a new user station.
 * Opening the add-station view clears the prompt, and each clear removes only this provider's
 * notifications.
 */
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Core.Ui.ApplicationModels.Tabs.Events;
using System.Linq;

namespace Screamer.Core.Ui.ApplicationModels.Notifications.Providers;



public class AddStationNotificationProvider(INotificationModel notificationModel, IDispatcher dispatcher, ISettings<UserSettings> userSettings)
    : IObserve<AddUserStationOpened>,
      IObserve<StateChanged>
{
    private readonly INotificationModel _notificationModel = notificationModel;
    private readonly IDispatcher _dispatcher = dispatcher;
    private readonly ISettings<UserSettings> _userSettings = userSettings;

    private readonly Guid _guid = Guid.NewGuid();
    /// <summary>
    /// Starts at the default of StreamSessionState and is only updated from the latest stream
    /// context.
    /// </summary>
    private StreamSessionState _prevState;



    public Task Handle(AddUserStationOpened message)
    {
        _notificationModel.ClearNotifications(_guid);

        return Task.CompletedTask;
    }

    public Task Handle(StateChanged message)
    {
        // Events from older stream contexts are dropped before _prevState is touched, so they
        // cannot trigger or mask a transition.
        if (!message.Context.IsLatest)
            return Task.CompletedTask;

        // Only a Connecting-to-active step shows the prompt. Connecting followed by active shows
        // it, but a second active event does not, since _prevState is no longer Connecting.
        if (_prevState == StreamSessionState.Connecting && message.Context.IsActive())
        {
            _notificationModel.ClearNotifications(_guid);

            ShowNotification(message.Context);
        }

        _prevState = message.Context.Session.State;

        return Task.CompletedTask;
    }



    private void ShowNotification(StreamContext context)
    {
        if (_userSettings.Value.UserInterface.DisableAddFavoriteNotification)
            return;

        // Ephemeral stations get a different prompt, which opens them as a station of the user's
        // own.
        if (context.Station.IsEphemeral)
        {
            CreateAddStationAndDisableNotification(context);
            return;
        }

        // Ordinal comparison, so ids that differ only in letter case count as different stations
        // and the prompt is still shown.
        var isFavorite = _userSettings.Value.Favorites.Any(x => string.Equals(x, context.Station.Id, StringComparison.Ordinal));

        if (!isFavorite)
            CreateAddStationNotification(context);
    }

    private void CreateAddStationNotification(StreamContext context)
    {
        _notificationModel.AddNotification(new ConfirmActionNotification(_guid, NotificationType.Neutral, "Song found! Add to your favorite stations?", "Add", "Dismiss",
            () =>
            {
                _dispatcher.Execute(new Favorites.Commands.AddFavorite(context.Station.Id));
            }));
    }

    private void CreateAddStationAndDisableNotification(StreamContext context)
    {
        _notificationModel.AddNotification(new ConfirmActionNotification(_guid, NotificationType.Neutral, "Song found! Add this address to your stations?", "Add", "Dismiss",
            () =>
            {
                // An address has no station id to favourite, so it opens as a new station of the
                // user's own.
                _dispatcher.Execute(new Tabs.Commands.OpenAddUserStation(context));
            }));
    }
}
