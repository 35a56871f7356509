/*
 * Offers to add a station to favorites once a new stream becomes active. The last session state of
 * the latest context is remembered, and a change from Connecting to active clears this provider's
 * notification and, unless the user disabled it, shows a new one. Ephemeral stations get an offer
 * whose action pins the station; stations whose URLs match no favorite get one whose action opens
 * the station editor. Opening the add-station dialog clears any shown offer.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Screamer.Core.Models;
using Screamer.Core.Configuration;
using Screamer.Core.Messages.Commands;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Windows.Core.Messages.Commands;
using Screamer.Windows.Core.Messages.Events;

namespace Screamer.Windows.Core.ApplicationModels.NotificationProviders;

public class AddStationNotificationProvider : IObserve<AddUserStationOpened>, IObserve<StateChanged>
{
    /// <summary>
    /// A per-instance id lets ClearNotifications remove only this provider's entries.
    /// </summary>
    private readonly Guid id = Guid.NewGuid();
    private readonly INotificationModel notificationModel;
    private readonly IDispatcher dispatcher;
    private readonly ISettings<UserSettings> userSettings;
    /// <summary>
    /// Holds the enum's default value until the first message for the latest context arrives.
    /// </summary>
    private StreamSessionState lastState;

    public AddStationNotificationProvider(
        INotificationModel notificationModel,
        IDispatcher dispatcher,
        ISettings<UserSettings> userSettings)
    {
        this.notificationModel = notificationModel;
        this.dispatcher = dispatcher;
        this.userSettings = userSettings;
    }
    
    public Task Handle(AddUserStationOpened message)
    {
        notificationModel.ClearNotifications(id);
        return Task.CompletedTask;
    }

    public Task Handle(StateChanged message)
    {
        // Non-latest messages neither show anything nor update lastState, so an older context's
        // transitions cannot trigger the offer.
        if (!message.Context.IsLatest)
        {
            return Task.CompletedTask;
        }
            
        // Only the step from Connecting to active fires, so later changes while active do not
        // repeat the offer.
        if (lastState == StreamSessionState.Connecting && message.Context.IsActive())
        {
            notificationModel.ClearNotifications(id);
            ProcessStationLoaded(message.Context);
        }

        // Recorded after the check so the next message is compared with this state.
        lastState = message.Context.Session.State;

        return Task.CompletedTask;
    }

    private void ProcessStationLoaded(StreamContext context)
    {
        if (userSettings.Value.UserInterface.DisableAddFavoriteNotification)
        {
            return;
        }

        // Tested before favorites, so an ephemeral station gets the pin offer whether or not a
        // favorite matches it.
        if (context.Station.IsEphemeral)
        {
            ShowTemporaryStationNotification(context);
        }
        else if (!userSettings.Value.Favorites.Any(f => context.Station.ContainsUrl(f)))
        {
            ShowAddStationNotification(context);
        }
    }

    private void ShowAddStationNotification(StreamContext context)
    {
        // The captured context supplies the station id when the user confirms.
        notificationModel.AddNotification(new ConfirmActionNotification
        (
            id,
            NotificationType.Information,
            "Station does not exist in your list of favorites. Open station editor?",
            "OPEN",
            Strings.NOTIFICATION_DISMISS,
            () => dispatcher.Execute(new EditStation(context.Station.Id))
        ));
    }
        
    private void ShowTemporaryStationNotification(StreamContext context)
    {
        // The confirm action pins the captured station itself rather than its id.
        notificationModel.AddNotification(new ConfirmActionNotification
        (
            id,
            NotificationType.Information,
            "Station does not exist in your list of favorites. Open station editor?",
            "OPEN",
            Strings.NOTIFICATION_DISMISS,
            () => dispatcher.Execute(new PinStation(context.Station))
        ));
    }
}
